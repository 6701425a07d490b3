/*
 * Connects to a face recognition server over a WebSocket and turns its match messages into
 * recognition events for subscribers, together with connected and disconnected events. The
 * constructor checks a license, logs in, loads a map from camera id to camera name and builds the
 * socket. Start opens the socket and arms a one-shot reconnect timer. Each timer tick checks the
 * subscription, builds a new socket on a renewed token if no subscription is found, reopens a
 * closed or unopened socket, and then re-arms itself. The _stopped flag is shared by Start, Stop
 * and the tick, so a stopped instance is not reopened.
 */
using Newtonsoft.Json;
using GarvaNex.Common;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using GarvaNex.VisirRecognition.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Timers;
using WebSocket4Net;
using Timer = System.Timers.Timer;

namespace GarvaNex.VisirRecognition
{
    public class RecognitionEvents : IRecognitionEvents
    {
        public event RecognitionEventHandler? OnRecognitionEvent;
        public event ConnectionStateEventHandler? OnConnectionStateEvent;

        private readonly Logger _logger = new("FaceRecognition");

        private readonly string _server = Configuration.GetValue("server")!;
        private readonly string _webSocketUrl = Configuration.GetValue("webSocketUrl")!;
        /// <summary>
        /// Parsed once at construction. A missing or non-numeric setting makes int.Parse throw, and
        /// then no instance is created. The value is in milliseconds, because that is the unit of
        /// the timer's Interval.
        /// </summary>
        private readonly int _reconnectInterval = int.Parse(Configuration.GetValue("reconnectInterval")!);
        private readonly Timer _reconnectTimer;
        private bool _stopped;

        private WebSocket? _webSocket;
        private readonly VisirRecognition _recognitionAPI = new();
        /// <summary>
        /// Stays empty when the login in the constructor returns no token, so events then carry no
        /// camera names.
        /// </summary>
        private readonly Dictionary<string, string> _cameras = new();

        public RecognitionEvents()
        {
            // Checked before anything else, so no instance exists without the license.
            if (!LicenseManager.GetLicenseInfo("HtBioVisirFeature").IsOk)
            {
                throw new Exception("License verification error. Module: HtBioVisirFeature");
            }
            // With AutoReset off, each Start gives a single tick. The tick re-arms the timer
            // itself when it ends, so ticks never overlap, even when a reconnect takes longer than
            // the interval.
            _reconnectTimer = new()
            {
                Interval = _reconnectInterval,
                AutoReset = false,
            };
            _reconnectTimer.Elapsed += Timer_Elapsed;
            // When no token is returned, _webSocket stays null. Start and Stop then return at once
            // and the timer never runs.
            if (string.IsNullOrEmpty(Task.Run(_recognitionAPI.GetToken).Result))
            {
                return;
            }
            // ToDictionary throws on a duplicate camera id, which fails the constructor.
            _cameras = Task.Run(_recognitionAPI.GetCameras).Result.ToDictionary(cam => cam.Id, cam => cam.DisplayName);
            // Waited for, so Start called straight after construction finds the socket.
            Task.Run(InitWebSocket).Wait();
        }

        private async Task InitWebSocket()
        {
            var token = await _recognitionAPI.GetToken();
            // The URL template takes the server as placeholder 0 and the token as placeholder 1.
            _webSocket = new(string.Format(_webSocketUrl, _server, token));
            _webSocket.Opened += Opened;
            _webSocket.Closed += Closed;
            _webSocket.MessageReceived += MessageReceived;
            _webSocket.Error += Error;
        }

        /// <summary>
        /// An exception in an async void handler cannot reach the timer, so all the work is kept
        /// inside the try block.
        /// </summary>
        private async void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            try
            {
                // Inside the try block, so a failed login is logged and the timer is still restarted.
                var token = await _recognitionAPI.GetToken();
                // An empty or null reply is treated as no subscription. Subscribers are told the
                // connection is down before the token is renewed.
                if (string.IsNullOrEmpty(await _recognitionAPI.CheckSubscription(token)))
                {
                    _logger.Write(LogType.Error, "Subscription not found!");
                    if (OnConnectionStateEvent is not null)
                    {
                        ConnectionStateEventData connectionEventData = new() { IsConnect = false };
                        await OnConnectionStateEvent.Invoke(this, connectionEventData);
                    }
                    await _recognitionAPI.UpdateToken();
                    // Replaces the socket with one built on the new token; it has never been
                    // opened (state None), so the check below opens it in the same pass.
                    await InitWebSocket();
                }

                // Only the Closed and None states are reopened. A socket that is connecting, open
                // or closing is left as it is.
                if (!_stopped && _webSocket is not null && (_webSocket.State == WebSocketState.Closed || _webSocket.State == WebSocketState.None))
                {
                    _logger.Write(LogType.Debug, "Reconnect...");
                    await _webSocket?.OpenAsync()!;
                }
            }
            catch (Exception ex)
            {
                // The token is written as asterisks in the logged URL, so the real token is not
                // logged.
                _logger.Write(LogType.Error, string.Format(_webSocketUrl, _server, "***") + " " + ex.Message, ex);
            }
            // Not after Stop, which halts it.
            if (!_stopped)
                _reconnectTimer.Start();
        }

