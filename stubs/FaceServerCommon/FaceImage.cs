// Stands in for the face detector, descriptor extractor and event stream of the face recognition servers
// (shared by stubs/Luna3Server and stubs/Luna5Server): no face model, one face per image, the descriptor is
// a small grey-scale thumbnail of the whole image and similarity compares two thumbnails.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using SkiaSharp;

namespace FaceServerStub
{
    /// <summary>
    /// An uploaded image with its descriptor. An image that cannot be decoded gives null from Parse; a flat
    /// image (no contrast) holds no face.
    /// </summary>
    public sealed class FaceImage
    {
        private const int Side = 16;

        public byte[] Data { get; private init; } = [];
        public string MimeType { get; private init; } = "image/jpeg";
        public int Width { get; private init; }
        public int Height { get; private init; }
        public float[] Descriptor { get; private init; } = [];

        /// <summary>
        /// Detection score 0..1 from the thumbnail's contrast (standard deviation of grey levels).
        /// </summary>
        public double Score { get; private init; }

        public bool HasFace => Score >= 0.05;

        public static FaceImage? Parse(byte[] data)
        {
            using var codec = SKCodec.Create(new SKMemoryStream(data));
            using var bitmap = codec == null ? null : SKBitmap.Decode(codec);
            if (codec == null || bitmap == null)
            {
                return null;
            }

            using var thumb = bitmap.Resize(new SKImageInfo(Side, Side), SKFilterQuality.Medium);
            var grey = new float[Side * Side];
            for (int y = 0; y < Side; y++)
            {
                for (int x = 0; x < Side; x++)
                {
                    var c = thumb.GetPixel(x, y);
                    grey[y * Side + x] = 0.299f * c.Red + 0.587f * c.Green + 0.114f * c.Blue;
                }
            }

            // The descriptor is the thumbnail with its mean taken out, scaled to unit length.
            float mean = grey.Average();
            double norm = Math.Sqrt(grey.Sum(v => (v - mean) * (v - mean)));
            double deviation = norm / Side;
            var descriptor = grey.Select(v => norm > 0 ? (float)((v - mean) / norm) : 0f).ToArray();

            return new FaceImage
            {
                Data = data,
                MimeType = codec.EncodedFormat == SKEncodedImageFormat.Png ? "image/png" : "image/jpeg",
                Width = bitmap.Width,
                Height = bitmap.Height,
                Descriptor = descriptor,
                Score = Math.Round(Math.Min(1.0, deviation / 64), 4),
            };
        }

        /// <summary>
        /// Parses a base64 body (the image/x-jpeg-base64 content type); null when it is not base64 or no image.
        /// </summary>
        public static FaceImage? ParseBase64(string body)
        {
            try
            {
                return Parse(Convert.FromBase64String(body.Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Cosine of the two descriptors, below zero taken as 0: the same image gives 1.
        /// </summary>
        public double Similarity(FaceImage other)
        {
            double dot = 0;
            for (int i = 0; i < Descriptor.Length; i++)
            {
                dot += Descriptor[i] * other.Descriptor[i];
            }
            return Math.Round(Math.Clamp(dot, 0, 1), 4);
        }
    }

    /// <summary>
    /// The open event WebSockets; Broadcast sends one text message to each.
    /// </summary>
    public sealed class EventSockets
    {
        private readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> _sockets = new();

        /// <summary>
        /// Keeps an accepted socket until the client closes it.
        /// </summary>
        public async Task Serve(WebSocket socket, CancellationToken token)
        {
            _sockets[socket] = new SemaphoreSlim(1);
            var buffer = new byte[1024];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var received = await socket.ReceiveAsync(buffer, token);
                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    }
                }
            }
            catch (Exception) when (token.IsCancellationRequested || socket.State != WebSocketState.Open)
            {
            }
            finally
            {
                _sockets.TryRemove(socket, out _);
            }
        }

        public async Task<int> Broadcast(string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            int sent = 0;
            foreach (var (socket, gate) in _sockets)
            {
                await gate.WaitAsync();
                try
                {
                    await socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
                    sent++;
                }
                catch (WebSocketException)
                {
                    _sockets.TryRemove(socket, out _);
                }
                finally
                {
                    gate.Release();
                }
            }
            return sent;
        }
    }
}
