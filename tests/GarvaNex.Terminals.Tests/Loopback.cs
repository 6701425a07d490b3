/*
 * Picks a free loopback port when the test assembly loads and writes it into appsettings.json as
 * the string ListenPort, so the plug-ins find it on their first read; FreePort hands out further
 * ports for single tests.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace GarvaNex.Terminals.Tests;

public static class Loopback
{
    public static int ListenPort { get; private set; }

    /// <summary>
    /// The plug-ins read appsettings.json once: the listener's free port is written into it before that.
    /// </summary>
    [ModuleInitializer]
    internal static void WriteListenPort()
    {
        ListenPort = FreePort();
        var path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var settings = JsonNode.Parse(File.ReadAllText(path))!;
        settings["ListenPort"] = ListenPort.ToString();
        File.WriteAllText(path, settings.ToJsonString());
    }

    public static int FreePort()
    {
        // Port 0 makes the OS choose an unused port, which is released again before it is
        // returned.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
