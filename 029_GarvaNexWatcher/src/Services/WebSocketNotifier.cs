/*
 * Broadcasts NotifierEvent objects as JSON to every connected WebSocket client through a Fleck
 * server. The constructor reads the port from configuration and keeps 8080 if reading or parsing
 * fails. Start registers open and close callbacks that add and remove sockets in _allSockets under
 * its lock. SendMessage, Stop and GetConnectedClients all work on a copy of that list, and socket
 * errors are logged and re-raised through the Error event.
 */
using Fleck;
using Newtonsoft.Json;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvaNex.Watcher.Services
{
    public class WebSocketNotifier
    {
        /// <summary>
        /// Raised from the socket error callback, on whatever thread Fleck runs it.
        /// </summary>
        public event EventHandler<Exception> Error;

        private readonly int _webSocketServerPort = 8080;
        private WebSocketServer _server;
        /// <summary>
        /// Changed from socket callbacks under its own lock; readers take a copy under the lock.
        /// </summary>
        private readonly List<IWebSocketConnection> _allSockets = new List<IWebSocketConnection>();
        private readonly Logger _logger = new Logger(nameof(WebSocketNotifier));

        public WebSocketNotifier()
        {
            try
            {
                // If the setting is missing or not a number, the exception is logged and the
                // initial 8080 is kept.
                _webSocketServerPort = Int32.Parse(Configuration.GetValue("WebSocketNotifierPort"));
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.Error, ex.Message, ex, true);
            }
        }

        public List<string> GetConnectedClients()
        {
            lock (_allSockets)
            {
                return _allSockets
                    .Select(item => item.ConnectionInfo.Id.ToString())
                    .ToList();
            }
        }

        public void Start()
        {
            try
            {
                // Listens on all IPv4 interfaces at the configured port.
                _server = new WebSocketServer($"ws://0.0.0.0:{_webSocketServerPort}", true)
                {
                    RestartAfterListenError = true
                };
                _server.Start(socket =>
                {
                    socket.OnOpen = () =>
                    {
                        lock (_allSockets)
                        {
                            _allSockets.Add(socket);
                        }
                        // Logged after the lock is released, so logging does not hold up other
                        // callbacks.
                        _logger.Write(LogType.Info, $"WebSocket Client connected ({socket.ConnectionInfo.Host}) ID={socket.ConnectionInfo.Id}", null, true);
                    };

                    socket.OnError = ex =>
                    {
                        _logger.Write(LogType.Error, ex.Message, null, true);
                        Error?.Invoke(this, ex);
                    };

                    socket.OnClose = () =>
                    {
                        lock (_allSockets)
                        {
                            _allSockets.Remove(socket);
                        }
                        _logger.Write(LogType.Info, $"WebSocket Client disconnected", null, true);
                    };
                });
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.Error, ex.Message, ex, true);
            }
        }

        public void Stop()
        {
            try
            {
                // Works on a copy because each close can trigger OnClose, which removes the socket
                // from _allSockets.
                Sockets().ForEach(socket =>
                {
                    socket.Close();
                });
            }
            catch(Exception ex)
            {
                _logger.Write(LogType.Error, ex.Message, ex, true);
            }
        }

        private List<IWebSocketConnection> Sockets()
        {
            lock (_allSockets)
            {
                return _allSockets.ToList();
            }
        }

        public void SendMessage(NotifierEvent notifierEvent)
        {
            // A null event is still broadcast, as the JSON text "{}".
            string message = "{}";

            if (notifierEvent != null)
            {
                message = JsonConvert.SerializeObject(notifierEvent);
            }

            // For a null event the log shows an empty id.
            _logger.Write(LogType.Trace, $"Send message to clients ({notifierEvent?.EventId})", null, true);

            try
            {
                // Sends happen outside the lock; an exception from one Send ends the loop for the
                // remaining sockets and is logged.
                Sockets().ForEach(socket =>
                {
                    socket.Send(message);
                });
            }
            catch(Exception ex)
            {
                _logger.Write(LogType.Error, ex.Message, ex, true);
            }
        }
    }

    public class NotifierEvent
    {
        public string EventId { get; set; } = string.Empty;
        public string AccessPoint { get; set; } = string.Empty;
        public string CardCode { get; set; } = string.Empty;
        public string EventType { get; set; } = string.Empty;
        /// <summary>
        /// Left as default(DateTime) when the sender does not set it.
        /// </summary>
        public DateTime EventTime { get; set; }
    }
}
