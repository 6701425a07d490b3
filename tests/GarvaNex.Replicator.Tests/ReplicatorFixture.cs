/*
 * Builds the shared environment for the replicator tests: a TdsServer serving a temporary SQLite
 * file, and a monitoring process started with dotnet on a free loopback port, whose output lines
 * are collected into a queue. The constructor waits for the monitoring process to print its ready
 * line. It then rewrites appsettings.json beside the tests with both endpoints, so the fixture
 * must be built before the settings are first read. Tests change the database directly through
 * Acs, and use the static helpers to start processes, poll for conditions and reach non-public
 * members by reflection. Dispose stops both servers and deletes the database file.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;
using SqlServer;

namespace GarvaNex.Replicator.Tests;

/// <summary>
/// The settings are read once per process, so every test shares this collection: the SQL Server stand-in
/// (a fresh copy of its seed data) and the monitoring stand-in run on free loopback ports written into
/// appsettings.json beside the tests before the first read.
/// </summary>
[CollectionDefinition("Replicator")]
public class ReplicatorCollection : ICollectionFixture<ReplicatorFixture>
{
}

public sealed class ReplicatorFixture : IDisposable
{
    /// <summary>
    /// A new GUID per fixture keeps this database file apart from any other in the temp directory;
    /// Dispose deletes it.
    /// </summary>
    private readonly string _acsDatabase = Path.Combine(Path.GetTempPath(), $"acs-{Guid.NewGuid():N}.db");
    private readonly TdsServer _sqlServer;
    private readonly Process _monitoring;

    public ConcurrentQueue<string> MonitoringLines { get; } = new();

    public ReplicatorFixture()
    {
        _sqlServer = new TdsServer(_acsDatabase);
        _sqlServer.Start();

        // Binding to port 0 lets the OS pick an unused port, which is read back and released so
        // the child process can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var monitoringPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _monitoring = Start("dotnet", $"iMonServer.dll {monitoringPort}", MonitoringLines);
        // Blocks until the child prints its ready line, at most 20 seconds by default; a false
        // result fails the fixture, so no test runs against a monitoring server that never came
        // up.
        Assert.True(WaitFor(MonitoringLines, "iMonServer listening"));

        var path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var settings = JsonNode.Parse(File.ReadAllText(path))!;
        // DbInstance takes host and port separated by a comma, while MonitorProviderHostAddress
        // takes host:port.
        settings["DbInstance"] = $"127.0.0.1,{_sqlServer.Port}";
        settings["MonitorProviderHostAddress"] = $"127.0.0.1:{monitoringPort}";
        File.WriteAllText(path, settings.ToJsonString());
    }

    /// <summary>
    /// Runs a statement on the access-control data behind the SQL Server stand-in.
    /// </summary>
    public void Acs(string sql)
    {
        // Pooling=False closes the file with the connection, so no pooled handle keeps the
        // database open when Dispose deletes it.
        using var connection = new SqliteConnection($"Data Source={_acsDatabase};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    public static Process Start(string file, string arguments, ConcurrentQueue<string> lines)
    {
        var process = new Process
        {
            StartInfo = new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                UseShellExecute = false
            }
        };
        // Null Data marks the end of the stream and is dropped, so the queue holds only real
        // lines.
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
        process.Start();
        // Reading can only begin after Start; from then on lines are queued from another thread,
        // which is why the queue is concurrent.
        process.BeginOutputReadLine();
        return process;
    }

    public static bool WaitFor(ConcurrentQueue<string> lines, string text, int timeoutMs = 20000) =>
        WaitFor(() => lines.Any(x => x.Contains(text)), timeoutMs);

    public static bool WaitFor(Func<bool> condition, int timeoutMs = 20000)
    {
        var sw = Stopwatch.StartNew();
        // Polls every 100 ms: a condition already true returns at once, and the timeout is only
        // checked after a failed check.
        while (!condition())
        {
            if (sw.ElapsedMilliseconds > timeoutMs)
                return false;
            Thread.Sleep(100);
        }
        return true;
    }

    /// <summary>
    /// Field, SetField and Call look up only non-public instance members of the runtime type; an
    /// unknown name throws a NullReferenceException at the null-forgiving access.
    /// </summary>
    public static object? Field(object target, string name) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(target);

    public static void SetField(object target, string name, object? value) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(target, value);

    public static Task Call(object target, string name, params object[] args) =>
        (Task)target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, args)!;

    public void Dispose()
    {
        _sqlServer.Dispose();
        // Kill(true) ends the whole process tree of the dotnet host, not just the host.
        _monitoring.Kill(true);
        _monitoring.Dispose();
        File.Delete(_acsDatabase);
    }
}
