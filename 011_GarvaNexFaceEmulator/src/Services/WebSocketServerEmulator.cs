using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaNex.FaceEmulator.Services
{
    /// <summary>
    /// The WebSocket server the face recognition emulator plug-in connects to. Listens on every address at the
    /// port WebSocketPort of appsettings.json, any path, and sends each connected client a recognition event as
    /// RecognitionEventData JSON.
    /// </summary>
    public class WebSocketServerEmulator
    {
        public event EventHandler<int>? SocketsCountChanged;

        /// <summary>
        /// The connected clients, each with the lock that keeps its sends one at a time.
        /// </summary>
        private readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> _sockets = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();

        private HttpListener? _listener;

        /// <summary>
        /// Starts listening; does nothing while already listening.
        /// </summary>
        public void Start()
        {
            if (_listener != null)
                return;

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://+:{Configuration.GetIntValue("WebSocketPort")}/");
            listener.Start();
            _listener = listener;
            _ = AcceptClients(listener);
        }

        /// <summary>
        /// Stops listening and closes the connections.
        /// </summary>
        public void Stop()
        {
            _listener?.Close();
            _listener = null;

            foreach (var (socket, gate) in _sockets)
            {
                _ = Send(socket, gate, s => s.CloseOutputAsync(WebSocketCloseStatus.EndpointUnavailable, "Server stopped", CancellationToken.None));
            }
        }

        /// <summary>
        /// Sends every client the event of a person recognised at a camera: id names the camera, logId the person.
        /// </summary>
        public void SendMessage(string id, string logId, double similarity)
        {
            string message = JsonConvert.SerializeObject(new RecognitionEventData
            {
                EventId = Guid.NewGuid().ToString(),
                EventTime = DateTime.Now,
                CameraId = id,
                CameraName = id,
                PersonId = logId,
                Score = similarity
            });
            byte[] bytes = Encoding.UTF8.GetBytes(message);

            foreach (var (socket, gate) in _sockets)
            {
                _ = Send(socket, gate, s => s.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None));
            }
        }

        private async Task AcceptClients(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                if (!context.Request.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }

                _ = Serve(context);
            }
        }

        /// <summary>
        /// Keeps a client in the list until its connection closes; clients send nothing but the close.
        /// </summary>
        private async Task Serve(HttpListenerContext context)
        {
            WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            var gate = new SemaphoreSlim(1);
            _sockets[socket] = gate;
            SocketsCountChanged?.Invoke(this, _sockets.Count);

            var buffer = new byte[1024];
            try
            {
                while (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseSent)
                {
                    var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close && socket.State == WebSocketState.CloseReceived)
                    {
                        await Send(socket, gate, s => s.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None));
                    }
                }
            }
            catch (Exception)
            {
                // The client went away without a close.
            }
            finally
            {
                _sockets.TryRemove(socket, out _);
                socket.Dispose();
                SocketsCountChanged?.Invoke(this, _sockets.Count);
            }
        }

        private static async Task Send(WebSocket socket, SemaphoreSlim gate, Func<WebSocket, Task> send)
        {
            await gate.WaitAsync();
            try
            {
                await send(socket);
            }
            catch (Exception)
            {
                // A connection that broke meanwhile is dropped by its receive loop.
            }
            finally
            {
                gate.Release();
            }
        }
    }
}
