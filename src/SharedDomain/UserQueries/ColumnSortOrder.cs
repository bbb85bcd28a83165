/*
 * Sort direction for a column. The implicit values make Ascending the default, not None.
 */
namespace Infrastructure.Core.SharedDomain.UserQueries
{
    public enum ColumnSortOrder
    {
        Ascending,
        Descending,
        None
    }
}
