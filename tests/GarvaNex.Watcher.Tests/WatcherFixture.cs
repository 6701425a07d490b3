/*
 * Builds one shared Worker for the "Watcher" test collection, along with the helpers that tests
 * use to drive and observe it. InitializeAsync first rewrites appsettings.json and writes an
 * access point CSV in the output folder, using free loopback ports. It then starts the in-process
 * Controller, then the Worker, seeds the local database, launches the monitoring server process
 * and connects a WebSocket client whose background loop queues each text notice. After waiting for
 * the startup traffic, it forces the licence flag on and swaps in FaceRecognition by reflection.
 * Tests call Reset before each scenario, because the Worker, its access points, the Controller's
 * outputs and the notice queue are shared.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models.Database;
using GarvaNex.Common.Services;
using GarvaNex.Watcher.Services;
using NetWiegandController;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace GarvaNex.Watcher.Tests;

/// <summary>
/// Ties the collection name to a single WatcherFixture, so every class marked
/// [Collection("Watcher")] gets the same instance and xUnit runs those classes one after another
/// rather than in parallel.
/// </summary>
[CollectionDefinition("Watcher")]
public class WatcherCollection : ICollectionFixture<WatcherFixture>
{
}

/// <summary>
/// One Worker for all tests (its monitoring provider is process-wide), started as Program starts it,
/// from the Watcher's own settings pointed at the stand-ins: the controller in-process, the
/// monitoring server as a process, started after the Worker so that the tree it asks for is whole.
/// </summary>
public class WatcherFixture : IAsyncLifetime
{
    // Wiegand 26: facility 0, card 12345 (in the local DB as person fr1).
    public const string Code = "00000000000110000001110011";

    /// <summary>
    /// Set only in InitializeAsync, so neither this nor Worker may be touched before xUnit has
    /// initialised the fixture.
    /// </summary>
    public Controller Controller { get; private set; } = null!;
    public Worker Worker { get; private set; } = null!;
    /// <summary>
    /// Standard output lines of the monitoring server process, queued by the output handler that
    /// Start attaches.
    /// </summary>
    public ConcurrentQueue<string> MonitoringLines { get; } = new();
    /// <summary>
    /// One parsed JSON object per text message from the Worker's WebSocket notifier; Reset empties
    /// it so that Notice only finds the current scenario's events.
    /// </summary>
    public ConcurrentQueue<JObject> Notices { get; } = new();
    /// <summary>
    /// Installed as the Worker's _faceRecognition at the end of InitializeAsync; tests change its
    /// Score to steer verification results.
    /// </summary>
    public FaceRecognition Face { get; } = new();

    private Process? _monitoring;
    private readonly ClientWebSocket _client = new();

    /// <summary>
    /// Reflection on each read returns the Worker's own dictionary, so changes tests make to an
    /// AccessPoint in it are seen by the Worker.
    /// </summary>
    public Dictionary<string, AccessPoint> AccessPoints => Field<Dictionary<string, AccessPoint>>("_accessPoints");

    public async Task InitializeAsync()
    {
        // Three ports: the controller's, the Worker's notifier and the monitoring server's; each
        // is written into the settings or CSV below.
        int controllerPort = FreePort(), notifierPort = FreePort(), monitoringPort = FreePort();
        // The Worker is started from the settings in the output folder, so the file is edited in
        // place and must be written before StartAsync.
        var path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var settings = JObject.Parse(File.ReadAllText(path));
        settings["WebSocketNotifierPort"] = notifierPort;
        settings["MonitorProviderHostAddress"] = $"127.0.0.1:{monitoringPort}";
        settings["FaceRecognition"] = string.Empty;
        settings["DatabasePath"] = "watcher-tests.db";
        settings["AccessPointsDictionaryName"] = "WatcherTests.csv";
        // Reset loads settings by mode name and the Emu row names mode Emulated, so that group
        // copies Identification and changes only AcsDeviceDll.
        var emulated = (JObject)settings["Identification"]!.DeepClone();
        emulated["AcsDeviceDll"] = "AcsDeviceEmulator";
        settings["Emulated"] = emulated;
        File.WriteAllText(path, settings.ToString());
        // Door and Gate share one controller on channels 0 and 1, while Emu has no Net Wiegand;
        // the terminal IPs differ by port because LoadAccessPoints refuses duplicate IPs.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "WatcherTests.csv"),
            "Access Point Name;Terminal IP;Net Wiegand IP;Net Wiegand Channel;Recognition Mode;Terminal Token\n" +
            $"Door;127.0.0.1:1;127.0.0.1:{controllerPort};0;Identification;\n" +
            $"Gate;127.0.0.1:2;127.0.0.1:{controllerPort};1;VerificationGateway;\n" +
            "Emu;127.0.0.1:3;;;Emulated;\n");

        // Listening before the Worker starts, so the Worker's listeners can open the controller
        // inputs on startup.
        Controller = new Controller(controllerPort);
        Controller.Start();
        Worker = new Worker(new Logger("Watcher"));
        await Worker.StartAsync(CancellationToken.None);
        // So that Door's access-granted input opens on the first watchdog pass.
        AccessPoints["Door"].RecognitionSettings.DisplayAcsAccessResult = true;
        // Links card 12345 to face id fr1; card lookups go through this table, and FaceRecognition
        // scores only fr1.
        using (var db = new DatabaseService())
        {
            await db.UpdateRelations(new List<PersonRelation> { new() { DataProviderId = "dp1", FaceRecognitionId = "fr1", CardNum = "12345" } });
        }

        // The working directory is the output folder, and the port argument matches
        // MonitorProviderHostAddress above.
        _monitoring = Start("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "iMonServer.dll")}\" {monitoringPort}", MonitoringLines);
        await _client.ConnectAsync(new Uri($"ws://127.0.0.1:{notifierPort}/"), CancellationToken.None);
        // Runs for the fixture's lifetime and stops once the socket leaves the Open state.
        _ = Task.Run(ReceiveNotices);

        Assert.True(WaitFor(() => MonitoringLines.Any(l => l.Contains("License=Fail")), 30000));
        // wiegand0, in0A (twice: Door's access granted, Gate's gateway), in0B, wiegand1, in1B.
        Assert.True(WaitFor(() => Controller.Openings.Count >= 6, 30000));
        // Set back so that scenarios begin from the loaded settings, which Reset reloads anyway.
        AccessPoints["Door"].RecognitionSettings.DisplayAcsAccessResult = false;

        // Behind the licence check: the licence stand-in refuses, so the timer that checks it stops
        // and the flag is set here.
        Field<System.Timers.Timer>("_licenseTimer").Stop();
        Licence(true);
        // Swapped only after startup, so the Worker started with the plug-in named in its
        // settings.
        SetField("_faceRecognition", Face);
    }

    /// <summary>
    /// Stops the Worker before the Controller it listens to, then kills the monitoring server
    /// together with its child processes.
    /// </summary>
    public async Task DisposeAsync()
    {
        await Worker.StopAsync(CancellationToken.None);
        Controller.Stop();
        _monitoring?.Kill(true);
        _client.Dispose();
    }

    /// <summary>
    /// With the licence timer stopped, nothing else rewrites this field, so a test's value stays
    /// until it is set again.
    /// </summary>
    public void Licence(bool isOk) => SetField("_isLicenseOk", isOk);

    /// <summary>
    /// What the recognition plug-in reports on its connection to the events server.
    /// </summary>
    public Task RecognitionEventsConnected(bool isConnected) => (Task)typeof(Worker)
        .GetMethod("RecognitionEvents_OnConnectionStateEvent", BindingFlags.NonPublic | BindingFlags.Instance)!
        .Invoke(Worker, new object[] { new ConnectionStateEventData { IsConnect = isConnected } })!;

    /// <summary>
    /// The access point in the given mode with the settings of that mode's group and no session.
    /// </summary>
    public AccessPoint Reset(string name, RecognitionMode mode)
    {
        // Mutates the shared object rather than creating a new one, since the Worker keeps the
        // same reference.
        var ap = AccessPoints[name];
        ap.RecognitionMode = mode;
        // Settings come from the configuration group named after the mode, discarding changes
        // earlier tests made.
        ap.RecognitionSettings = ConfigurationService.LoadRecognitionSettings(mode.ToString());
        ap.LastDetectionTime = ap.LastReaderEventTime = ap.LastVerificationTime = ap.LastDetectionTimeForGate = DateTime.MinValue;
        ap.ManualBypassActivated = ap.IsHolded = ap.IsWaitingAccessGranted = ap.IsVerificationAvailableForGate = false;
        ap.LastGrantedPersonId = null;
        ap.LastRecognitionEvent = null;
        Face.Score = 0.9;
        // Cleared so that output and notice assertions see only what this scenario caused.
        Controller.Outputs.Clear();
        Notices.Clear();
        return ap;
    }

    /// <summary>
    /// Fails the test when Controller.Feed returns zero or less.
    /// </summary>
    public void Feed(string input, string value) => Assert.True(Controller.Feed(input, value) > 0);

    /// <summary>
    /// Polls for up to the 10 s default and puts the expected output into the failure message.
    /// </summary>
    public void Output(string output) => Assert.True(WaitFor(() => Controller.Outputs.Contains(output)), output);

    public JObject Notice(string type)
    {
        JObject? notice = null;
        // The lambda stores the first notice of the type in queue order, so a repeated event
        // returns its earliest copy.
        Assert.True(WaitFor(() => (notice = Notices.FirstOrDefault(n => (string?)n["EventType"] == type)) != null), type);
        return notice!;
    }

    /// <summary>
    /// True when the picture that the terminal emulator last wrote has this colour at (x, y).
    /// </summary>
    public static bool Shows(SKColor color, int x = 5, int y = 5) => WaitFor(() => Pixel(x, y) == color);

    /// <summary>
    /// Any exception, including one from a null decode result when the file is missing or
    /// unreadable, gives SKColors.Empty, which Shows treats as no match and keeps polling.
    /// </summary>
    public static SKColor Pixel(int x, int y)
    {
        try
        {
            using var bitmap = SKBitmap.Decode(Path.Combine(AppContext.BaseDirectory, "display.png"));
            return bitmap.GetPixel(x, y);
        }
        catch (Exception)
        {
            return SKColors.Empty;
        }
    }

    /// <summary>
    /// Checks the condition first, then every 100 ms, and returns false only on the first failed
    /// check after the timeout has passed; with 10000 that is about 100 checks.
    /// </summary>
    public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
    {
        var sw = Stopwatch.StartNew();
        while (!condition())
        {
            if (sw.ElapsedMilliseconds > timeoutMs)
            {
                return false;
            }
            Thread.Sleep(100);
        }
        return true;
    }

    /// <summary>
    /// Standard input is redirected so tests can type keys, and the working directory is the output
    /// folder so that relative files resolve there.
    /// </summary>
    public static Process Start(string file, string args, ConcurrentQueue<string> lines, IDictionary<string, string>? env = null)
    {
        var info = new ProcessStartInfo(file, args)
        {
            RedirectStandardOutput = true,
            RedirectStandardInput = true,
            UseShellExecute = false,
            WorkingDirectory = AppContext.BaseDirectory
        };
        // A null env starts the process with the inherited environment only.
        foreach (var item in env ?? new Dictionary<string, string>())
        {
            info.Environment[item.Key] = item.Value;
        }
        var process = new Process { StartInfo = info };
        // The handler is attached before Start and reading begins after it, so no early line is
        // lost; the null Data that ends the stream is skipped.
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
        process.Start();
        process.BeginOutputReadLine();
        return process;
    }

    /// <summary>
    /// A wrong field name makes GetField return null and the call throw a NullReferenceException.
    /// </summary>
    private T Field<T>(string name) => (T)typeof(Worker).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Worker)!;

    private void SetField(string name, object value) => typeof(Worker).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(Worker, value);

    /// <summary>
    /// Each receive is parsed as one whole JSON message of at most 8192 bytes; binary frames are
    /// ignored.
    /// </summary>
    private async Task ReceiveNotices()
    {
        var buffer = new byte[8192];
        while (_client.State == WebSocketState.Open)
        {
            var result = await _client.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Text)
            {
                Notices.Enqueue(JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count)));
            }
        }
    }

    /// <summary>
    /// Binding port 0 lets the OS choose a free port, which is read and then released for the
    /// caller.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>
/// The face recognition plug-in as the tests need it: a verification score they set, a blue photo.
/// </summary>
public class FaceRecognition : IFaceRecognition
{
    public double Score { get; set; } = 0.9;

    /// <summary>
    /// Returns the settable Score for fr1 and 0 for anyone else; the recognition event is not read.
    /// </summary>
    public Task<double> VerifyPerson(string personId, RecognitionEventData recognitionEvent) => Task.FromResult(personId == "fr1" ? Score : 0);

    /// <summary>
    /// The greeting test finds this blue at the photo's place on the display.
    /// </summary>
    public Task<SKImage?> GetPersonPhoto(string personId)
    {
        using var bitmap = new SKBitmap(60, 80);
        bitmap.Erase(SKColors.Blue);
        return Task.FromResult<SKImage?>(SKImage.FromBitmap(bitmap));
    }

    public Task<PersonInfo?> GetPerson(string personId) => Task.FromResult<PersonInfo?>(new PersonInfo { LastName = "Ivanov", FirstName = "Ivan" });

    public Task<long> GetPersonsCount() => Task.FromResult(1L);

    /// <summary>
    /// These and the next members throw, so a scenario that reaches them fails.
    /// </summary>
    public Task<string> CreatePerson(PersonInfo person, SKImage personPhoto) => throw new NotSupportedException();
    public Task DeleteAllPersons() => throw new NotSupportedException();
    public Task DeletePerson(string personId) => throw new NotSupportedException();
    public Task<List<string>> GetAllPersonIds() => throw new NotSupportedException();
    public Task<SKImage?> GetDetectedPhoto(string photoId) => throw new NotSupportedException();
    public Task<RecognitionEventData?> SearchFace(SKImage bestShot, string cameraName) => throw new NotSupportedException();
    public Task<bool> UpdatePerson(string personId, PersonInfo person, SKImage? personPhoto) => throw new NotSupportedException();
}
