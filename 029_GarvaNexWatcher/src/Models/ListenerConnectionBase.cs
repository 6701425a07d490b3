using GarvaNex.Common.Constants;
using GarvaNex.Common.Services;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using GarvaNex.Watcher.Services;
using System.Threading;
using GarvaNex.Common.Interfaces;

namespace GarvaNex.Watcher.Models
{
    /// <summary>
    /// Shared state for one long-polling HTTP listener to a controller input.
    /// </summary>
    public class ListenerConnectionBase
    {
        protected Logger _logger;
        protected DateTime _requestLastTime;
        protected DateTime _lastMessageTime;
        protected ConnectionParameters _parameters;
        protected bool _isStarted = false;
        protected bool _isEnabled = false;
        protected AccessPoint _accessPoint;

        public ListenerConnectionBase(Logger logger, AccessPoint accessPoint, int messageWaitingTimeSeconds)
        {
            _logger = logger;
            _accessPoint = accessPoint;

            _parameters = new ConnectionParameters
            {
                Method = HttpMethod.Get,
                ResponseHeaders = new WebHeaderCollection() { { "Connection: keep-alive" } },
                RequestHeaders = new WebHeaderCollection() { { "Connection: keep-alive" } },
                ReadWriteTimeout = 60000,
                Timeout = 60000,
                MessageWaitingTimeSeconds = messageWaitingTimeSeconds,
                AcsControllerAddress = _accessPoint.RecognitionSettings.AcsControllerAddress
            };
        }

        /// <summary>
        /// Age of the last message, not the last request, decides whether the link is alive.
        /// </summary>
        public bool CheckConnection(int messageWaitingTimeSeconds)
        {
            return (DateTime.Now - _lastMessageTime).TotalSeconds < messageWaitingTimeSeconds;
        }

        public virtual async Task StartAsync()
        {
            await Task.Run(() => { });
        }

        public virtual async Task StopAsync()
        {
            await Task.Run(() => { });
        }

        public void ResetTime()
        {
            // Moves both times a day back, so the link reads as stale until the first real
            // message.
            _requestLastTime = DateTime.Now - new TimeSpan(1, 0, 0, 0);
            _lastMessageTime = DateTime.Now - new TimeSpan(1, 0, 0, 0);
        }

        /// <summary>
        /// Subclasses may add conditions, such as a feature being enabled.
        /// </summary>
        public virtual bool ShouldStart()
        {
            return !IsStarted;
        }

        public bool IsStarted => _isStarted;
    }
}
