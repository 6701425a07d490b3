/*
 * Listens on a web socket for recognition events pushed by the server, and turns each message that
 * carries match candidates into a RecognitionEventData raised through OnRecognitionEvent. Socket
 * open, close and error callbacks are passed on as ConnectionStateEventData through
 * OnConnectionStateEvent. Start opens the socket and arms a one-shot reconnect timer. Each tick
 * reopens a closed socket and re-arms the timer until Stop sets _stopped. The connection URL and
 * the account header are fixed when the instance is created.
 */
using GarvaNex.Common.Interfaces;
using WebSocket4Net;

namespace GarvaNex.Luna5Recognition
{
    using Common.Models;
    using Common.Services;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Timers;
    using Dtos;
    public class RecognitionEvents : IRecognitionEvents
    {
        /// <summary>
        /// Адрес сервера
        /// </summary>
        private readonly string _server = Configuration.GetValue("LunaIp");
        /// <summary>
        /// Адрес подключения web-сокета
        /// </summary>
        private readonly string _webSocketUrl = Configuration.GetValue("WebSocketUrl");
        /// <summary>
        /// Порт подключения web-сокета
        /// </summary>
        private readonly string _webSocketPort = Configuration.GetValue("WebSocketPort");
        /// <summary>
        /// Токен учетной записи
        /// </summary>
        private readonly string _authToken = Configuration.GetValue("LunaAccountId");
        /// <summary>
        /// Интервал переподключения web-сокета (мсек.)
        /// </summary>
        private readonly int _reconnectInterval = int.Parse(Configuration.GetValue("ReconnectInterval"));
        /// <summary>
        /// Сервис логирования
        /// </summary>
        private readonly Logger _logger = new Logger("FaceRecognition");
        /// <summary>
        /// Таймер переподключения
        /// </summary>
        private readonly Timer _reconnectTimer;
        /// <summary>
        /// Set by Start and Stop, and read by Timer_Elapsed both before it reopens the socket and
        /// before it re-arms the timer.
        /// </summary>
        private bool _stopped;
        /// <summary>
        /// Web-сокет
        /// </summary>
        private readonly WebSocket _webSocket;

        /// <summary>
        /// Событие фиксации лица
        /// </summary>
        public event RecognitionEventHandler? OnRecognitionEvent;
        /// <summary>
        /// Событие состояния подключения
        /// </summary>
        public event ConnectionStateEventHandler? OnConnectionStateEvent;

        public RecognitionEvents()
        {
            // The license is checked first, so a failed check throws before any socket or timer
            // exists.
            if (!LicenseManager.GetLicenseInfo("HtBioLunaFeature").IsOk)
            {
                throw new Exception("License verification error. Module: HtBioLunaFeature");
            }
            
            var customHeaderItems = new List<KeyValuePair<string, string>>()
                                        {
                                            new KeyValuePair<string, string>("Luna-Account-Id", _authToken),
                                        };

            var address = $"{_server}:{_webSocketPort}";

            var url = string.Format(_webSocketUrl, address);

            // The empty string and null are the subprotocol and cookie arguments; the account id
            // is sent as a custom header under the same name the HTTP client uses.
            _webSocket = new WebSocket(url, "", null, customHeaderItems);

            _webSocket.Opened += Opened;
            _webSocket.Closed += Closed;
            _webSocket.MessageReceived += MessageReceived;
            _webSocket.Error += Error;

            // AutoReset false makes the timer fire once per start; Timer_Elapsed re-arms it after
            // its open attempt, so ticks never overlap even when an open takes longer than the
            // interval.
            _reconnectTimer = new Timer
                              {
                                  Interval = _reconnectInterval, AutoReset = false
                              };
            _reconnectTimer.Elapsed += Timer_Elapsed;
        }

        private void Error(object? sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            // An error only reports a disconnected state; reconnecting is left to the timer.
            _logger.Write(LogType.Error, "WebSocket error. " + e.Exception.Message);
            if (OnConnectionStateEvent != null)
            {
                var connectionStateData = new ConnectionStateEventData { IsConnect = false };
                OnConnectionStateEvent.Invoke(this, connectionStateData);
            }
        }

