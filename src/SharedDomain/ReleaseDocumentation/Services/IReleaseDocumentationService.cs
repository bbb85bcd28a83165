/*
 * Tracks for each user whether the release documentation has been read, recording the reading time
 * in seconds.
 */
namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation.Services
{
    public interface IReleaseDocumentationService
    {
        bool HasRead(int userId);
        void WasRead(int userId, int readingTimeInSeconds);
        void WasReadAndWillBeNotShownUntilTheNextRelease(int userId, int readingTimeInSeconds);
    }
}
