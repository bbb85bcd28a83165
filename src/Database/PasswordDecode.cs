/*
 * Turns a hex string back into a password by XORing each byte with the digits of the salt's
 * character codes. It then drops padding characters and rotates the last three characters to the
 * front.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Infrastructure.Core.Database
{
    public class PasswordDecode
    {
        public static string Decode(string encodedString, string salt)
        {
            string data = String.Empty;
            // Salt "AB" becomes "6566", and each XOR uses the character code of one of these digit
            // characters, such as 54 for '6', not the digit's value.
            var decimalSalt = StringToDec(salt);
            var saltIndex = 0;
            // Two hex digits are read per output character, so the input length must be even; an
            // empty salt fails on the first character.
            for (var i = 0; i < encodedString.Length; i = i + 2)
            {
                var hexPair = encodedString.Substring(i, 2);
                var encodedByte = HexToInt(hexPair);
                var saltChar = decimalSalt[saltIndex];
                var plainChar = encodedByte ^ saltChar;
                data = data + (char)plainChar;
                saltIndex = (saltIndex + 1) % decimalSalt.Length;
            }
            return MoveLastThreeToFront(RemoveDigitPadding(data));  
        }

        private static string MoveLastThreeToFront(string data)
        {
            // The input needs at least three characters; for example, "abcdef" becomes "defabc".
            int splitIndex = data.Length - 3;
            return data.Substring(splitIndex, 3) + data.Substring(0, splitIndex);
        }

        /// <summary>
        /// Walks from the end and keeps every character, but after keeping a digit it skips the
        /// character before it, so "ab1c2" gives "a12".
        /// </summary>
        private static string RemoveDigitPadding(string paddedString)
        {
            var result = string.Empty;
            for (var i = paddedString.Length - 1; i >= 0; i--)
            {
                result = paddedString[i] + result;
                if (IsDigit(paddedString[i]))
                {
                    i--;
                }
            }
            return result;
        }

        private static bool IsDigit(char c)
        { 
            return '0' <= c && c <= '9';
        }

        private static string StringToDec(string salt)
        {
            //string to ASCII, as in string.ToCharArray(), then ASCII to decimal
            return salt.Aggregate(String.Empty, (current, c) => current + CharToDecimal(c));
        }

        private static string CharToDecimal(char character)
        {
            return Convert.ToInt32(character).ToString(CultureInfo.InvariantCulture);
        }

        private static int HexToInt(string hexString)
        { 
             return Convert.ToInt32(hexString, 16);
        } 
    }
}
