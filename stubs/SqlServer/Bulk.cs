// Stand-in for SQL Server: bulk copy, as SqlBulkCopy drives it.
namespace SqlServerStandIn;

public sealed partial class Session
{
    public void TableCollations(string table)
    {
        throw new SqlError("Bulk copy is not supported yet.");
    }

    private void BulkLoad(byte[] payload)
    {
        Out.Error(50000, "Bulk copy is not supported yet.");
        Out.Done(0xFD, 0x02, 0, 0);
    }
}
