/*
 * Scenario tests that drive the shared Worker from WatcherFixture through its handlers, the
 * controller's inputs and reflection. They then check the controller outputs, WebSocket notices,
 * log lines and the pixels of the display.png the terminal emulator writes. Each scenario opens
 * with F.Reset on the access point it uses, because all tests see the same Worker, access points
 * and queues. Cards arrive either as Wiegand bits fed to wiegand0 or wiegand1, or through
 * OnCardReceived; faces arrive through OnFaceRecognitionEvent built by FaceEvent. Some tests step
 * outside the Worker: one runs a listener directly, and another drives a new WebSocketNotifier
 * over hand-made connections.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Fleck;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Services;
using GarvaNex.Watcher.Models;
using GarvaNex.Watcher.Services;
using NLog;
using NLog.Targets;
using SkiaSharp;

namespace GarvaNex.Watcher.Tests;

/// <summary>
/// Shares the fixture with the other classes of the Watcher collection and is not run in parallel
/// with them.
/// </summary>
[Collection("Watcher")]
public class WatcherTests
{
    private const string Code = WatcherFixture.Code;
    /// <summary>
    /// Card 12345 formatted with the same 26-bit pattern as Code; the reversed-bytes scenario
    /// differs only in the last flag.
    /// </summary>
    private static readonly string Encoded = CardFormatter.Encode(12345, "pffffffffnnnnnnnnnnnnnnnnp", 0, true, false, false);
    private readonly WatcherFixture F;

    public WatcherTests(WatcherFixture fixture)
    {
        F = fixture;
    }

    /// <summary>
    /// Always person fr1; the score here is the recognition score, separate from the verification
    /// score set in F.Face.Score.
    /// </summary>
    private static RecognitionEventData FaceEvent(string camera, double score) =>
        new() { EventId = "e1", CameraName = camera, PersonId = "fr1", PersonName = "Petrov Pyotr Petrovich", Score = score };

    [Fact]
    public async Task StartShowsTheLicenceFailAndTheTreeAndHandlersWaitForTheLicence()
    {
        // These lines were printed during fixture startup and are still in the queue.
        Assert.Contains(F.MonitoringLines, l => l.Contains("props={License=Fail}"));
        foreach (var item in new[] { "name=Recognition Events ", "name=Recognition API ", "path=Notifier/Server ",
                     "path=Access Points/Door/AcsDevice ", "path=Access Points/Door/Terminal ", "path=Access Points/Gate/AcsDevice " })
        {
            Assert.Contains(F.MonitoringLines, l => l.Contains(item));
        }

        F.Reset("Door", RecognitionMode.Identification);
        F.Licence(false);
        await F.Worker.OnCardReceived(new CardEventArgs { AccessPointName = "Door", CardCode = "1234" });
        // Restored before asserting, so a failing assertion cannot leave the licence off for the
        // tests that follow.
        F.Licence(true);
        Assert.Empty(F.Controller.Outputs);
    }

    [Fact]
    public async Task AcsDevicesSendTheKeypadCodeAsItCame()
    {
        // 001 to the controller's Wiegand output, 007 to the log.
        F.Reset("Door", RecognitionMode.Identification);
        // Keypad code 1234 goes out on Door's Wiegand output exactly as it came in.
        await F.Worker.OnCardReceived(new CardEventArgs { AccessPointName = "Door", CardCode = "1234" });
        Assert.Equal(new[] { "wiegand0?out=1234" }, F.Controller.Outputs);

        // Writing the configuration back is what makes NLog apply the new rule for the AcsDevice
        // logger.
        var log = new MemoryTarget { Layout = "${message}" };
        var config = LogManager.Configuration!;
        config.AddRuleForAllLevels(log, "AcsDevice");
        LogManager.Configuration = config;
        await F.Worker.OnCardReceived(new CardEventArgs { AccessPointName = "Emu", CardCode = "4321" });
        // Emu has no Net Wiegand channel in the CSV, yet the emulator logs channel 0.
        Assert.Contains(log.Logs, l => l.Contains("deviceIp=127.0.0.1:3, deviceChannel=0, cardCode=4321, accessPointName=Emu"));
    }

    [Fact]
    public void LoadAccessPointsReadsBothFormatsAndRefusesBadRows()
    {
        // Returns the bare file name, which LoadAccessPoints resolves against the output folder.
        string Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, name), text);
            return name;
        }
        const string header = "Access Point Name;Terminal IP;Net Wiegand IP;Net Wiegand Channel;Recognition Mode;Terminal Token";

        // An empty Net Wiegand IP gives a surrogate address, external terminal and disabled ports,
        // and RelayIP takes the terminal IP.
        var lobby = F.Worker.LoadAccessPoints(Write("ap-new.csv", $"{header}\nLobby;127.0.0.9;;;Hybrid;token\n"))["Lobby"];
        Assert.Equal((RecognitionMode.Hybrid, true, "127.0.0.9", true, false), (lobby.RecognitionMode, lobby.IsSurrogateNwIp, lobby.RelayIP, lobby.IsExternalTerminal, lobby.PortsEnable));

        // The old format is rewritten in the new one; the output fields win over the input ones, and
        // a terminal that is its own Wiegand output has no Net Wiegand.
        var old = Write("ap-old.csv", "name;display IP;wiegand out IP;wiegand out number;wiegand in IP;wiegand in number;relay IP;relay number;relay delay ms\n" +
                                      "Hall;127.0.0.10;;;127.0.0.12;1;;;\nYard;127.0.0.13;127.0.0.13;0;127.0.0.14;1;;;\n");
        var points = F.Worker.LoadAccessPoints(old);
        // Hall takes its Net Wiegand IP and channel from the wiegand in columns, with relay 1 and
        // door sensor port B.
        Assert.Equal(("127.0.0.12", "1", 1, "B", true), (points["Hall"].NetWiegandIP, points["Hall"].DoorSensorChannel, points["Hall"].RelayNum, points["Hall"].DoorSensorPort, points["Hall"].PortsEnable));
        Assert.Equal(("127.0.0.13", true, false), (points["Yard"].NetWiegandIP, points["Yard"].IsSurrogateNwIp, points["Yard"].PortsEnable));
        // The old file has been overwritten with the new header.
        Assert.Equal(header, File.ReadLines(Path.Combine(AppContext.BaseDirectory, old)).First());
        // Reading the rewritten file again yields the same two points.
        Assert.Equal(2, F.Worker.LoadAccessPoints(old).Count);

        var twin = Write("ap-twin.csv", $"{header}\nTwin;127.0.0.30;;;Identification;\nTwin;127.0.0.31;;;Identification;\n");
        Assert.Equal("Duplicate access point name in configuration: Twin", Assert.Throws<Exception>(() => F.Worker.LoadAccessPoints(twin)).Message);
        // One's Net Wiegand IP equals Two's terminal IP, so the check spans both columns.
        var sameIp = Write("ap-ip.csv", $"{header}\nOne;127.0.0.32;127.0.0.33;0;Identification;\nTwo;127.0.0.33;;;Identification;\n");
        Assert.StartsWith("Duplicate IP addresses", Assert.Throws<Exception>(() => F.Worker.LoadAccessPoints(sameIp)).Message);
        // A channel of "x" is not a number and surfaces as a FormatException.
        Assert.Throws<FormatException>(() => F.Worker.LoadAccessPoints(Write("ap-bad.csv", $"{header}\nBad;127.0.0.40;127.0.0.41;x;Identification;\n")));
        // A missing file gives an empty result rather than an exception.
        Assert.Empty(F.Worker.LoadAccessPoints("ap-missing.csv"));
    }

    [Fact]
    public void NetWiegandInputsBecomeWorkerEvents()
    {
        F.Reset("Door", RecognitionMode.Identification);
        F.Reset("Gate", RecognitionMode.VerificationGateway);
        var events = new ConcurrentQueue<string>();
        // The receiver's events are static, so these handlers run beside the Worker's and must be
        // removed in finally, or later tests would keep feeding them.
        NetwiegandReceiver.CardEventHandler card = a => { events.Enqueue($"card {a.AccessPointName} {a.CardNumber}"); return Task.CompletedTask; };
        NetwiegandReceiver.DoorSensorEventHandler door = a => { events.Enqueue($"door {a.AccessPointName} {a.SensorActivated}"); return Task.CompletedTask; };
        NetwiegandReceiver.AccessGrantedEventHandler granted = a => { events.Enqueue($"granted {a.AccessPointName}"); return Task.CompletedTask; };
        NetwiegandReceiver.AccessGrantedGatewayEventHandler gateway = a => { events.Enqueue($"gateway {a.AccessPointName}"); return Task.CompletedTask; };
        WatchDogEventHandler watchdog = a => events.Enqueue($"watchdog {a.AccessPointName} {a.IsConnected}");
        NetwiegandReceiver.OnCardReceived += card;
        NetwiegandReceiver.OnDoorSensorReceived += door;
        NetwiegandReceiver.OnAccessGrantedReceived += granted;
        NetwiegandReceiver.OnAccessGrantedGatewayReceived += gateway;
        NetwiegandReceiver.OnWatchDogElapsed += watchdog;
        try
        {
            // in0A set to 1 yields both Door's granted and Gate's gateway event, while in0A
            // returning to 0 yields none; in1B reports both edges.
            F.Feed("wiegand0", Code);
            F.Feed("in1B", "1");
            F.Feed("in1B", "0");
            F.Feed("in0A", "1");
            F.Feed("in0A", "0");
            var expected = new[] { "card Door 12345", "door Gate True", "door Gate False", "granted Door", "gateway Gate" };
            Assert.True(WatcherFixture.WaitFor(() => expected.All(events.Contains)), string.Join(", ", events));
            // Exactly five non-watchdog events, so none of the feeds was delivered twice.
            Assert.Equal(expected.Length, events.Count(e => !e.StartsWith("watchdog")));

            // A controller that drops its inputs is asked again at once.
            var openings = F.Controller.Openings.Count(o => o == "wiegand0");
            // The controller closes its open inputs; the receiver must reopen wiegand0, raising
            // its opening count.
            F.Controller.Drop();
            Assert.True(WatcherFixture.WaitFor(() => F.Controller.Openings.Count(o => o == "wiegand0") > openings));
            Assert.True(WatcherFixture.WaitFor(() => events.Contains("watchdog Door True"), 15000));
        }
        finally
        {
            NetwiegandReceiver.OnCardReceived -= card;
            NetwiegandReceiver.OnDoorSensorReceived -= door;
            NetwiegandReceiver.OnAccessGrantedReceived -= granted;
            NetwiegandReceiver.OnAccessGrantedGatewayReceived -= gateway;
            NetwiegandReceiver.OnWatchDogElapsed -= watchdog;
        }
    }

    [Fact]
    public async Task ListenerStopsOnAnInputTheControllerDoesNotHave()
    {
        bool? enabled = null;
        using var cancellation = new CancellationTokenSource(10000);
        // The input name does not exist on the controller; the wait of 12 s is longer than the 10
        // s token.
        var parameters = new NetWiegandParameters { AccessPointName = "Door", PortUrl = $"http://{F.AccessPoints["Door"].NetWiegandIP}/nothing", MessageWaitingTimeSeconds = 12 };
        await ListenerTasksService.StartListenerTaskAsync(new GarvaNex.Common.Services.Logger("Netwiegand"), parameters, (_, _) => { }, "Missing",
            _ => { }, v => enabled = v, _ => { }, _ => { }, () => Task.CompletedTask, cancellation.Token);
        // enabled false with the token not yet cancelled means the listener returned by itself,
        // not by timeout or cancellation.
        Assert.Equal((false, false), (enabled, cancellation.IsCancellationRequested));
    }

    [Fact]
    public async Task IdentificationCardIsLookedUpSentAndAnnouncedAndBypassesForwardIt()
    {
        F.Reset("Door", RecognitionMode.Identification);
        F.Feed("wiegand0", Code);
        var notice = F.Notice("CardPresented");
        Assert.Equal(("Door", Code), ((string?)notice["AccessPoint"], (string?)notice["CardCode"]));
        // The event id is a 32-character string.
        Assert.Equal(32, ((string?)notice["EventId"])?.Length);
        Assert.Contains($"wiegand0?out={Code}", F.Controller.Outputs);

        // A second card inside the session is not forwarded, nor a card of nobody in the local DB.
        F.Feed("wiegand0", Code);
        // Card 999 has no row in the local DB.
        F.Feed("wiegand0", CardFormatter.Encode(999, "pffffffffnnnnnnnnnnnnnnnnp"));
        // An absence cannot be waited for, so a fixed pause gives the Worker time to send anything
        // it would.
        Thread.Sleep(1000);
        // Only the first card's output.
        Assert.Single(F.Controller.Outputs);

        // Manual bypass: in VerificationFaceAndCard the door contact turns it on, and a card then
        // passes without a face.
        var door = F.Reset("Door", RecognitionMode.VerificationFaceAndCard);
        door.RecognitionSettings.ManualBypass = true;
        // Door contact in0B switches the manual bypass on for this mode.
        F.Feed("in0B", "1");
        Assert.True(WatcherFixture.WaitFor(() => door.ManualBypassActivated));
        F.Feed("wiegand0", Code);
        F.Output($"wiegand0?out={Code}");

        // Emergency bypass: while the recognition events are lost, cards pass in any mode.
        F.Reset("Door", RecognitionMode.VerificationCardAndFace);
        // Calls the Worker's private connection handler as the recognition plug-in would.
        await F.RecognitionEventsConnected(false);
        try
        {
            F.Feed("wiegand0", Code);
            F.Output($"wiegand0?out={Code}");
        }
        finally
        {
            // Restored in finally, so later tests do not run in emergency bypass.
            await F.RecognitionEventsConnected(true);
        }
    }

    [Fact]
    public void AccessResultWaitsForTheControllerAndTheDoorContactEndsOrHoldsTheSession()
    {
        var door = F.Reset("Door", RecognitionMode.Identification);
        door.RecognitionSettings.DisplayAcsAccessResult = true;
        // With DisplayAcsAccessResult on, the Worker waits up to this timeout for the controller's
        // granted signal.
        door.RecognitionSettings.AccessGrantedTimeoutMs = 1000;
        F.Feed("wiegand0", Code);
        Assert.True(WatcherFixture.WaitFor(() => door.IsWaitingAccessGranted));
        F.Feed("in0A", "1");
        F.Notice("AccessGranted");
        F.Feed("in0B", "1");
        F.Notice("EntryMade");
        // EntryMade ends the session, putting LastDetectionTime back to MinValue.
        Assert.Equal(DateTime.MinValue, door.LastDetectionTime);

        // No signal in time: denied.
        door = F.Reset("Door", RecognitionMode.Identification);
        door.RecognitionSettings.DisplayAcsAccessResult = true;
        // No in0A is fed, so the 500 ms wait ends in AccessDenied carrying the card code.
        door.RecognitionSettings.AccessGrantedTimeoutMs = 500;
        F.Feed("wiegand0", Code);
        Assert.Equal(Code, (string?)F.Notice("AccessDenied")["CardCode"]);
        Assert.True(WatcherFixture.Shows(new SKColor(255, 190, 190)));
        Assert.DoesNotContain(F.Notices, n => (string?)n["EventType"] == "AccessGranted");

        // Held by the door contact: no session starts until it is released.
        door = F.Reset("Door", RecognitionMode.Identification);
        // With HoldByDoorContact on, an active door contact blocks new sessions.
        door.RecognitionSettings.FinishSessionByDoorContact = false;
        door.RecognitionSettings.HoldByDoorContact = true;
        F.Feed("in0B", "1");
        Assert.True(WatcherFixture.WaitFor(() => door.IsHolded));
        F.Feed("wiegand0", Code);
        // Fixed pause, as the held card must produce nothing.
        Thread.Sleep(1000);
        Assert.Empty(F.Controller.Outputs);
        F.Feed("in0B", "0");
        Assert.True(WatcherFixture.WaitFor(() => !door.IsHolded));
        F.Feed("wiegand0", Code);
        F.Output($"wiegand0?out={Code}");
    }

    [Fact]
    public async Task VerificationModesJoinTheCardAndTheFace()
    {
        // Face first, then the card.
        F.Reset("Door", RecognitionMode.VerificationCardAndFace);
        await F.Worker.OnFaceRecognitionEvent(FaceEvent("Door", 0.5));
        Assert.True(WatcherFixture.Shows(new SKColor(200, 255, 255)));
        F.Feed("wiegand0", Code);
        // Verified modes send the code formatted from the card number in the DB, not the raw bits
        // fed in.
        F.Output($"wiegand0?out={Encoded}");
        F.Output("relay0?pulse=1000");
        F.Notice("FaceRecognized");

        // The code sent for the card has its bytes reversed when the point asks for it.
        F.Reset("Door", RecognitionMode.VerificationCardAndFace).RecognitionSettings.ReverseCardCodeBytes = true;
        await F.Worker.OnFaceRecognitionEvent(FaceEvent("Door", 0.5));
        F.Feed("wiegand0", Code);
        F.Output($"wiegand0?out={CardFormatter.Encode(12345, "pffffffffnnnnnnnnnnnnnnnnp", 0, true, false, true)}");

        // Card first, then the face; a low verification score fails.
        var door = F.Reset("Door", RecognitionMode.VerificationFaceAndCard);
        // A timeout of 0 lets the face event follow the card at once.
        door.RecognitionSettings.PreVerificationTimeoutMs = 0;
        F.Feed("wiegand0", Code);
        Assert.True(WatcherFixture.Shows(new SKColor(190, 220, 255)));
        F.Face.Score = 0.5;
        // The result carries the verification score from F.Face.Score, not the event's 0.99; 0.5
        // fails and 0.85 below passes.
        Assert.Equal(0.5, (await F.Worker.OnFaceRecognitionEvent(FaceEvent("Door", 0.99)))!.Score);
        Assert.True(WatcherFixture.Shows(new SKColor(240, 200, 255)));
        Assert.Empty(F.Controller.Outputs);
        // Put back to its Reset value so the second face event starts from the same state as the
        // first.
        door.LastVerificationTime = DateTime.MinValue;
        F.Face.Score = 0.85;
        Assert.Equal(0.85, (await F.Worker.OnFaceRecognitionEvent(FaceEvent("Door", 0.99)))!.Score);
        F.Output($"wiegand0?out={Encoded}");

        // Hybrid: with a card the face needs only the low similarity.
        door = F.Reset("Door", RecognitionMode.Hybrid);
        door.RecognitionSettings.PreVerificationTimeoutMs = 0;
        F.Face.Score = 0.65;
        F.Feed("wiegand0", Code);
        // The card must be recorded before the face event, or the face would be judged without it.
        Assert.True(WatcherFixture.WaitFor(() => door.LastReaderEventTime > DateTime.MinValue));
        await F.Worker.OnFaceRecognitionEvent(FaceEvent("Door", 0.3));
        F.Output($"wiegand0?out={Encoded}");

        // Gateway: the card goes to output 0, the gateway's granted signal and the trigger open the
        // verification, and the verified code goes to output 1.
        var gate = F.Reset("Gate", RecognitionMode.VerificationGateway);
        // Gate's own reader is wiegand1, but the raw card goes out on output 0.
        F.Feed("wiegand1", Code);
        F.Output($"wiegand0?out={Code}");
        // in0A is the gateway's granted signal, and in1B then makes verification available.
        F.Feed("in0A", "1");
        Assert.True(WatcherFixture.Shows(new SKColor(230, 230, 230)));
        F.Feed("in1B", "1");
        Assert.True(WatcherFixture.WaitFor(() => gate.IsVerificationAvailableForGate));
        await F.Worker.OnFaceRecognitionEvent(FaceEvent("Gate", 0.3));
        F.Output($"wiegand1?out={Encoded}");
        F.Output("relay1?pulse=1000");
    }

    [Fact]
    public async Task FaceIdentificationSendsTheCardCodeAndShowsTheGreeting()
    {
        F.Reset("Door", RecognitionMode.Identification);
        // A recognition score of 0.95 is enough for Identification: the formatted code goes out,
        // then the relay pulse, in that order.
        Assert.NotNull(await F.Worker.OnFaceRecognitionEvent(FaceEvent("Door", 0.95)));
        Assert.Equal(new[] { $"wiegand0?out={Encoded}", "relay0?pulse=1000" }, F.Controller.Outputs);
        Assert.Equal(Encoded, (string?)F.Notice("FaceRecognized")["CardCode"]);

        // The greeting of GreetingTemplate.json on the emulator's 640x960 screen: the photo from
        // recognition, the logo, the title and the names.
        using (var greeting = SKBitmap.Decode(Path.Combine(AppContext.BaseDirectory, "display.png")))
        {
            // The photo is the blue image from GetPersonPhoto, the logo pixel is mostly blue, and
            // Drawn looks for any non-white pixel in columns 20 to 619 of the given rows.
            Assert.Equal((640, 960), (greeting.Width, greeting.Height));
            Assert.Equal(SKColors.Blue, greeting.GetPixel(320, 380));
            var logo = greeting.GetPixel(270, 810);
            Assert.True(logo.Blue > 100 && logo.Red < 60, logo.ToString());
            bool Drawn(int top, int bottom) => Enumerable.Range(20, 600).Any(x => Enumerable.Range(top, bottom - top).Any(y => greeting.GetPixel(x, y) != SKColors.White));
            Assert.True(Drawn(40, 140) && Drawn(600, 760));
            // Rows 770 to 799 stay white, between the drawn text and the logo.
            Assert.False(Drawn(770, 800));
        }

        // Below the similarity: nothing is sent, identification_failed is shown.
        F.Reset("Door", RecognitionMode.Identification);
        // A recognition score of 0.5 is too low: the result is null and nothing is sent.
        Assert.Null(await F.Worker.OnFaceRecognitionEvent(FaceEvent("Door", 0.5)));
        Assert.True(WatcherFixture.Shows(new SKColor(255, 220, 180)));
        Assert.Empty(F.Controller.Outputs);
    }

    [Fact]
    public void NotifierReachesEveryClientWhileClientsComeAndGo()
    {
        var notifier = new WebSocketNotifier();
        // The notifier is never started; its private list is filled by hand to test sending and
        // stopping.
        var sockets = (List<IWebSocketConnection>)typeof(WebSocketNotifier).GetField("_allSockets", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(notifier)!;
        // A client connects while a notice goes out; each client's close callback runs inside Close.
        var first = new Connection();
        var second = new Connection();
        // First's Send adds a client during the send loop, and each OnClose removes its connection
        // from the list while Stop is closing it.
        first.Sent = () => sockets.Add(new Connection());
        first.OnClose = () => sockets.Remove(first);
        second.OnClose = () => sockets.Remove(second);
        sockets.AddRange(new[] { first, second });

        notifier.SendMessage(new NotifierEvent());
        // Each of the two original clients gets exactly one send, and adding a client mid-loop
        // does not break it.
        Assert.Equal((1, 1), (first.Sends, second.Sends));
        notifier.Stop();
        Assert.True(first.Closed && second.Closed);
        // The client added during the send closes with a no-op callback, so it is the one left in
        // the list.
        Assert.Single(notifier.GetConnectedClients());
    }

    /// <summary>
    /// Counts sends and runs the Sent hook after each; Close sets Closed before running OnClose.
    /// </summary>
    private class Connection : IWebSocketConnection
    {
        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<Exception> OnError { get; set; } = _ => { };
        public IWebSocketConnectionInfo ConnectionInfo { get; } = new Info();
        public Action Sent { get; set; } = () => { };
        public int Sends { get; private set; }
        public bool Closed { get; private set; }

        public Task Send(string message)
        {
            Sends++;
            Sent();
            return Task.CompletedTask;
        }

        public void Close()
        {
            Closed = true;
            OnClose();
        }
    }

    /// <summary>
    /// Only an Id and an empty Host are given; the notifier code under test reads nothing else
    /// here.
    /// </summary>
    private class Info : IWebSocketConnectionInfo
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Host => string.Empty;
    }
}
