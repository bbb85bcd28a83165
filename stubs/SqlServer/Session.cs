// Stand-in for SQL Server: one client connection, from pre-login and login to its batches, RPC
// calls and transactions.
using System.Collections.Concurrent;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// Each database is a SQLite file in the data folder, with its gen schema in a second file
/// attached as gen; procedures are kept in memory.
/// </summary>
public sealed class Databases
{
    private readonly string folder;
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, Procedure>> procedures = new(StringComparer.OrdinalIgnoreCase);

    public Databases(string folder)
    {
        this.folder = folder;
    }

    public string File(string catalog, string schema = null) => Path.Combine(folder, catalog.ToLowerInvariant() + (schema == null ? "" : "." + schema) + ".db");

    public ConcurrentDictionary<string, Procedure> Procedures(string catalog) => procedures.GetOrAdd(catalog, _ => new ConcurrentDictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase));

    public SqliteConnection Open(string catalog)
    {
        var connection = new SqliteConnection("Data Source=" + File(catalog) + ";Pooling=False;Default Timeout=30");
        connection.Open();
        Run(connection, "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000; ATTACH DATABASE '" + File(catalog, "gen") + "' AS gen; PRAGMA gen.journal_mode=WAL;");
        return connection;
    }

    public static void Run(SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }
}

