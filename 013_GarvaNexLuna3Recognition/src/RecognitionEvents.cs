/*
 * Listens on a WebSocket for recognition messages and turns each one into a RecognitionEventData,
 * raising OnRecognitionEvent. OnConnectionStateEvent is raised when the socket opens, closes or
 * reports an error. The constructor checks a license and wires the socket handlers. Start opens
 * the socket and arms a one-shot timer that re-arms itself and reopens a closed socket. Stop
 * clears the cycle through the shared _stopped flag.
 */
using Newtonsoft.Json;
using GarvaNex.Common;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using GarvaNex.Luna3Recognition.Dtos;
using System.Net;
using System.Security.Authentication;
using WebSocket4Net;

namespace GarvaNex.Luna3Recognition
{
	public class RecognitionEvents : IRecognitionEvents
	{
		private readonly System.Timers.Timer _reconnectTimer;

		private readonly WebSocket _webSocket;
		public event RecognitionEventHandler? OnRecognitionEvent;
		public event ConnectionStateEventHandler? OnConnectionStateEvent;

		//Logger
		private readonly Logger _logger = new Logger("FaceRecognition");

		//Configuration
		private readonly string _server = Configuration.GetValue("LunaIp");
		private readonly string _webSocketUrl = Configuration.GetValue("WebSocketUrl");
		private readonly string _webSocketPort = Configuration.GetValue("WebSocketPort");
		private readonly string _authToken = Configuration.GetValue("AuthToken");
		/// <summary>
		/// Milliseconds between reconnect checks.
		/// </summary>
		private readonly int _reconnectInterval = int.Parse(Configuration.GetValue("ReconnectInterval"));
		/// <summary>
		/// Shared by Start, Stop and Timer_Elapsed; once set, the timer stops re-arming itself.
		/// </summary>
		private bool _stopped;

		public RecognitionEvents()
		{
			// The constructor throws before any socket exists when the license check fails.
			var licInfo = LicenseManager.GetLicenseInfo("HtBioLunaFeature");
			if (!licInfo.IsOk)
				throw new Exception("License verification error. Module: HtBioLunaFeature");

			var addr = $"{_server}:{_webSocketPort}";
			// WebSocketUrl is a format string: {0} receives "{LunaIp}:{WebSocketPort}" and {1}
			// receives the auth token.
			_webSocket = new WebSocket(string.Format(_webSocketUrl, addr, _authToken), "");

			_webSocket.Opened += Opened;
			_webSocket.Closed += Closed;
			_webSocket.MessageReceived += MessageReceived;
			_webSocket.Error += Error;

			// AutoReset is false, so each tick runs once and Timer_Elapsed restarts the timer
			// itself, which keeps reconnect attempts from overlapping.
			_reconnectTimer = new System.Timers.Timer { Interval = _reconnectInterval, AutoReset = false };
			_reconnectTimer.Elapsed += Timer_Elapsed;
		}

		private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
		{
			// Reconnects only from the Closed state and not after Stop; a socket that is open or
			// still connecting is left alone.
			if (!_stopped && _webSocket != null && _webSocket.State == WebSocketState.Closed)
			{
				_logger.Write(LogType.Information, "Reconnect...");
				try
				{
					_webSocket.Open();
				}
				catch (Exception exc)
				{
					_logger.Write(LogType.Warning, exc.Message, exc);
				}
			}
			// Runs even after a failed open, so retries go on every ReconnectInterval
			// milliseconds, until Stop.
			if (!_stopped)
				_reconnectTimer.Start();
		}

		public async Task Start()
		{
			_stopped = false;
			// The timer starts only after OpenAsync returns, so a throwing open leaves no
			// reconnect cycle running.
			await _webSocket.OpenAsync();
			_reconnectTimer.Start();
		}

		public async Task Stop()
		{
			// Setting the flag before stopping the timer keeps a tick that is already running from
			// re-arming it.
			_stopped = true;
			_reconnectTimer.Stop();
			await _webSocket.CloseAsync();
		}

		private void MessageReceived(object? sender, MessageReceivedEventArgs e)
		{
			try
			{
				// With no subscriber, messages are not parsed at all.
				if (OnRecognitionEvent != null)
				{
					// Any message containing "verify" or "basic" anywhere in its text is dropped
					// before parsing.
					if (!e.Message.Contains("verify") && !e.Message.Contains("basic"))  //skip some messages
					{
						LunaMessage? msg = JsonConvert.DeserializeObject<LunaMessage>(e.Message);
						if (msg != null)
						{
							_logger.Write(LogType.Information, $"Event received. Camera: {msg.Authorization.TokenData}, FaceId: {msg.Template.DescriptorId}, DetectionScore: {Math.Round(msg.Result.Face.Score * 100, 2)}");

							RecognitionEventData recEvent = new RecognitionEventData()
							{
								EventTime = DateTime.Now,
								CameraId = msg.Authorization.TokenId,
								CameraName = msg.Authorization.TokenData,
								DetectedFaceId = msg.Template.DescriptorId,
								DetectionScore = msg.Result.Face.Score
							};

							// Only the first candidate is used; without candidates the person
							// fields stay unset but the event is still raised.
							if (msg.Result.Candidates.Count > 0)
							{
								var candidate = msg.Result.Candidates[0];
								recEvent.PersonId = candidate.PersonId;
								recEvent.PersonName = candidate.UserData;
								recEvent.PersonFaceId = candidate.DescriptorId;
								recEvent.Score = candidate.Similarity;
							}
							else
							{
								_logger.Write(LogType.Information, "Candidates not found.");
							}
							
							OnRecognitionEvent?.Invoke(this, recEvent);
						}
						else
						{
							_logger.Write(LogType.Information, "Failed to deserialize message.");
						}
					}
					else
					{
						_logger.Write(LogType.Information, "Event was skipped. Message does not contain the required words.");
					}
				}
			}
			catch (Exception exc)
			{
				// Parse errors and subscriber exceptions are logged here and do not leave this
				// handler.
				_logger.Write(LogType.Warning, exc.Message, exc);
			}
		}

		private void Error(object? sender, SuperSocket.ClientEngine.ErrorEventArgs e)
		{
			// Errors and closes are both reported as disconnected; reopening is left to the
			// reconnect timer.
			_logger.Write(LogType.Warning, "WebSocket error. " + e.Exception.Message);

			if (OnConnectionStateEvent != null)
			{
				ConnectionStateEventData eventData = new ConnectionStateEventData()
				{
					IsConnect = false
				};
				OnConnectionStateEvent.Invoke(this, eventData);
			}
		}

		private void Closed(object? sender, EventArgs e)
		{
			_logger.Write(LogType.Debug, "WebSocket closed");

			if (OnConnectionStateEvent != null)
			{
				ConnectionStateEventData eventData = new ConnectionStateEventData()
				{
					IsConnect = false
				};
				OnConnectionStateEvent.Invoke(this, eventData);
			}
		}

		private void Opened(object? sender, EventArgs e)
		{
			_logger.Write(LogType.Debug, "WebSocket opened");

			if (OnConnectionStateEvent != null)
			{
				ConnectionStateEventData eventData = new ConnectionStateEventData()
				{
					IsConnect = true
				};
				OnConnectionStateEvent.Invoke(this, eventData);
			}
		}
	}
}
