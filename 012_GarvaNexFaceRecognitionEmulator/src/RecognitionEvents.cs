/*
 * Receives recognition events as JSON over a WebSocket, turns each one into RecognitionEventData
 * and raises OnRecognitionEvent. Open, close and error notifications from the socket are passed on
 * as OnConnectionStateEvent with IsConnect set. Reconnection comes from a one-shot timer: Start
 * opens the socket and arms it, and each tick reopens the socket if it is closed and then re-arms
 * itself. Stop sets _isStopped before stopping the timer and closing the socket, so a tick still
 * running cannot arm the timer again.
 */
using Newtonsoft.Json;
using System.Timers;
using GarvaNex.Common;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;
using Timer = System.Timers.Timer;

namespace GarvaNex.FaceRecognitionEmulator
{
    public class RecognitionEvents : IRecognitionEvents
    {
        public event RecognitionEventHandler? OnRecognitionEvent;
        public event ConnectionStateEventHandler? OnConnectionStateEvent;
        
        private readonly Logger _logger;

        private readonly WebSocket _webSocket;
        
        private readonly Timer _reconnectTimer;

        /// <summary>
        /// The timer thread reads this flag while Start and Stop write it, so it is volatile.
        /// </summary>
        private volatile bool _isStopped;
        
        /// <summary>
        /// These values are read during field initialisation, before the constructor body runs; a
        /// missing or non-numeric ReconnectInterval makes int.Parse throw, and the object is never
        /// built.
        /// </summary>
        private readonly string _server = Configuration.GetValue("SourceIp")!;
        
        private readonly string _webSocketUrl = Configuration.GetValue("WebSocketUrl")!;
        
        private readonly string _webSocketPort = Configuration.GetValue("WebSocketPort")!;
        
        private readonly int _reconnectInterval = int.Parse(Configuration.GetValue("ReconnectInterval")!);

        public RecognitionEvents()
        {
            _logger = new Logger("FaceRecognition");

            string wsServerAddress = string.Format("{0}:{1}", _server, _webSocketPort);
            string wsUrl = string.Format(_webSocketUrl, wsServerAddress);

            _webSocket = new WebSocket(wsUrl);

            _webSocket.Opened += Opened;
            _webSocket.Closed += Closed;
            _webSocket.MessageReceived += MessageReceived;
            _webSocket.Error += Error;
            
            // With AutoReset false the timer fires once for each Start, so ticks never overlap;
            // Timer_Elapsed decides whether it runs again.
            _reconnectTimer = new Timer
            {
                Interval = _reconnectInterval,
                AutoReset = false
            };
            
            _reconnectTimer.Elapsed += Timer_Elapsed;
        }

        private void Error(object? sender, ErrorEventArgs e)
        {
            // An error only reports a disconnect; reopening the socket is left to the timer.
            _logger.Write(LogType.Error, $"WebSocket error. {e?.Exception.Message}", exception: e?.Exception);
            
            OnConnectionStateEvent?.Invoke(this, new ConnectionStateEventData
            {
                IsConnect = false
            });
        }

        private void MessageReceived(object? sender, MessageReceivedEventArgs e)
        {
            try
            {
                // With no subscriber, messages are dropped without being parsed.
                if (OnRecognitionEvent != null)
                {
                    if (e?.Message == null)
                    {
                        _logger.Write(LogType.Error, "Message is null! Skip processing.");
                        
                        return;
                    }
                    
                    var recognitionEvent = JsonConvert.DeserializeObject<RecognitionEventData>(e.Message);
                    
                    if (recognitionEvent != null)
                    {
                        // The score is logged as a percentage, so a Score of 0.87654 appears as
                        // 87.65.
                        _logger.Write(LogType.Debug, $"Event received. Camera: {recognitionEvent.CameraName}, EventId: {recognitionEvent.EventId}, DetectionScore: {Math.Round(recognitionEvent.Score * 100, 2)}");
                        
                        OnRecognitionEvent.Invoke(this, recognitionEvent);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.Error, ex.Message, ex);
            }
        }
        
        private void Closed(object? sender, EventArgs e)
        {
            _logger.Write(LogType.Info, "WebSocket closed");
            
            OnConnectionStateEvent?.Invoke(this, new ConnectionStateEventData
            {
                IsConnect = false
            });
        }

        private void Opened(object? sender, EventArgs e)
        {
            _logger.Write(LogType.Info, "WebSocket opened");
            
            OnConnectionStateEvent?.Invoke(this, new ConnectionStateEventData
            {
                IsConnect = true
            });
        }

        private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // The socket is reopened only from the Closed state, so a connection that is opening
            // or open is left alone.
            if (_webSocket != null && _webSocket.State == WebSocketState.Closed)
            {
                _logger.Write(LogType.Debug, "Reconnect...");
                
                try
                {
                    _webSocket.Open();
                }
                catch (Exception ex)
                {
                    _logger.Write(LogType.Error, ex.Message, ex);
                }
            }
            
            // Re-armed every tick, so polling continues until Stop; a tick that ends after Stop
            // leaves the timer stopped.
            if (!_isStopped)
            {
                _reconnectTimer.Start();
            }
        }

        public async Task Start()
        {
            // If Open throws, the timer is never started and there are no reconnect attempts until
            // Start runs again.
            _webSocket.Open();
            
            _isStopped = false;
            _reconnectTimer.Start();
            
            await Task.CompletedTask;
        }
        
        public async Task Stop()
        {
            _isStopped = true;
            _reconnectTimer.Stop();
            
            await _webSocket.CloseAsync();
        }
    }
}
