/*
 * Checks the LunaFastTerminal display and monitoring against a LunaFastTerminalStub.Terminal on a
 * free loopback port, which records the commands it receives. The display test sends five texts
 * and expects door commands for only some of them. The monitoring tests wait for connect and
 * disconnect events with blocking takes limited to 8 seconds. The last test uses a raw TcpListener
 * that never answers, to see whether polling goes on after Stop.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.LunaFastTerminal;
using SkiaSharp;

namespace GarvaNex.Terminals.Tests;

/// <summary>
/// 016 against stubs/LunaFastTerminal (account admin/secret, as in appsettings.json).
/// </summary>
public class LunaFastTerminalTests
{
    [Fact]
    public async Task ShowMessage_OpensOrClosesTheDoorWithTheConfiguredText_AndSendsNothingForOtherTexts()
    {
        var port = Loopback.FreePort();
        var terminal = new LunaFastTerminalStub.Terminal(port, "admin", "secret");
        terminal.Start();
        IDisplay display = new LunaFastTerminal.LunaFastTerminal();
        var accessPoint = new AccessPoint { Name = "Entrance", TerminalIP = $"127.0.0.1:{port}" };
        using var picture = new SKBitmap(8, 8);

        // Only three of the five texts produce commands, and the expected pairs show that the text
        // sent to the terminal is not the text given.
        foreach (var text in new[] { "Welcome", "Look at the camera", "persinfo", "Card not found", "Present card" })
        {
            await display.ShowMessage(accessPoint, text, null, picture, false, 1000);
        }
        terminal.Stop();

        // The comparison is ordered, so the commands must arrive in the order the texts were
        // shown.
        Assert.Equal([("open", "Welcome!"), ("open", "Hello"), ("close", "Unknown card")], terminal.Commands);
    }

    [Fact]
    public async Task Monitoring_ReportsConnected_ThenDisconnectedWhenTheTerminalStops()
    {
        var port = Loopback.FreePort();
        var terminal = new LunaFastTerminalStub.Terminal(port, "admin", "secret");
        terminal.Start();
        var events = new BlockingCollection<DisplayMonitoringEventArgs>();
        var monitoring = new LunaFastTerminalMonitoring(new Dictionary<string, AccessPoint>
        {
            ["Entrance"] = new() { Name = "Entrance", TerminalIP = $"127.0.0.1:{port}" },
            ["Exit"] = new() { Name = "Exit" },
        });
        monitoring.OnMonitoringEvent += events.Add;
        monitoring.Start();

        // The first event must be the connected report; the second comes after the terminal has
        // stopped.
        Assert.True(events.TryTake(out var first, 8000));
        terminal.Stop();
        Assert.True(events.TryTake(out var second, 8000));
        monitoring.Stop();

        Assert.Equal(("Entrance", true), (first.accessPointName, first.isConnected));
        Assert.Equal(("Entrance", false), (second.accessPointName, second.isConnected));
    }

    [Fact]
    public async Task Monitoring_StoppedDuringAPass_PollsNoMore()
    {
        // A terminal that takes the connection and never answers, so the pass waits for the request timeout.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var monitoring = new LunaFastTerminalMonitoring(new Dictionary<string, AccessPoint>
        {
            ["Entrance"] = new() { Name = "Entrance", TerminalIP = $"127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}" },
        });
        monitoring.Start();

        // Accepting the first connection proves a pass began; the connection is left unanswered,
        // so the pass is still waiting when Stop is called.
        using var polled = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(8));
        monitoring.Stop();
        var next = listener.AcceptTcpClientAsync();
        // A new connection within 9 seconds would mean polling continued after Stop.
        var polledAgain = await Task.WhenAny(next, Task.Delay(9000)) == next;
        listener.Stop();

        Assert.False(polledAgain);
    }
}
