/*
 * Drives the emulator's window headlessly and checks what each button sends through a connected
 * client. Run shows the window, pumps the dispatcher, connects a client and waits until the
 * clients label reads 1 before running the test body. Its finally block clicks Stop and closes the
 * window, so the next test starts against a stopped server.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GarvaNex.FaceEmulator.ViewModels;
using GarvaNex.FaceEmulator.Views;
using static GarvaNex.FaceEmulator.Tests.RecognitionEventsTests;

namespace GarvaNex.FaceEmulator.Tests;

/// <summary>
/// 011's window on the headless platform, its buttons clicked, with 012's RecognitionEvents connected to it.
/// </summary>
public class MainWindowViewTests
{
    private static async Task Run(Func<MainWindowView, Client, Task> test)
    {
        var window = new MainWindowView { DataContext = new MainWindowViewModel() };
        window.Show();
        // RunJobs processes the UI jobs queued by Show. This lets the window's start-up handlers
        // run before a client connects.
        Dispatcher.UIThread.RunJobs();
        try
        {
            await using var client = await Client.Connect();
            await Until(() => Clients(window) == "Clients: 1");
            await test(window, client);
        }
        finally
        {
            Click(window, "Stop");
            window.Close();
        }
    }

    private static void Click(Window window, string content)
    {
        // Single throws unless exactly one button has this content. Comparing from the string side
        // means a button with non-string content never matches.
        window.GetVisualDescendants().OfType<Button>().Single(b => content.Equals(b.Content))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    private static T Find<T>(Window window, string name) where T : Control => window.FindControl<T>(name)!;

    private static string? Clients(Window window) => Find<Label>(window, "ClientsCount").Content as string;

    [AvaloniaFact]
    public Task Open_SeedsLinesAndSendsCam1Cam2() => Run(async (window, client) =>
    {
        Assert.Equal("Camera1, 0.9, 10\nCamera2, 0.9, 10\nCamera3, 0.9, 10\nCamera4, 0.9, 10\n", Find<TextBox>(window, "ListEventParams").Text);

        Click(window, "Send cam1");
        var e = await client.Next();
        // cam1 and cam2 send the fixed person ids 20145 and 20146 with score 0.9.
        Assert.Equal(("cam1", "20145", 0.9), (e.CameraName, e.PersonId, e.Score));
        Click(window, "Send cam2");
        e = await client.Next();
        Assert.Equal(("cam2", "20146", 0.9), (e.CameraName, e.PersonId, e.Score));
    });

    [AvaloniaFact]
    public Task Send_TakesIdSimilarityLogIdFromTheBox() => Run(async (window, client) =>
    {
        var box = Find<TextBox>(window, "EventParamsText");
        Click(window, "Send");
        var e = await client.Next();
        // With the default box text the id keeps its leading space (" 10"). The fields are split
        // on commas but not trimmed.
        Assert.Equal(("Camera 1", " 10", 0.9), (e.CameraName, e.PersonId, e.Score));

        // A line with only two fields sends nothing, and a non-numeric score is sent as 0. Idle
        // then confirms that only the Gate line produced an event.
        box.Text = "Camera 1, 0.9";
        Click(window, "Send");
        box.Text = "Gate, high, 5";
        Click(window, "Send");
        e = await client.Next();
        Assert.Equal(("Gate", 0.0), (e.CameraName, e.Score));
        Assert.True(client.Idle());
    });

    [AvaloniaFact]
    public Task AutoSend_SendsEveryLineEachTickUntilUnchecked() => Run(async (window, client) =>
    {
        var check = Find<CheckBox>(window, "AutoSendCheckBox");
        // At 200 ms, each tick sends the four seeded lines in order. Eight events cycle Camera1 to
        // Camera4 twice; for example i = 5 gives (5 - 1) % 4 + 1 = 1.
        Find<TextBox>(window, "AutoSendInterval").Text = "200";
        check.IsChecked = true;
        for (int i = 1; i < 9; i++)
        {
            Assert.Equal($"Camera{(i - 1) % 4 + 1}", (await client.Next()).CameraName);
        }

        // Events already queued when the box is unchecked are drained first. A further 500 ms with
        // nothing arriving shows that sending stopped.
        check.IsChecked = false;
        await Task.Delay(500);
        while (!client.Idle())
        {
            await client.Next();
        }
        await Task.Delay(500);
        Assert.True(client.Idle());
    });

    [AvaloniaFact]
    public Task StopStart_DropsAndTakesBackClients() => Run(async (window, client) =>
    {
        // Stop drops the client and brings the label to 0. After Start, the client's own retry
        // reconnects it.
        Click(window, "Stop");
        await client.WaitState(false);
        await Until(() => Clients(window) == "Clients: 0");

        Click(window, "Start");
        await client.WaitState(true);
        await Until(() => Clients(window) == "Clients: 1");
    });
}
