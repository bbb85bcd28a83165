// Stand-in for SQL Server: listens on 127.0.0.1 at the port given, speaks TDS 7.4 as SqlClient does
// and keeps each database (the connection's Initial Catalog) in SQLite files under a data folder,
// for the life of the process.
//
//     SqlServer PORT [DATA-FOLDER]
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        var port = int.Parse(args[0]);
        var dataFolder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "sqlserver-stand-in-" + Environment.ProcessId);
        Directory.CreateDirectory(dataFolder);
        var databases = new Databases(dataFolder);

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, databases).Run()) { IsBackground = true }.Start();
        }
    }
}
