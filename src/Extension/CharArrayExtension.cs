/*
 * Fills fixed-length char buffers with text padded by spaces.
 */
namespace Infrastructure.Core.Extension
{
    public static class CharArrayExtension
    {

        public static void FillWithBlank(this char[] source)
        {
            for (int i = 0; i < source.Length; i++)
            {
                source[i] = ' '; // blank
            }
        }

        /// <summary>
        /// The whole array is blanked first, so shorter data leaves trailing spaces: "ab" in a
        /// 4-char array gives "ab  ". Data longer than the array throws IndexOutOfRangeException.
        /// </summary>
        public static void FillWithDataAndBlank(this char[] source, string data)
        {
            FillWithBlank(source);

            if (string.IsNullOrEmpty(data)) return;

            for (int i = 0; i < data.Length; i++)
            {
                source[i] = data[i];
            }
        }

        /// <summary>
        /// Unlike FillWithDataAndBlank, non-empty data is copied without blanking first, so
        /// positions past its length keep their old contents.
        /// </summary>
        public static void FillWithDataOrBlank(this char[] source, string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                FillWithBlank(source);
            }
            else
            {
                for (int i = 0; i < data.Length; i++)
                {
                    source[i] = data[i];
                }
            }
        }

    }
}
