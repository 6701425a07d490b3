using System.Collections.Concurrent;
using System.Diagnostics;
using static GarvaNex.Replicator.Tests.ReplicatorFixture;

namespace GarvaNex.Replicator.Tests;

/// <summary>
/// Both ways the Replicator starts; with the refusing licence stand-in the start ends at the data
/// provider's licence check, and the service keeps running until it is stopped.
/// </summary>
[Collection("Replicator")]
public class ProgramTests
{
    private const string LicenceRefused = "Failed to start service: License verification error. Module: HtBioBisFeature";

    private sealed class EnterKey : TextReader
    {
        public readonly SemaphoreSlim Pressed = new(0);

        public override string? ReadLine()
        {
            Pressed.Wait();
            return string.Empty;
        }
    }

    [Fact]
    public async Task DebugModeRunsTheWorkerUntilEnter()
    {
        var output = new StringWriter();
        var enter = new EnterKey();
        var (stdout, stdin) = (Console.Out, Console.In);
        Console.SetOut(TextWriter.Synchronized(output));
        Console.SetIn(enter);
        try
        {
            var main = Task.Run(() => Program.Main(["debug"]));
            Assert.True(WaitFor(() => output.ToString().Contains(LicenceRefused)));
            enter.Pressed.Release();
            await main.WaitAsync(TimeSpan.FromSeconds(20));
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetIn(stdin);
        }

        Assert.Contains("Press Enter to stop service", output.ToString());
        Assert.Contains("Stop service...", output.ToString());
    }

    [Fact]
    public void ServiceModeRunsTheHostUntilTerminated()
    {
        // The host knows a systemd service by its parent process's name: a copy of sh so named starts it.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var systemd = Path.Combine(folder, "systemd");
        File.Copy("/bin/sh", systemd);
        var lines = new ConcurrentQueue<string>();
        using var shell = Start(systemd, "-c \"dotnet GarvaNex.Replicator.dll & echo pid=$!; wait\"", lines);
        try
        {
            Assert.True(WaitFor(lines, LicenceRefused));
            Assert.True(WaitFor(lines, "Application started"));
            var pid = lines.First(x => x.StartsWith("pid=")).Substring(4);
            Process.Start("kill", $"-TERM {pid}").WaitForExit();
            Assert.True(shell.WaitForExit(20000));
        }
        finally
        {
            if (!shell.HasExited)
                shell.Kill(true);
            Directory.Delete(folder, true);
        }

        Assert.Contains(lines, x => x.Contains("Stop service..."));
    }
}