public sealed partial class Session
{
    private static readonly byte[] TransactionDescriptor = { 1, 0, 0, 0, 0, 0, 0, 0 };
    private readonly TcpClient client;
    private readonly TdsStream stream;
    private readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);
    public readonly Databases Databases;
    public SqliteConnection Database;
    public SqliteTransaction Transaction;
    public string Catalog;
    public TdsWriter Out = new TdsWriter();
    public Engine Engine;

    public Session(TcpClient client, Databases databases)
    {
        this.client = client;
        Databases = databases;
        stream = new TdsStream(client.GetStream());
        Engine = new Engine(this);
    }

    public bool InTransaction => Transaction != null;

    public void Run()
    {
        try
        {
            for (var message = stream.Read(); message != null; message = stream.Read())
            {
                if (message.ResetConnection) Reset();
                Out = new TdsWriter();
                switch (message.Type)
                {
                    case PacketType.PreLogin: PreLogin(); break;
                    case PacketType.Login7: Login(message.Payload); break;
                    case PacketType.SqlBatch: Batch(message.Payload); break;
                    case PacketType.Rpc: Rpc(message.Payload); break;
                    case PacketType.TransactionManager: TransactionRequest(message.Payload); break;
                    case PacketType.BulkLoad: BulkLoad(message.Payload); break;
                    // An attention is only answered with a DONE that acknowledges it, and nothing
                    // is cancelled, whereas SQL Server stops the request that is running.
                    case PacketType.Attention: Out.Done(0xFD, 0x20, 0, 0); break;
                }
                stream.Write(PacketType.Reply, Out.ToArray());
            }
        }
        catch (IOException)
        {
        }
        finally
        {
            Transaction?.Dispose();
            Database?.Dispose();
            client.Close();
        }
    }

    /// <summary>
    /// A reset only rolls back the open transaction. SQL Server's connection reset also restores
    /// the session's settings and the login's database.
    /// </summary>
    private void Reset()
    {
        Transaction?.Rollback();
        Transaction = null;
    }

    /// <summary>
    /// Answers that encryption is not supported, so the login and all that follows is sent in
    /// the clear.
    /// </summary>
    private void PreLogin()
    {
        var options = new (byte Token, byte[] Data)[]
        {
            (0x00, new byte[] { 16, 0, 0x10, 0x00, 0, 0 }),
            (0x01, new byte[] { 0x02 }),
            (0x02, new byte[] { 0 }),
            (0x03, Array.Empty<byte>()),
            (0x04, new byte[] { 0 })
        };
        var offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            Out.Byte(token).Byte((byte)(offset >> 8)).Byte((byte)offset).Byte((byte)(data.Length >> 8)).Byte((byte)data.Length);
            offset += data.Length;
        }
        Out.Byte(0xFF);
        foreach (var (_, data) in options) Out.Bytes(data);
    }

    private void Login(byte[] payload)
    {
        var reader = new TdsReader(payload, 68);
        var databaseOffset = reader.UShort();
        var databaseLength = reader.UShort();
        // No user or password is read or checked, unlike SQL Server, which rejects a login it
        // cannot authenticate.
        Catalog = databaseLength == 0 ? "master" : new TdsReader(payload, databaseOffset).Unicode(databaseLength);
        Database = Databases.Open(Catalog);

        Out.EnvChange(1, w => w.BVarChar(Catalog).BVarChar("master"));
        Out.EnvChange(7, w => w.Byte(5).Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }).Byte(0));
        Out.EnvChange(4, w => w.BVarChar(stream.PacketSize.ToString()).BVarChar(stream.PacketSize.ToString()));
        Out.Sized(0xAD, w => w.Byte(1).Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }).BVarChar("SQL Server stand-in").Bytes(new byte[] { 16, 0, 0, 0 }));
        Out.Done(0xFD, 0, 0, 0);
    }

    /// <summary>
    /// Attaches another database under its own name, for three-part names.
    /// </summary>
    public string Attach(string catalog)
    {
        if (attached.Add(catalog)) Databases.Run(Database, "ATTACH DATABASE '" + Databases.File(catalog) + "' AS \"" + catalog + "\"");
        return catalog;
    }

    private void Batch(byte[] payload)
    {
        var reader = new TdsReader(payload);
        reader.SkipAllHeaders();
        var sql = reader.Unicode((payload.Length - reader.Position) / 2);
        Engine.InProc = false;
        var error = Guard(() => Engine.Run(Parser.Parse(sql), new Scope()));
        Out.Done(0xFD, error ? 0x02 : 0x00, 0, 0);
    }

    /// <summary>
    /// Runs the action; a failure is sent as an ERROR token.
    /// </summary>
    private bool Guard(Action action)
    {
        try
        {
            action();
            return false;
        }
        catch (ReturnSignal)
        {
            return false;
        }
        catch (Exception e) when (e is SqlError or SqliteException or FormatException or InvalidCastException or OverflowException or NotSupportedException or KeyNotFoundException or ArgumentException)
        {
            Out.Error(e is SqlError sqlError ? sqlError.Number : 50000, e.Message);
            return true;
        }
    }

    private sealed class RpcParameter
    {
        public string Name;
        public bool Output;
        public SqlType Type;
        public object Value;
    }

    private void Rpc(byte[] payload)
    {
        var reader = new TdsReader(payload);
        reader.SkipAllHeaders();
        while (!reader.AtEnd)
        {
            var nameLength = reader.UShort();
            // Of the procedure ids, only 10 is known here. Any other id becomes a name that no
            // procedure has, whereas SQL Server runs its other system procedures by id as well.
            var name = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "unsupported") : reader.Unicode(nameLength);
            reader.UShort();
            var parameters = new List<RpcParameter>();
            while (!reader.AtEnd && reader.Position < payload.Length && payload[reader.Position] is not (0x80 or 0xFF))
            {
                var parameter = new RpcParameter { Name = reader.BVarChar(), Output = (reader.Byte() & 0x01) != 0 };
                parameter.Type = SqlType.Read(reader);
                parameter.Value = parameter.Type.ReadValue(reader);
                parameters.Add(parameter);
            }
            if (!reader.AtEnd) reader.Byte();
            Call(name, parameters);
        }
    }

    private void Call(string name, List<RpcParameter> parameters)
    {
        Engine.InProc = true;
        var returned = 0;
        Scope scope = null;
        var error = Guard(() =>
        {
            if (name == "sp_executesql")
            {
                scope = new Scope();
                foreach (var parameter in parameters.Skip(2)) scope[parameter.Name] = new Variable { Type = parameter.Type, Value = parameter.Value };
                Engine.Run(Parser.Parse((string)parameters[0].Value), scope);
            }
            else
            {
                var procedureName = Parser.LastName(Tokenizer.Tokenize(name), 0, out _);
                (returned, scope, _) = Engine.Call(procedureName, parameters.Select(p => (p.Name == "" ? null : p.Name, p.Value)).ToList());
            }
        });
        if (!error)
        {
            Out.Byte(0x79).Int(returned);
            for (var k = 0; k < parameters.Count; k++)
            {
                var parameter = parameters[k];
                if (!parameter.Output || scope == null || !scope.TryGetValue(parameter.Name, out var variable)) continue;
                Out.Byte(0xAC).UShort(k).BVarChar(parameter.Name).Byte(0x01).Int(0).UShort(0x0009);
                parameter.Type.WriteInfo(Out);
                parameter.Type.WriteValue(Out, variable.Value);
            }
        }
        Out.Done(0xFE, error ? 0x02 : 0x00, 0, 0);
    }

    private void TransactionRequest(byte[] payload)
    {
        var reader = new TdsReader(payload);
        reader.SkipAllHeaders();
        var request = reader.UShort();
        switch (request)
        {
            case 5:
                Transaction ??= Database.BeginTransaction(deferred: true);
                // Every transaction gets the same fixed descriptor, unlike SQL Server, which gives
                // each transaction its own.
                Out.EnvChange(8, w => w.Byte(8).Bytes(TransactionDescriptor).Byte(0));
                break;
            case 7:
                Transaction?.Commit();
                Transaction = null;
                Out.EnvChange(9, w => w.Byte(0).Byte(8).Bytes(TransactionDescriptor));
                break;
            case 8:
                Transaction?.Rollback();
                Transaction = null;
                Out.EnvChange(10, w => w.Byte(0).Byte(8).Bytes(TransactionDescriptor));
                break;
        }
        Out.Done(0xFD, 0, 0, 0);
    }
}
