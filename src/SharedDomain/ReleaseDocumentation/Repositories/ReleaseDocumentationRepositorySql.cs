/*
 * Reads a user's release state and appends readings through the ConnectionProvider's Query and
 * Execute. Named parameters come from an anonymous object or from the state's properties.
 */
using System.Linq;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation.Repositories
{
    /// <summary>
    /// Keeps every reading in gen.ReleaseDocumentationReading (see ReleaseDocumentationReading.sql);
    /// the user's last reading says which release is hidden.
    /// </summary>
    public class ReleaseDocumentationRepositorySql : ReleaseDocumentationRepository
    {
        private readonly ConnectionProvider connectionProvider;

        public ReleaseDocumentationRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public ReleaseDocumentationStateDto GetBy(int userId)
        {
            // Returns one row even for a user with no readings, or with no active version; the
            // missing subqueries just give null. Only the reading with the highest ReadingId
            // counts, so a later reading with a null HiddenVersion undoes an earlier hide.
            const string query = @"
                select @UserId as UserId,
                       (select Version from gen.VersionControl where Active = 1) as ActiveVersion,
                       (select HiddenVersion from gen.ReleaseDocumentationReading
                        where ReadingId = (select max(ReadingId) from gen.ReleaseDocumentationReading where UserId = @UserId)) as HiddenVersion";

            return connectionProvider.Query<ReleaseDocumentationStateDto>(query, new { UserId = userId }).First();
        }

        public void Save(ReleaseDocumentationState releaseDocumentationState)
        {
            const string command = @"
                insert into gen.ReleaseDocumentationReading (UserId, Version, ReadingDate, ReadingTimeInSeconds, HiddenVersion)
                values (@UserId, @ActiveVersion, @ReadingDate, @ReadingTimeInSeconds, @HiddenVersion)";

            // The @ names match the state's properties, with ActiveVersion filling the Version
            // column. Each save inserts a new row and never updates an old one.
            connectionProvider.Execute(command, releaseDocumentationState);
        }
    }
}
