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

    /// <summary>
    /// SuperSocket.ClientEngine, under WebSocket4Net, never reports an attempt that its socket completes at once, and
    /// 012 retries only from Closed; a client that hears nothing in 3 s is replaced.
    /// </summary>
    public static async Task<Client> Connect()
    {
        for (int attempt = 1; ; attempt++)
        {
            var client = new Client();
            await client.Events.Start();
            try
            {
                await client.WaitState(true, attempt < 3 ? 3 : 10);
                return client;
            }
            catch (TimeoutException) when (attempt < 3)
            {
                await client.DisposeAsync();
            }
        }
    }

    public Task<RecognitionEventData> Next() => _events.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10));

    public bool Idle() => !_events.Reader.TryPeek(out _);

    public async Task WaitState(bool connected, int seconds = 10)
    {
        while (await _states.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(seconds)) != connected)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        await Events.Stop();
    }
}
