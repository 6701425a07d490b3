using Fleck;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;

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

        private readonly ConcurrentDictionary<Guid, IWebSocketConnection> _sockets = new ConcurrentDictionary<Guid, IWebSocketConnection>();

        private WebSocketServer? _server;

        /// <summary>
        /// Starts listening; does nothing while already listening.
        /// </summary>
        public void Start()
        {
            if (_server != null)
                return;

            _server = new WebSocketServer($"ws://0.0.0.0:{Configuration.GetIntValue("WebSocketPort")}");
            _server.Start(socket =>
            {
                socket.OnOpen = () => Count(_sockets.TryAdd(socket.ConnectionInfo.Id, socket));
                socket.OnClose = () => Count(_sockets.TryRemove(socket.ConnectionInfo.Id, out _));
            });
        }

        /// <summary>
        /// Stops listening and closes the connections.
        /// </summary>
        public void Stop()
        {
            _server?.Dispose();
            _server = null;

            foreach (var socket in _sockets.Values)
            {
                socket.Close();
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

            foreach (var socket in _sockets.Values)
            {
                _ = socket.Send(message);
            }
        }

        private void Count(bool changed)
        {
            if (changed)
                SocketsCountChanged?.Invoke(this, _sockets.Count);
        }
    }
}
