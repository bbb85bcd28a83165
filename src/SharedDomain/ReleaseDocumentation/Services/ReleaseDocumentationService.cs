/*
 * Each call reads the user's state afresh through the repository, and nothing is kept between
 * calls. The two reading methods change that state and save it as a new reading.
 */
using Infrastructure.Core.SharedDomain.ReleaseDocumentation.Repositories;

namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation.Services
{
    public class ReleaseDocumentationService : IReleaseDocumentationService
    {
        private readonly ReleaseDocumentationRepository repository;

        public ReleaseDocumentationService(ReleaseDocumentationRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// True when the user hid the notes of the release that is active now.
        /// </summary>
        public bool HasRead(int userId)
        {
            return StateOf(userId).HasRead;
        }

        public void WasRead(int userId, int readingTimeInSeconds)
        {
            var state = StateOf(userId);
            // The state must first come from GetBy, because Save stores its ActiveVersion as the
            // version read. WasRead clears the hide, so HasRead returns false afterwards.
            state.WasRead(readingTimeInSeconds);
            repository.Save(state);
        }

        public void WasReadAndWillBeNotShownUntilTheNextRelease(int userId, int readingTimeInSeconds)
        {
            var state = StateOf(userId);
            // Example: with 5.3 active, this saves HiddenVersion 5.3, so HasRead stays true until
            // another version becomes active.
            state.WasReadAndWillBeNotShownUntilTheNextRelease(readingTimeInSeconds);
            repository.Save(state);
        }

        private ReleaseDocumentationState StateOf(int userId)
        {
            return new ReleaseDocumentationState(repository.GetBy(userId));
        }
    }
}
