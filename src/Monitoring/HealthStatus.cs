/*
 * Health outcomes: Ok, tests not set, or one specific failure, such as an unreachable database,
 * folder, file or endpoint.
 */
namespace Infrastructure.Core.Monitoring
{
    public enum HealthStatus
    {
        Ok,
        TestsNotSet,
        DbConnectionFailed,
        FolderUnreachable,
        EndPointConnectionFailed,
        FileUnreachable,
        CompanyDatabaseFromSalesNetworkUnreachable,
        UnableToCreateSalesNetwork,
     }
}
