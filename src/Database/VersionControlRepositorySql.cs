/*
 * Reads active version strings from the gen schema through a ConnectionProvider query helper.
 */
using System;
using System.Linq;

namespace Infrastructure.Core.Database
{
    public class VersionControlRepositorySql : VersionControlRepository
    {
        private readonly ConnectionProvider connectionProvider;

        /// <summary>
        /// The parameterless constructor leaves connectionProvider null, so the methods fail unless
        /// they are overridden, which is possible because they are virtual.
        /// </summary>
        [Obsolete("Just for moq")]
        public VersionControlRepositorySql()
        {
        }

        public VersionControlRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public virtual string GetVersionActive()
        {
            const string query =
                "select Version from gen.VersionControl where Active = 1";

            var queryResult = connectionProvider.Query<string>(query);

            // Only the first row is used; no rows, or a null value in that row, gives an empty
            // string.
            return queryResult.FirstOrDefault() ?? string.Empty;
        }

        public virtual string GetProductVersionActive(string productKey)
        {
            const string query =
             "select Version from gen.ProductVersion where (ProductKey = @ProductKey)";

            // The key travels as the @ProductKey parameter through an anonymous object and is not
            // concatenated into the SQL.
            var queryResult = connectionProvider.Query<string>(query, new { ProductKey = productKey });

            return queryResult.FirstOrDefault() ?? string.Empty;
        }

       }
}
