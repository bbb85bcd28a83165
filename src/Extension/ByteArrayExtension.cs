/*
 * Reinterprets each element between signed and unsigned bytes; in the default unchecked context
 * sbyte -1 becomes byte 255 and back.
 */
using System;

namespace Infrastructure.Core.Extension
{
    public static class ByteArrayExtension
    {
        public static byte[] ConvertToUnsigned(this sbyte[] source)
        {

            return Array.ConvertAll(source, b => (byte)b);
        }

        public static sbyte[] ConvertToSigned(this byte[] source)
        {
            return Array.ConvertAll(source, b => (sbyte)b);
        }
    }
}