        /// <summary>
        /// Событие получения сообщения из web-сокета
        /// </summary>
        private void MessageReceived(object? sender, MessageReceivedEventArgs e)
        {
            try
            {
                // Without a subscriber the message is not parsed at all.
                if (OnRecognitionEvent != null)
                {
                    if (e.Message == null)
                    {
                        _logger.Write(LogType.Error, "Message is null! Skip processing.");
                        return;
                    }
                    // A plain substring test filters out messages without candidates before any
                    // JSON parsing.
                    if (e.Message.Contains("candidates"))
                    {
                        var response = JsonConvert.DeserializeObject<LunaMessage>(e.Message);

                        // At least one match with at least one candidate is required, and only the
                        // top candidate of the first match is used.
                        if (response != null && response.Event.Matches.Count > 0 && response.Event.Matches[0].Candidates.Count > 0)
                        {
                            _logger.Write(LogType.Info, $"Event received. Camera: {response.Event.Source}, EventId: {response.Event.EventId}, DetectionScore: {Math.Round(response.Event.FaceAttributes.Score * 100, 2)}");

                            var recognitionEvent = new RecognitionEventData();
                            var topCandidate = response.Event.Matches[0].Candidates[0];

                            recognitionEvent.EventId = response.Event.EventId;
                            recognitionEvent.EventTime = DateTime.Now;

                            // The event source fills both CameraId and CameraName.
                            recognitionEvent.CameraId = response.Event.Source;
                            recognitionEvent.CameraName = response.Event.Source;
                            // An empty Samples list throws here and is logged by the catch below,
                            // so no event is raised.
                            recognitionEvent.DetectedFaceId = response.Event.FaceAttributes.Samples[0];
                            recognitionEvent.DetectionScore = response.Event.FaceAttributes.Score;
                            recognitionEvent.PersonId = topCandidate.Face.FaceId;
                            recognitionEvent.PersonName = topCandidate.Face.UserData;
                            recognitionEvent.PersonFaceId = topCandidate.Face.FaceId;
                            recognitionEvent.Score = topCandidate.Similarity;

                            // Subscribers run synchronously inside this callback, and any
                            // exception they throw is logged by the same catch.
                            OnRecognitionEvent(this, recognitionEvent);
                        }

                        else
                        {
                            _logger.Write(LogType.Info, "Event was skipped. Face matches not found or message could not be deserialized.");
                        }
                    }
                    else
                    {
                        _logger.Write(LogType.Info, "Event was skipped. Message does not contain candidates.");
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Write(LogType.Error, exception.Message, exception);
            }
        }

        /// <summary>
        /// Событие закрытия web-сокета
        /// </summary>
        private void Closed(object? sender, EventArgs e)
        {
            // Closing only reports the state; the timer finds the Closed state on its next tick.
            _logger.Write(LogType.Debug, "WebSocket closed");

            if (OnConnectionStateEvent != null)
            {
                var connectionStateData = new ConnectionStateEventData { IsConnect = false };
                OnConnectionStateEvent.Invoke(this, connectionStateData);
            }
        }

        /// <summary>
        /// Событие открытия web-сокета
        /// </summary>
        private void Opened(object? sender, EventArgs e)
        {
            _logger.Write(LogType.Debug, "WebSocket opened");

            if (OnConnectionStateEvent != null)
            {
                var connectionStateData = new ConnectionStateEventData { IsConnect = true };
                OnConnectionStateEvent.Invoke(this, connectionStateData);
            }
        }

        /// <summary>
        /// Событие отработки таймера переподключения
        /// </summary>
        private async void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // Reconnects only from the fully Closed state, and not after Stop. A socket that is
            // still connecting or closing is left alone until the next tick.
            if (!_stopped && _webSocket != null && _webSocket.State == WebSocketState.Closed)
            {
                _logger.Write(LogType.Info, "Reconnect...");
                try
                {
                    await _webSocket.OpenAsync();
                }
                catch (Exception ex)
                {
                    _logger.Write(LogType.Error, ex.Message, ex);
                }
            }
            // Re-armed on every tick, including after a failed open, so retries continue at the
            // configured interval until Stop.
            if (!_stopped)
                _reconnectTimer.Start();
        }

        /// <summary>
        /// Старт ws-сервера
        /// </summary>
        public async Task Start()
        {
            _stopped = false;
            // If the first open throws, the exception leaves Start before the timer is armed, so
            // no reconnect attempts follow.
            await _webSocket.OpenAsync();
            _reconnectTimer.Start();
        }

        /// <summary>
        /// Стоп ws-сервера
        /// </summary>
        public async Task Stop()
        {
            // The timer is halted, so no later tick reopens the closed socket; Start starts it
            // again.
            _stopped = true;
            _reconnectTimer.Stop();
            await _webSocket.CloseAsync();
        }
    }
}
