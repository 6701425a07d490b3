// Stand-in for Microsoft SQL Server: serves a SQLite file over TDS on 127.0.0.1 (see TdsServer).
// Usage: SqlServer <port> <database file> [schema script]
using SqlServer;

int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
string database = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "acs.db");

using var server = new TdsServer(database, port, args.Length > 2 ? args[2] : null);
server.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{server.Port}, database {Path.GetFullPath(database)}");
Thread.Sleep(Timeout.Infinite);
