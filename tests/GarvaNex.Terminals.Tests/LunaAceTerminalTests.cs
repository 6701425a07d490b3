/*
 * Runs a LunaAceTerminal HTTP listener against a recording IFaceTerminal and drives it with real
 * HTTP requests. Each test gets a fresh listener started on a background task. InitializeAsync
 * waits until a TCP connect to the port succeeds, and DisposeAsync stops the listener. Post sends
 * a 32x24 JPEG with an optional X-Auth-Token header and parses the JSON body of any reply, so
 * success and refusal replies are both checked. The double records each search by image width and
 * terminal name, which shows whether a request reached the search.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using GarvaNex.Common.Interfaces;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace GarvaNex.Terminals.Tests;

/// <summary>
/// 015's listener on the port of appsettings.json, with a test double of the Watcher's SearchFace.
/// </summary>
public class LunaAceTerminalTests : IAsyncLifetime
{
    private class FaceTerminal : IFaceTerminal
    {
        /// <summary>
        /// Left null, it makes the search find nobody; the refusal test relies on that for its last
        /// request.
        /// </summary>
        public RecognitionEventData? Result;
        public List<(int Width, string Name)> Searches = [];

        public Task<RecognitionEventData?> SearchFace(SKImage image, string terminalName)
        {
            Searches.Add((image.Width, terminalName));
            return Task.FromResult(Result);
        }
    }

    private readonly FaceTerminal _worker = new();
    private readonly HttpClient _client = new();
    private LunaAceTerminal.LunaAceTerminal _listener = null!;
    private readonly string _url = $"http://127.0.0.1:{Loopback.ListenPort}/matching/search?list_id=Entrance";

    public async Task InitializeAsync()
    {
        // The dictionary pairs the list_id Entrance with the token that Post sends by default.
        _listener = new LunaAceTerminal.LunaAceTerminal(_worker, new() { ["Entrance"] = "token" });
        // Start is not awaited; whether the listener is ready is judged only by the connect loop
        // below.
        _ = Task.Run(() => _listener.Start());
        // Up to 50 tries 100 ms apart, about 5 seconds; if none connects the method returns
        // anyway, and the tests then fail on their requests.
        for (int i = 0; i < 50; i++)
        {
            try
            {
                using var probe = new TcpClient();
                await probe.ConnectAsync(IPAddress.Loopback, Loopback.ListenPort);
                return;
            }
            catch (SocketException)
            {
                await Task.Delay(100);
            }
        }
    }

    public Task DisposeAsync()
    {
        _listener.Stop();
        return Task.CompletedTask;
    }

    private async Task<(int, JObject)> Post(string url, string? token = "token", string contentType = "image/jpeg", HttpMethod? method = null)
    {
        using var bitmap = new SKBitmap(32, 24);
        using var jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
        using var request = new HttpRequestMessage(method ?? HttpMethod.Post, url) { Content = new ByteArrayContent(jpeg.ToArray()) };
        request.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        if (token != null)
        {
            request.Headers.Add("X-Auth-Token", token);
        }
        using var response = await _client.SendAsync(request);
        // The body is parsed as JSON whatever the status, so a reply without a JSON body throws
        // here.
        return ((int)response.StatusCode, JObject.Parse(await response.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task PostedJpeg_IsSearchedForTheAccessPoint_AndTheCandidateReturned()
    {
        _worker.Result = new RecognitionEventData { PersonId = "p1", DetectedFaceId = "f1", PersonName = "Ivanov Ivan", Score = 0.93 };

        var (status, json) = await Post(_url);

        Assert.Equal(201, status);
        // Width 32 shows the posted JPEG was decoded into the searched image, and Entrance comes
        // from list_id.
        Assert.Equal([(32, "Entrance")], _worker.Searches);
        Assert.Equal(("p1", "f1", 0.93), ((string?)json["candidates"]![0]!["person_id"], (string?)json["face"]!["id"], (double)json["candidates"]![0]!["similarity"]!));
    }

    [Fact]
    public async Task Refusals_ReplyTheErrorJson_AndSearchNothing_ButNoMatchIsSearched()
    {
        // Wrong method, wrong path, no token, wrong token, unknown list and wrong content type are
        // refused in turn; none of them may reach the search.
        Assert.Equal((405, 12021), Code(await Post(_url, method: HttpMethod.Put)));
        Assert.Equal((404, 12013), Code(await Post(_url.Replace("search", "other"))));
        Assert.Equal((401, 12010), Code(await Post(_url, token: null)));
        Assert.Equal((401, 12010), Code(await Post(_url, token: "other")));
        Assert.Equal((401, 12010), Code(await Post(_url.Replace("Entrance", "Exit"))));
        Assert.Equal((400, 12017), Code(await Post(_url, contentType: "image/png")));
        Assert.Empty(_worker.Searches);

        // With Result still null, a valid request is searched yet answered with an error.
        Assert.Equal((406, 50001), Code(await Post(_url)));
        Assert.Single(_worker.Searches);
    }

    private static (int, int) Code((int Status, JObject Json) reply) => (reply.Status, (int)reply.Json["error_code"]!);
}
