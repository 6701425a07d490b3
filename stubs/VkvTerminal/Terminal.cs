// Stand-in for the Vkv display terminal (a device): takes the pictures GarvaNex.TalleRioCommon sends
// (POST /display?timeout=&version=&width=&height=, body the hex of ConverterHexImage.EncodeImage),
// decodes them with ConverterHexImage.DecodeImage into screen.png, and answers the monitoring poll
// (GET /status: {"streaming": true, "message": what the screen shows}).
using System.Net;
using System.Text;
using GarvaNex.Common.Services;
using SkiaSharp;

namespace VkvTerminalStub
{
    public class Terminal
    {
        private readonly HttpListener _listener = new();
        private string _screen = "screen: idle";

        public string ScreenPath { get; }

        public event Action<string>? Log;

        public Terminal(int port, string folder)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            Directory.CreateDirectory(folder);
            ScreenPath = Path.Combine(folder, "screen.png");
        }

        public void Start()
        {
            _listener.Start();
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var context = await _listener.GetContextAsync();
                        using var response = context.Response;
                        var (status, body) = await Handle(context.Request);
                        response.StatusCode = status;
                        response.KeepAlive = false;
                        response.ContentType = "application/json";
                        response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                    }
                    catch (Exception e) when (_listener.IsListening)
                    {
                        Log?.Invoke(e.Message);
                    }
                    catch (Exception)
                    {
                        // Stopped.
                    }
                }
            });
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private async Task<(int, string)> Handle(HttpListenerRequest request)
        {
            var path = request.Url!.AbsolutePath;
            if (path == "/status" && request.HttpMethod == "GET")
            {
                Log?.Invoke($"GET {path}: {_screen}");
                return (200, $"{{\"streaming\": true, \"message\": \"{_screen}\"}}");
            }
            if (path != "/display" || request.HttpMethod != "POST")
            {
                Log?.Invoke($"{request.HttpMethod} {path}: 404");
                return (404, "{}");
            }
            try
            {
                var query = request.QueryString;
                int timeout = int.Parse(query["timeout"]!), version = int.Parse(query["version"]!);
                int width = int.Parse(query["width"]!), height = int.Parse(query["height"]!);
                using var reader = new StreamReader(request.InputStream, Encoding.ASCII);
                var data = Convert.FromHexString(await reader.ReadToEndAsync());
                // RGB565 is 2 bytes a pixel; DXT1 is 8 bytes a 4x4 block.
                var expected = version == 2 ? (width + 3) / 4 * ((height + 3) / 4) * 8 : width * height * 2;
                if (data.Length != expected)
                {
                    throw new FormatException($"{data.Length} bytes, {expected} expected");
                }
                var dataPath = Path.ChangeExtension(ScreenPath, ".bin");
                await File.WriteAllBytesAsync(dataPath, data);
                File.Delete(ScreenPath);
                await ConverterHexImage.DecodeImage(width, height, dataPath, ScreenPath, SKEncodedImageFormat.Png, version);
                if (version != 2)
                {
                    // The RGB565 data comes turned 180 degrees, the screen's scan order; turn it back to look at.
                    using var turned = SKBitmap.Decode(ScreenPath);
                    using var screen = new SKBitmap(width, height);
                    using (var canvas = new SKCanvas(screen))
                    {
                        canvas.RotateDegrees(180, width / 2f, height / 2f);
                        canvas.DrawBitmap(turned, 0, 0);
                    }
                    using var png = screen.Encode(SKEncodedImageFormat.Png, 100);
                    await File.WriteAllBytesAsync(ScreenPath, png.ToArray());
                }
                _screen = $"screen: {width}x{height} picture (version {version}) for {timeout} ms since {DateTime.Now:HH:mm:ss}";
                Log?.Invoke($"POST {path}: {_screen}, saved to {ScreenPath}");
                return (200, "{}");
            }
            catch (Exception e) when (e is FormatException or ArgumentNullException)
            {
                Log?.Invoke($"POST {path}: 400, {e.Message}");
                return (400, "{}");
            }
        }
    }
}
