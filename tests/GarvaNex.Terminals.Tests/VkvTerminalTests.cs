/*
 * Exercises three Vkv display plug-ins, loaded by assembly name, and the TalleRioCommon functions
 * and monitoring against a VkvTerminalStub.Terminal that writes its screen to an image file. Each
 * test gets a fresh terminal on a free port with a new temp path, and Dispose stops it. Pictures
 * are half red and half blue. Screen checks the 40x24 size and samples one pixel well inside each
 * half, so a picture that keeps its halves passes, while a wrong size, a shift or a blank screen
 * fails.
 */
using System.Collections.Concurrent;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Services;
using SkiaSharp;

namespace GarvaNex.Terminals.Tests;

/// <summary>
/// The Vkv plug-ins and GarvaNex.TalleRioCommon against stubs/VkvTerminal (a 40x24 screen, RGB565, as
/// in appsettings.json).
/// </summary>
public class VkvTerminalTests : IDisposable
{
    private readonly int _port = Loopback.FreePort();
    private readonly VkvTerminalStub.Terminal _terminal;

    public VkvTerminalTests()
    {
        _terminal = new VkvTerminalStub.Terminal(_port, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        _terminal.Start();
    }

    public void Dispose()
    {
        _terminal.Stop();
    }

    /// <summary>
    /// Red on the left, blue on the right.
    /// </summary>
    private static SKBitmap Picture(int width, int height)
    {
        var bitmap = new SKBitmap(width, height);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.Red);
        // The blue rectangle starts at the middle and spans half the width; for 80x48 that is x 40
        // to 80.
        canvas.DrawRect(width / 2, 0, width / 2, height, new SKPaint { Color = SKColors.Blue });
        return bitmap;
    }

    private (SKColor Left, SKColor Right) Screen()
    {
        using var screen = SKBitmap.Decode(_terminal.ScreenPath);
        Assert.Equal((40, 24), (screen.Width, screen.Height));
        // Pixels (4,12) and (36,12) lie in the middle row, well inside the left and right halves
        // of 40 columns.
        return (screen.GetPixel(4, 12), screen.GetPixel(36, 12));
    }

    [Theory]
    [InlineData("Vkv01Terminal")]
    [InlineData("Vkv02CoreTerminal")]
    [InlineData("Vkv05Terminal")]
    public async Task ShowMessage_PutsThePictureFittedOnTheScreen_AndClearScreenBlanksIt(string dll)
    {
        var assembly = AssembliesService.LoadAssembly(dll)!;
        // The first type implementing IDisplay is created through its parameterless constructor.
        var display = (IDisplay)Activator.CreateInstance(assembly.GetTypes().First(t => t.GetInterfaces().Contains(typeof(IDisplay))))!;
        var accessPoint = new AccessPoint { Name = "Entrance", TerminalIP = $"127.0.0.1:{_port}" };
        // At 80x48, twice the screen size, the picture must be scaled down to fill the 40x24
        // screen.
        using var picture = Picture(80, 48);

        await display.ShowMessage(accessPoint, "Welcome", null, picture, true, 3000);
        var shown = Screen();
        await display.ClearScreen(accessPoint);

        Assert.Equal(new System.Drawing.Size(40, 24), display.GetScreenSize());
        // The colours are compared exactly, so pure red and pure blue must come back unchanged
        // through the screen's pixel format.
        Assert.Equal((new SKColor(255, 0, 0), new SKColor(0, 0, 255)), shown);
        Assert.Equal((SKColors.Black, SKColors.Black), Screen());
    }

    [Fact]
    public async Task ShowOnDisplay_InDxt1_ReachesTheScreen()
    {
        using var picture = Picture(40, 24);

        // The picture already has the screen size, so no scaling is involved and only the encoding
        // path is tested.
        await TalleRioCommon.Functions.ShowOnDisplay(picture, $"127.0.0.1:{_port}", 3000, 2, 40, 24);

        Assert.Equal((new SKColor(255, 0, 0), new SKColor(0, 0, 255)), Screen());
    }

    [Fact]
    public async Task Monitoring_ReportsTheTerminalConnected_ThenLostWhenItStops()
    {
        var accessPoints = new Dictionary<string, AccessPoint> { ["Entrance"] = new() { Name = "Entrance", TerminalIP = $"127.0.0.1:{_port}" } };
        var assembly = AssembliesService.LoadAssembly("TalleRioCommon")!;
        // The monitoring type is created through a constructor taking the access-point dictionary.
        var monitoring = (IDisplayMonitoring)Activator.CreateInstance(assembly.GetTypes().First(t => t.GetInterfaces().Contains(typeof(IDisplayMonitoring))), accessPoints)!;
        var events = new BlockingCollection<DisplayMonitoringEventArgs>();
        monitoring.OnMonitoringEvent += events.Add;
        // Clearing the screen first gives the terminal a picture before monitoring starts, and the
        // first event's message is expected to report a 40x24 picture.
        await TalleRioCommon.Functions.ClearDisplay($"127.0.0.1:{_port}", 1, 40, 24);
        monitoring.Start();

        Assert.True(events.TryTake(out var first, 8000));
        _terminal.Stop();
        Assert.True(events.TryTake(out var second, 8000));
        monitoring.Stop();

        // The first event must report isStreaming as well as isConnected.
        Assert.Equal(("Entrance", true, true), (first.accessPointName, first.isConnected, first.isStreaming));
        Assert.StartsWith("screen: 40x24 picture", first.message);
        Assert.Equal(("Entrance", false), (second.accessPointName, second.isConnected));
    }
}
