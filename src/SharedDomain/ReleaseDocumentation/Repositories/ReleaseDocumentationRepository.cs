/*
 * Reads a user's release documentation state as a DTO and saves the domain state object.
 */
namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation.Repositories
{
    public interface ReleaseDocumentationRepository
    {
        ReleaseDocumentationStateDto GetBy(int userId);
        void Save(ReleaseDocumentationState releaseDocumentationState);
    }
}
