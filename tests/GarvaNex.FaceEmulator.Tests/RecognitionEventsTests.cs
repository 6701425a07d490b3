/*
 * Runs the emulator's WebSocket server and a RecognitionEvents client over loopback, and checks
 * delivery, reconnection and the skipping of bad messages. SocketsCountChanged reports the
 * server's client count after each change. The counts are recorded under a lock because the event
 * is raised off the test thread and read by the polling helper Until.
 */
using System.Reflection;
using GarvaNex.Common.Interfaces;
using GarvaNex.FaceEmulator.Services;
using GarvaNex.FaceRecognitionEmulator;
using WebSocket4Net;

namespace GarvaNex.FaceEmulator.Tests;

/// <summary>
/// 011's server feeding 012's RecognitionEvents over loopback.
/// </summary>
public class RecognitionEventsTests
{
    [Fact]
    public async Task Event_FromServer_ReachesSubscriber()
    {
        var server = new WebSocketServerEmulator();
        var counts = new List<int>();
        server.SocketsCountChanged += (_, count) => { lock (counts) counts.Add(count); };
        server.Start();
        try
        {
            await using (var client = await Client.Connect())
            {
                await Until(() => { lock (counts) return counts.Count == 1; });
                // The camera is sent as both id and name. The event arrives with a non-empty
                // EventId and a current EventTime.
                server.SendMessage("Gate", "42", 0.87);
                var e = await client.Next();

                Assert.Equal(("Gate", "Gate", "42", 0.87), (e.CameraId, e.CameraName, e.PersonId, e.Score));
                Assert.False(string.IsNullOrEmpty(e.EventId));
                Assert.InRange(e.EventTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
            }
            // Disposing the client stops it, so the counts end as exactly [1, 0].
            await Until(() => { lock (counts) return counts.SequenceEqual([1, 0]); });
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The server is back before the client's next attempt, which then is not refused. A reconnect that the library
    /// never reports (see Client.Connect) leaves the client connecting for good: then the whole run is repeated.
    /// </summary>
    [Fact]
    public async Task Client_ReconnectsWhenServerComesBack()
    {
        // The test makes up to three runs. A reconnect that times out starts a new run with a new
        // server and client. On the third run the timeout fails the test.
        for (int attempt = 1; ; attempt++)
        {
            var server = new WebSocketServerEmulator();
            var counts = new List<int>();
            server.SocketsCountChanged += (_, count) => { lock (counts) counts.Add(count); };
            server.Start();
            try
            {
                await using var client = await Client.Connect();
                await Until(() => { lock (counts) return counts.Count == 1; });
                // The immediate restart drops the client, which reports disconnected and then
                // connected again. The counts become [1, 0, 1].
                server.Stop();
                server.Start();

                await client.WaitState(false);
                try
                {
                    await client.WaitState(true);
                }
                catch (TimeoutException) when (attempt < 3)
                {
                    continue;
                }
                await Until(() => { lock (counts) return counts.Count == 3 && counts[^1] == 1; });
                server.SendMessage("Gate", "7", 0.5);
                Assert.Equal("7", (await client.Next()).PersonId);
                return;
            }
            finally
            {
                server.Stop();
            }
        }
    }

    [Fact]
    public async Task Message_NotAnEvent_IsSkipped()
    {
        var client = new Client();
        // MessageReceived is private, so it is invoked by reflection with a null sender. This
        // feeds raw messages without a socket.
        var received = typeof(RecognitionEvents).GetMethod("MessageReceived", BindingFlags.Instance | BindingFlags.NonPublic)!;
        void Receive(string message) => received.Invoke(client.Events, [null, new MessageReceivedEventArgs(message)]);

        // Broken JSON and a JSON null are skipped without throwing. Only the third message queues
        // an event, and Idle shows nothing else was queued.
        Receive("{ not json");
        Receive("null");
        Receive("""{"CameraName":"Gate","PersonId":"1","Score":0.9}""");

        Assert.Equal("1", (await client.Next()).PersonId);
        Assert.True(client.Idle());
    }

    internal static async Task Until(Func<bool> condition)
    {
        // Polls up to 100 times at 100 ms, about 10 s in all. It then asserts once more, so a
        // condition that never holds fails the test.
        for (int i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(100);
        }
        Assert.True(condition());
    }
}
