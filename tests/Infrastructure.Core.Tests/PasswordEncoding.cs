using System.Linq;
using System.Text;

namespace Infrastructure.Core.Tests
{
    /// <summary>
    /// Encodes a password the way PasswordDecode reads it: the first three characters moved to the
    /// end, a filler before each digit, then each character XORed with the salt's decimal digits
    /// and written as two hex digits.
    /// </summary>
    public static class PasswordEncoding
    {
        public static string Encode(string password, string salt)
        {
            var rotated = password.Substring(3) + password.Substring(0, 3);
            var padded = string.Concat(rotated.Select(c => char.IsDigit(c) ? "x" + c : c.ToString()));
            var decimalSalt = string.Concat(salt.Select(c => ((int)c).ToString()));
            var encoded = new StringBuilder();
            for (var i = 0; i < padded.Length; i++)
            {
                encoded.Append((padded[i] ^ decimalSalt[i % decimalSalt.Length]).ToString("X2"));
            }
            return encoded.ToString();
        }
    }
}
