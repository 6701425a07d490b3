/*
 * Tests RecognitionEvents against the shared server started by VisirFixture. The constructor
 * throws without a licence, so StartBehindLicenceCheck builds the object with
 * GetUninitializedObject. It then sets the logger, server, socket URL, reconnect timer, API and
 * camera map by reflection and runs InitWebSocket. Each timer made this way is recorded with its
 * handler so that Dispose can detach it. Deliver posts frames until the event fires, and other
 * tests reach the private socket and MessageReceived directly to check reconnect, stop and
 * filtering.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Timers;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using GarvaNex.VisirRecognition;
using SkiaSharp;
using static GarvaNex.Visir.Tests.VisirFixture;

namespace GarvaNex.Visir.Tests;

/// <summary>
/// The licence stand-in refuses, so the constructor throws; the other tests take the object from behind that
/// check: made without its constructor, then given what the constructor sets after the check.
/// </summary>
[Collection("Visir")]
public class RecognitionEventsTests(VisirFixture server) : IDisposable
{
    /// <summary>
    /// Each entry keeps the exact delegate added to its timer, as removing a handler needs the same
    /// target and method.
    /// </summary>
    private readonly List<(System.Timers.Timer timer, ElapsedEventHandler tick)> _timers = new();

    /// <summary>
    /// Unhooks the reconnect timers, so no tick of an ended test re-creates the subscription under a later one.
    /// </summary>
    public void Dispose()
    {
        _timers.ForEach(t => t.timer.Elapsed -= t.tick);
    }

    private static void Set(object target, string field, object? value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(target, value);
    }

    private async Task<RecognitionEvents> StartBehindLicenceCheck(int reconnectInterval)
    {
        // No constructor runs, so every field stays at its default until it is set below.
        var events = (RecognitionEvents)RuntimeHelpers.GetUninitializedObject(typeof(RecognitionEvents));
        var api = new VisirRecognition.VisirRecognition();
        // AutoReset false gives one tick for each Start, and the interval decides how soon the
        // reconnect runs.
        var timer = new System.Timers.Timer { Interval = reconnectInterval, AutoReset = false };
        // Binds the private Timer_Elapsed of this object; CreateDelegate throws unless its
        // signature matches ElapsedEventHandler.
        var tick = (ElapsedEventHandler)Delegate.CreateDelegate(typeof(ElapsedEventHandler), events, "Timer_Elapsed");
        timer.Elapsed += tick;
        _timers.Add((timer, tick));
        Set(events, "_logger", new Logger("FaceRecognition"));
        Set(events, "_server", Configuration.GetValue("server"));
        Set(events, "_webSocketUrl", Configuration.GetValue("webSocketUrl"));
        Set(events, "_reconnectTimer", timer);
        Set(events, "_recognitionAPI", api);
        // A token is fetched before the cameras are listed, and the assertion stops the setup at
        // once if none came back.
        Assert.False(string.IsNullOrEmpty(await api.GetToken()));
        // The map is keyed by camera id with the display name as value; events are expected to
        // carry the name Entrance.
        Set(events, "_cameras", (await api.GetCameras()).ToDictionary(cam => cam.Id, cam => cam.DisplayName));
        await (Task)typeof(RecognitionEvents).GetMethod("InitWebSocket", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(events, null)!;
        return events;
    }

    /// <summary>
    /// Posts the frame to the stand-in until the plug-in raises an event (the socket may not be served yet
    /// right after it opened); returns the event and the detected face ids of the frames posted.
    /// </summary>
    private async Task<(RecognitionEventData e, List<string> detectedFaceIds)> Deliver(RecognitionEvents events, SKImage frame)
    {
        // RunContinuationsAsynchronously keeps the awaiting test code off the thread that raises
        // the event.
        var received = new TaskCompletionSource<RecognitionEventData>(TaskCreationOptions.RunContinuationsAsynchronously);
        events.OnRecognitionEvent += (_, e) =>
        {
            received.TrySetResult(e);
            return Task.FromResult(e);
        };
        var posted = new List<string>();
        // Up to 20 frames, each followed by at most 500 ms of waiting, so about 10 seconds before
        // it gives up.
        for (int i = 0; i < 20 && !received.Task.IsCompleted; i++)
        {
            posted.Add((await server.PostFrame(frame))["detectedFaceId"]!.GetValue<string>());
            await Task.WhenAny(received.Task, Task.Delay(500));
        }
        // The last wait of one second throws a TimeoutException if no event came, which fails the
        // test.
        return (await received.Task.WaitAsync(TimeSpan.FromSeconds(1)), posted);
    }

    [Fact]
    public void Constructor_RefusesWithoutLicence()
    {
        var e = Assert.Throws<Exception>(() => new RecognitionEvents());
        Assert.Contains("HtBioVisirFeature", e.Message);
    }

    [Fact]
    public async Task Event_FromSubscribedSocket_CarriesPersonAndCamera()
    {
        string id = await new VisirRecognition.VisirRecognition().CreatePerson(Person("Seen"), Face(21));
        var events = await StartBehindLicenceCheck(60000);
        await events.Start();

        // Seed 21 with the extra ellipse is another shot of the face enrolled above, so it should
        // match that person.
        var (e, detectedFaceIds) = await Deliver(events, Face(21, extra: true));
        await events.Stop();

        Assert.Equal(id, e.PersonId);
        Assert.Equal("Seen John Q (123)", e.PersonName);
        Assert.Equal("Entrance", e.CameraName);
        // Any of the posted frames may be the one that got through, so the detected face only has
        // to be among them.
        Assert.Contains(e.DetectedFaceId, detectedFaceIds);
        Assert.InRange(e.Score, 0.8, 1.0);
    }

    [Fact]
    public async Task ReconnectTimer_RestoresLostSubscription()
    {
        await new VisirRecognition.VisirRecognition().CreatePerson(Person("Again"), Face(22));
        var events = await StartBehindLicenceCheck(int.Parse(Configuration.GetValue("reconnectInterval")!));
        await events.Start();

        // Clearing the server's subscriptions under its lock drops the plug-in's subscription; the
        // loop then waits up to 10 seconds for the timer to subscribe again.
        lock (server.Store.Sync)
        {
            server.Store.Subscriptions.Clear();
        }
        for (int i = 0; i < 100 && server.Store.Subscriptions.Count == 0; i++)
        {
            await Task.Delay(100);
        }
        // The longer interval keeps further reconnect ticks from disturbing the delivery that
        // follows.
        _timers.Single().timer.Interval = 60000;
        var (e, _) = await Deliver(events, Face(22, extra: true));
        await events.Stop();

        Assert.Equal("Again John Q (123)", e.PersonName);
    }

    private static WebSocket4Net.WebSocket Socket(RecognitionEvents events) =>
        (WebSocket4Net.WebSocket)typeof(RecognitionEvents).GetField("_webSocket", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(events)!;

    [Fact]
    public async Task ReconnectTimer_OpensASocketRebuiltForANewToken()
    {
        // The socket as a tick that found no subscription leaves it: rebuilt, never opened.
        var events = await StartBehindLicenceCheck(int.Parse(Configuration.GetValue("reconnectInterval")!));
        // events.Start is never called, so an open socket can only come from this tick.
        _timers.Single().timer.Start();

        // Polls for up to about 5 seconds for the socket to report Open.
        for (int i = 0; i < 50 && Socket(events).State != WebSocket4Net.WebSocketState.Open; i++)
        {
            await Task.Delay(100);
        }
        var state = Socket(events).State;
        await events.Stop();

        Assert.Equal(WebSocket4Net.WebSocketState.Open, state);
    }

    [Fact]
    public async Task Stop_HaltsTheReconnectTimer()
    {
        var events = await StartBehindLicenceCheck(int.Parse(Configuration.GetValue("reconnectInterval")!));
        await events.Start();
        for (int i = 0; i < 50 && Socket(events).State != WebSocket4Net.WebSocketState.Open; i++)
        {
            await Task.Delay(100);
        }

        await events.Stop();
        // Two seconds give any pending tick time to fire; a socket still Closed shows the timer
        // did not reopen it.
        await Task.Delay(2000);

        Assert.Equal(WebSocket4Net.WebSocketState.Closed, Socket(events).State);
    }

    [Fact]
    public async Task Message_WithoutACandidate_RaisesNoEvent()
    {
        var events = await StartBehindLicenceCheck(60000);
        var raised = false;
        events.OnRecognitionEvent += (_, e) =>
        {
            raised = true;
            return Task.FromResult(e);
        };

        // MessageReceived is called directly with a null sender; the payload has an id and a
        // detectedFaceId but no candidates.
        typeof(RecognitionEvents).GetMethod("MessageReceived", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(events, [null, new WebSocket4Net.MessageReceivedEventArgs("{\"entityType\":\"MatchListV2\",\"payload\":{\"id\":\"e1\",\"detectedFaceId\":\"d1\"}}")]);
        // The handler may raise the event later, so the test waits a second before checking.
        await Task.Delay(1000);

        Assert.False(raised);
    }
}