        /// <summary>
        /// Opens the socket first and then arms the timer, so the first check comes one interval
        /// after the open.
        /// </summary>
        public async Task Start()
        {
            if (_webSocket is null)
            {
                return;
            }
            _stopped = false;
            await _webSocket.OpenAsync();
            _reconnectTimer.Start();
        }

        public async Task Stop()
        {
            if (_webSocket is null)
            {
                return;
            }
            // The reconnect timer is halted so that no later tick reopens the closed socket; Start
            // starts it again.
            _stopped = true;
            _reconnectTimer.Stop();
            await _webSocket.CloseAsync();
        }

        /// <summary>
        /// When no subscriber is attached, messages are dropped without being parsed. Parse errors
        /// and lookup errors are logged, not thrown.
        /// </summary>
        private async void MessageReceived(object? sender, MessageReceivedEventArgs e)
        {
            if (OnRecognitionEvent is not null)
            {
                try
                {
                    var message = JsonConvert.DeserializeObject<VisirRecognitionEvent>(e.Message);
                    // Only MatchListV2 messages that have a first candidate go on. Anything else
                    // is logged as skipped.
                    if (message is not null && message.EntityType == "MatchListV2" && message.Payload?.FirstCandidate is not null)
                    {
                        _logger.Write(LogType.Debug, "Event received (id=" + message.Payload.Id + ")");
                        RecognitionEventData eventData = new()
                        {
                            EventId = message.Payload.Id,
                            EventTime = message.Payload.Timestamp,
                            CameraId = message.Payload.CameraId
                        };
                        // A camera id not in the map leaves CameraName unset.
                        if (!string.IsNullOrEmpty(message.Payload.CameraId) && _cameras.ContainsKey(message.Payload.CameraId))
                        {
                            eventData.CameraName = _cameras[message.Payload.CameraId];
                        }
                        // PersonId, PersonName and Score are set only when a candidate card is
                        // present. Each such message makes one awaited person lookup on the server
                        // before the event is raised.
                        if (message.Payload.FirstCandidateCard is not null)
                        {
                            eventData.PersonId = message.Payload.FirstCandidateCard.Id;
                            PersonInfo? personInfo = await _recognitionAPI.GetPerson(eventData.PersonId);
                            if (personInfo is not null)
                            {
                                eventData.PersonName = personInfo.GetFullName();
                            }
                            eventData.Score = message.Payload.FirstCandidate.Score;
                        }
                        // The face ids are set whether or not a card was found.
                        eventData.PersonFaceId = message.Payload.FirstCandidate!.PersonCardImageId;
                        eventData.DetectedFaceId = message.Payload.DetectedFaceId;
                        await OnRecognitionEvent.Invoke(this, eventData);
                    }
                    else
                    {
                        _logger.Write(LogType.Debug, "Event was skipped. Message could not be deserialized or did not contain the required parameters.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Write(LogType.Error, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Only reports the disconnect. Reopening is left to the timer tick. The handler's task is
        /// not awaited, so a failure inside it is not seen here.
        /// </summary>
        private void Error(object? sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            _logger.Write(LogType.Error, "WebSocket error. " + e.Exception.Message);
            if (OnConnectionStateEvent is not null)
            {
                ConnectionStateEventData connectionEventData = new() { IsConnect = false };
                OnConnectionStateEvent?.Invoke(this, connectionEventData);
            }
        }

        /// <summary>
        /// Signals a disconnect. A socket in the Closed state is reopened by the next tick unless
        /// Stop was called.
        /// </summary>
        private void Closed(object? sender, EventArgs e)
        {
            _logger.Write(LogType.Info, "WebSocket closed");
            if (OnConnectionStateEvent is not null)
            {
                ConnectionStateEventData connectionEventData = new() { IsConnect = false };
                OnConnectionStateEvent?.Invoke(this, connectionEventData);
            }
        }

        /// <summary>
        /// The task returned by the subscriber's handler is not awaited.
        /// </summary>
        private void Opened(object? sender, EventArgs e)
        {
            _logger.Write(LogType.Info, "WebSocket opened");
            if (OnConnectionStateEvent is not null)
            {
                ConnectionStateEventData connectionEventData = new() { IsConnect = true };
                OnConnectionStateEvent?.Invoke(this, connectionEventData);
            }
        }
    }
}
