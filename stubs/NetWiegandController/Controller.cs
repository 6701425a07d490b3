// Stand-in for the Net Wiegand controller (a device): an HTTP server on loopback that holds open the
// long-poll inputs (GET /wiegand{n}?in, /in{ch}{port}) with a line per event and an empty keep-alive
// line every few seconds, and takes the outputs (GET /wiegand{n}?out={code}, /relay{n}?pulse={ms}).
using System.Collections.Concurrent;
using System.Net;
using System.Text;

namespace NetWiegandController
{
    public class Controller
    {
        private readonly HttpListener _listener = new();
        private readonly ConcurrentDictionary<Stream, string> _inputs = new();
        private readonly Timer _keepAlive;
        private readonly int _keepAliveMs;

        /// <summary>
        /// Each output request as it came: "wiegand0?out=1010", "relay0?pulse=1000".
        /// </summary>
        public ConcurrentQueue<string> Outputs { get; } = new();

        /// <summary>
        /// Each opening of an input: "wiegand0", "in0A", "in0B".
        /// </summary>
        public ConcurrentQueue<string> Openings { get; } = new();

        public event Action<string>? Log;

        public Controller(int port, int keepAliveMs = 5000)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _keepAlive = new Timer(_ => Write(_ => true, string.Empty), null, Timeout.Infinite, keepAliveMs);
            _keepAliveMs = keepAliveMs;
        }

        public void Start()
        {
            _listener.Start();
            _keepAlive.Change(_keepAliveMs, _keepAliveMs);
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        Handle(await _listener.GetContextAsync());
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                    }
                }
            });
        }

        public void Stop()
        {
            _keepAlive.Change(Timeout.Infinite, Timeout.Infinite);
            Drop();
            _listener.Stop();
        }

        /// <summary>
        /// Sends value as one line to every open request of the input (wiegand0, in0A, in0B...);
        /// returns how many got it.
        /// </summary>
        public int Feed(string input, string value)
        {
            return Write(name => name == input, value);
        }

        /// <summary>
        /// Ends every open input request, as a controller that restarts.
        /// </summary>
        public void Drop()
        {
            foreach (var stream in _inputs.Keys)
            {
                Close(stream);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url!.AbsolutePath.Trim('/');
            var query = context.Request.Url.Query.TrimStart('?');
            var isWiegand = path.StartsWith("wiegand");
            if ((isWiegand && query == "in") || (path.StartsWith("in") && query == string.Empty))
            {
                context.Response.SendChunked = true;
                context.Response.ContentType = "text/plain";
                _inputs[context.Response.OutputStream] = path;
                Openings.Enqueue(path);
                Log?.Invoke($"[input open] {path}");
                return;
            }
            if ((isWiegand && query.StartsWith("out=")) || (path.StartsWith("relay") && query.StartsWith("pulse=")))
            {
                Outputs.Enqueue($"{path}?{query}");
                Log?.Invoke($"[output] {path}?{query}");
                context.Response.Close(Encoding.ASCII.GetBytes("OK"), false);
                return;
            }
            context.Response.StatusCode = 404;
            context.Response.Close();
        }

        private int Write(Func<string, bool> match, string line)
        {
            var count = 0;
            var bytes = Encoding.ASCII.GetBytes(line + "\n");
            foreach (var input in _inputs.Where(i => match(i.Value)))
            {
                try
                {
                    lock (input.Key)
                    {
                        input.Key.Write(bytes);
                        input.Key.Flush();
                    }
                    count++;
                }
                catch (Exception)
                {
                    Close(input.Key);
                }
            }
            return count;
        }

        private void Close(Stream stream)
        {
            if (_inputs.TryRemove(stream, out var name))
            {
                Log?.Invoke($"[input closed] {name}");
                try
                {
                    stream.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
