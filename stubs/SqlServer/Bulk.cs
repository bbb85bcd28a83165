// Stand-in for SQL Server: bulk copy, as SqlBulkCopy drives it: its first batch asks the table's
// columns and collations, "insert bulk" names the table, and the BULK_LOAD message brings the rows.
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed partial class Session
{
    private const string Collation = "SQL_Latin1_General_CP1_CI_AS";
    public string BulkTable;

    /// <summary>
    /// A column's declared type as its table was created, such as decimal(10,2).
    /// </summary>
    public string DeclaredType(string table, string column, string schema)
    {
        using var command = Database.CreateCommand();
        command.CommandText = "select type from pragma_table_info(@table, @schema) where name = @column";
        command.Transaction = Transaction;
        command.Parameters.AddWithValue("@table", table);
        command.Parameters.AddWithValue("@schema", schema ?? "main");
        command.Parameters.AddWithValue("@column", column);
        return command.ExecuteScalar() as string;
    }

    /// <summary>
    /// sp_tablecollations_100: a row for each column of the table, with the collation of the
    /// text columns.
    /// </summary>
    public void TableCollations(string table)
    {
        var name = table.Split('.').Last().Trim('[', ']', '"');
        var rows = new List<object[]>();
        using (var command = Database.CreateCommand())
        {
            command.CommandText = "select cid + 1, name, type from pragma_table_info(@table)";
            command.Transaction = Transaction;
            command.Parameters.AddWithValue("@table", name);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var text = SqlType.FromName(reader.GetString(2))?.IsText == true;
                rows.Add(new object[] { reader.GetInt64(0), reader.GetString(1), text ? new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 } : null, text ? Collation : null });
            }
        }
        Engine.WriteRows(new List<string> { "colid", "name", "tds_collation", "collation" },
            new List<SqlType> { SqlType.Int, SqlType.Text, SqlType.Bytes, SqlType.Text }, rows);
        Engine.Done(0xC1, rows.Count);
    }

    /// <summary>
    /// Writes the rows of a BULK_LOAD message into the table that "insert bulk" named, inside
    /// the session's transaction when there is one.
    /// </summary>
    private void BulkLoad(byte[] payload)
    {
        var reader = new TdsReader(payload);
        var names = new List<string>();
        var types = new List<SqlType>();
        var count = 0;
        try
        {
            while (!reader.AtEnd)
            {
                var token = reader.Byte();
                if (token == 0x81)
                {
                    var columns = reader.UShort();
                    for (var i = 0; i < columns; i++)
                    {
                        reader.UInt();
                        reader.UShort();
                        types.Add(SqlType.Read(reader));
                        names.Add(reader.BVarChar());
                    }
                }
                else if (token == 0xD1)
                {
                    using var command = Database.CreateCommand();
                    command.Transaction = Transaction;
                    command.CommandText = "insert into \"" + BulkTable + "\" (" + string.Join(", ", names.Select(n => "\"" + n + "\"")) + ") values ("
                        + string.Join(", ", names.Select((_, i) => "@p" + i)) + ")";
                    for (var i = 0; i < types.Count; i++) command.Parameters.AddWithValue("@p" + i, Engine.ToSqlite(types[i].ReadValue(reader)));
                    command.ExecuteNonQuery();
                    count++;
                }
                else break;
            }
            Out.Done(0xFD, 0x10, 0, count);
        }
        catch (SqliteException e)
        {
            Out.Error(50000, e.Message);
            Out.Done(0xFD, 0x02, 0, 0);
        }
    }
}
