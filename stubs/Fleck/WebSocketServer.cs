// Stand-in for the Fleck WebSocket server library (not served): the members the Watcher's notifier
// calls, handing on to .NET's HttpListener and System.Net.WebSockets.
using System.Net;
using System.Net.WebSockets;
using System.Text;

namespace Fleck
{
    public interface IWebSocketConnectionInfo
    {
        Guid Id { get; }
        string Host { get; }
    }

    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<Exception> OnError { get; set; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
        Task Send(string message);
        void Close();
    }

    internal class WebSocketConnectionInfo : IWebSocketConnectionInfo
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Host { get; init; } = string.Empty;
    }

    internal class WebSocketConnection : IWebSocketConnection
    {
        private readonly SemaphoreSlim _sendLock = new(1, 1);
        private WebSocket? _socket;

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<Exception> OnError { get; set; } = _ => { };
        public IWebSocketConnectionInfo ConnectionInfo { get; init; } = new WebSocketConnectionInfo();

        /// <summary>
        /// Completes the handshake, then reads until the client closes; client messages are dropped.
        /// </summary>
        public async Task Run(HttpListenerContext context)
        {
            try
            {
                _socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
                // This stub drops every client message, since it has no OnMessage; Fleck passes
                // text messages to OnMessage.
                OnOpen();
                var buffer = new byte[4096];
                while (_socket.State == WebSocketState.Open)
                {
                    var result = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            OnClose();
            _socket?.Dispose();
        }

        public async Task Send(string message)
        {
            await _sendLock.WaitAsync();
            try
            {
                if (_socket?.State == WebSocketState.Open)
                {
                    await _socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public void Close()
        {
            if (_socket?.State == WebSocketState.Open)
            {
                _ = _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
        }
    }

    public class WebSocketServer : IDisposable
    {
        private readonly string _prefix;
        private HttpListener? _listener;
        private bool _disposed;

        public bool RestartAfterListenError { get; set; }

        /// <summary>
        /// location is ws://host:port; 0.0.0.0 listens on every interface.
        /// </summary>
        public WebSocketServer(string location, bool supportDualStack = true)
        {
            // supportDualStack is ignored in this stub, unlike Fleck, which uses it to let one
            // listening socket accept both IPv4 and IPv6 clients.
            var uri = new Uri(location);
            var host = uri.Host == "0.0.0.0" || uri.Host == "[::]" ? "+" : uri.Host;
            _prefix = $"http://{host}:{uri.Port}/";
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            var listener = Listen();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        var context = await listener.GetContextAsync();
                        if (!context.Request.IsWebSocketRequest)
                        {
                            context.Response.StatusCode = 400;
                            context.Response.Close();
                            continue;
                        }
                        var connection = new WebSocketConnection
                        {
                            ConnectionInfo = new WebSocketConnectionInfo { Host = context.Request.Headers["Host"] ?? string.Empty }
                        };
                        config(connection);
                        _ = connection.Run(context);
                    }
                    catch (Exception)
                    {
                        if (!RestartAfterListenError || _disposed)
                        {
                            return;
                        }
                        listener.Close();
                        listener = Listen();
                    }
                }
            });
        }

        private HttpListener Listen()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(_prefix);
            _listener.Start();
            return _listener;
        }

        /// <summary>
        /// Stops listening; open connections stay until they are closed.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            _listener?.Close();
        }
    }
}
