using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

namespace GarvaNex.Watcher.Tests;

/// <summary>
/// Program.Main as users start it, from the test's output folder (the fixture's settings).
/// </summary>
[Collection("Watcher")]
public class ProgramTests
{
    private static readonly string Dll = Path.Combine(AppContext.BaseDirectory, "GarvaNex.Watcher.dll");

    [Fact]
    public void ConsoleStartNeedsDebugAndDebugModeStopsOnAKey()
    {
        var lines = new ConcurrentQueue<string>();
        using (var plain = WatcherFixture.Start("dotnet", $"\"{Dll}\"", lines))
        {
            Assert.True(plain.WaitForExit(60000));
            Assert.Equal(1, plain.ExitCode);
        }
        Assert.DoesNotContain(lines, l => l.Contains("Service started"));

        // Console.ReadKey needs a terminal: script gives the program one and hands on the key.
        using var debug = WatcherFixture.Start("script", $"-qfec \"dotnet '{Dll}' debug\" /dev/null", lines);
        Assert.True(WatcherFixture.WaitFor(() => lines.Any(l => l.Contains("Service started")), 60000));
        debug.StandardInput.Write("x");
        debug.StandardInput.Flush();
        Assert.True(debug.WaitForExit(30000));
        Assert.Contains(lines, l => l.Contains("Service stopped successfully"));
    }

    [Fact]
    public void UnderSystemdTheHostRunsTheWorkerUntilSigterm()
    {
        // The host takes a parent process named systemd for systemd: a shell linked under that name
        // stands in for it, and NOTIFY_SOCKET receives the state notices.
        var dir = Directory.CreateTempSubdirectory().FullName;
        var systemd = Path.Combine(dir, "systemd");
        File.CreateSymbolicLink(systemd, "/bin/sh");
        var socketPath = Path.Combine(dir, "notify");
        using var notify = new Socket(AddressFamily.Unix, SocketType.Dgram, ProtocolType.Unspecified) { ReceiveTimeout = 60000 };
        notify.Bind(new UnixDomainSocketEndPoint(socketPath));

        var lines = new ConcurrentQueue<string>();
        using var shell = WatcherFixture.Start(systemd, $"-c \"dotnet '{Dll}' & echo $!; wait\"", lines,
            new Dictionary<string, string> { ["NOTIFY_SOCKET"] = socketPath });
        try
        {
            Assert.Equal("READY=1", Receive(notify));
            Assert.Contains(lines, l => l.Contains("Service started"));

            Process.Start("kill", $"-TERM {lines.First()}").WaitForExit();
            Assert.Equal("STOPPING=1", Receive(notify));
            Assert.True(shell.WaitForExit(30000));
            Assert.True(WatcherFixture.WaitFor(() => lines.Any(l => l.Contains("Service stopped successfully"))));
        }
        finally
        {
            shell.Kill(true);
            Directory.Delete(dir, true);
        }
    }

    private static string Receive(Socket socket)
    {
        var buffer = new byte[256];
        return Encoding.ASCII.GetString(buffer, 0, socket.Receive(buffer)).Trim();
    }
}
