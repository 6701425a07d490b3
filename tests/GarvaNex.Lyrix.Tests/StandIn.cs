using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

// The device test writes appsettings.json beside the tests, which the stand-ins also read at start.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarvaNex.Lyrix.Tests;

/// <summary>
/// Runs a stand-in program (copied beside the tests) on a free loopback port and keeps its output.
/// </summary>
public sealed class StandIn : IDisposable
{
    private readonly Process _process;

    public int Port { get; } = FreePort();

    public ConcurrentQueue<string> Output { get; } = new();

    public StandIn(string name, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
        // The program's own arguments come after its dll path and the --urls binding, in the order
        // given.
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, name + ".dll"), "--urls", $"http://127.0.0.1:{Port}" }.Concat(args))
        {
            info.ArgumentList.Add(arg);
        }
        _process = Process.Start(info)!;
        _process.OutputDataReceived += (_, e) => { if (e.Data != null) Output.Enqueue(e.Data); };
        _process.BeginOutputReadLine();
        // Polls up to 100 times, 100 ms apart, so for about ten seconds, and returns on the first
        // connection that succeeds.
        for (var i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, Port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException($"{name} did not start");
    }

    public void Dispose()
    {
        // Waiting after Kill lets the process exit fully before it is disposed.
        _process.Kill();
        _process.WaitForExit();
        _process.Dispose();
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
