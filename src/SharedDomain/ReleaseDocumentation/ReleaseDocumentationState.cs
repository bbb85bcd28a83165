/*
 * Built from the DTO the repository reads, then changed by one of the two reading methods. Each of
 * those stamps the reading date and time and sets or clears the hidden release, ready to be saved.
 */
using System;

namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation
{
    /// <summary>
    /// One user's reading of the active release notes. The notes stay hidden only while the
    /// release hidden is still the active one.
    /// </summary>
    public class ReleaseDocumentationState
    {
        public int UserId { get; private set; }
        public string ActiveVersion { get; private set; }
        public string HiddenVersion { get; private set; }
        /// <summary>
        /// Keeps default(DateTime) until a reading method runs, since the constructor copies only
        /// the three DTO fields.
        /// </summary>
        public DateTime ReadingDate { get; private set; }
        public int ReadingTimeInSeconds { get; private set; }

        public ReleaseDocumentationState(ReleaseDocumentationStateDto dto)
        {
            UserId = dto.UserId;
            ActiveVersion = dto.ActiveVersion;
            HiddenVersion = dto.HiddenVersion;
        }

        public bool HasRead
        {
            // Example: hidden 5.2 with active 5.2 gives true, but once 5.3 is active it gives
            // false. A null or empty hidden version gives false even when ActiveVersion is null
            // too.
            get { return !string.IsNullOrEmpty(HiddenVersion) && HiddenVersion == ActiveVersion; }
        }

        public void WasRead(int readingTimeInSeconds)
        {
            Read(readingTimeInSeconds, null);
        }

        public void WasReadAndWillBeNotShownUntilTheNextRelease(int readingTimeInSeconds)
        {
            // Hides the release active now, so HasRead stays true until ActiveVersion changes.
            // WasRead passes null instead, which clears an earlier hide.
            Read(readingTimeInSeconds, ActiveVersion);
        }

        private void Read(int readingTimeInSeconds, string hiddenVersion)
        {
            // Local time, not UTC.
            ReadingDate = DateTime.Now;
            ReadingTimeInSeconds = readingTimeInSeconds;
            HiddenVersion = hiddenVersion;
        }
    }
}
