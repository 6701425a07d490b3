using System.Threading.Channels;
using Avalonia;
using Avalonia.Headless;
using GarvaNex.Common.Interfaces;
using GarvaNex.FaceRecognitionEmulator;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(GarvaNex.FaceEmulator.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarvaNex.FaceEmulator.Tests;

/// <summary>
/// The window tests run 011's App on the headless platform.
/// </summary>
public class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>
/// 012's RecognitionEvents as the Watcher holds it, pointed by appsettings.json at 011's server on loopback; it
/// queues what its two events report.
/// </summary>
public sealed class Client : IAsyncDisposable
{
    private readonly Channel<RecognitionEventData> _events = Channel.CreateUnbounded<RecognitionEventData>();
    private readonly Channel<bool> _states = Channel.CreateUnbounded<bool>();

    public RecognitionEvents Events { get; } = new RecognitionEvents();

    public Client()
    {
        Events.OnRecognitionEvent += (_, e) =>
        {
            _events.Writer.TryWrite(e);
            return Task.FromResult(e);
        };
        Events.OnConnectionStateEvent += (_, e) =>
        {
            _states.Writer.TryWrite(e.IsConnect);
            return Task.CompletedTask;
        };
    }

    public static async Task<Client> Connect()
    {
        var client = new Client();
        await client.Events.Start();
        await client.WaitState(true);
        return client;
    }

    public Task<RecognitionEventData> Next() => _events.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10));

    public bool Idle() => !_events.Reader.TryPeek(out _);

    public async Task WaitState(bool connected)
    {
        while (await _states.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10)) != connected)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        await Events.Stop();
    }
}
