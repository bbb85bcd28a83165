/*
 * Rewinds a seekable stream and reads all of it as text.
 */
using System.IO;

namespace Infrastructure.Core.Extension
{
    public static class StreamExtensions
    {
        public static string ConvertToString(this Stream source)
        {
            source.Position = 0;
            // The reader is not disposed, so the stream stays open for the caller.
            StreamReader sr = new StreamReader(source);
            return sr.ReadToEnd();
        }
    }
}
