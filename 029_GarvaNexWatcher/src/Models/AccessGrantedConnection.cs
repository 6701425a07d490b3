/*
 * Listens on one access point's access-granted input and turns an active level on that input into
 * an access-granted event. StartAsync replaces the cancellation source and stamps the last-message
 * time. It then hands the listener callback and setters for the started, enabled and timing fields
 * to ListenerTasksService, which drives the task. StopAsync passes the current cancellation source
 * back to that service. The watchdog in NetWiegandEventsReceiver calls ShouldStart on a stale
 * connection to decide whether to restart it.
 */
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Services;
using GarvaNex.Watcher.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaNex.Watcher.Models
{
    public partial class AccessGrantedConnection : ListenerConnectionBase
    {
        /// <summary>
        /// Null until the first StartAsync, then replaced on every start; StopAsync cancels
        /// whichever source is current.
        /// </summary>
        private CancellationTokenSource _cancellation;

        public AccessGrantedConnection(Logger logger, string accessGrantedPortUrl, AccessPoint accessPoint, int messageWaitingTimeSeconds) : 
            base(logger, accessPoint, messageWaitingTimeSeconds)
        {
            _parameters.PortUrl = accessGrantedPortUrl;
            _parameters.MessageWaitingTimeSeconds = messageWaitingTimeSeconds;
            // Initial value only; the listener service may overwrite it through the enabled setter
            // passed in StartAsync.
            _isEnabled = accessPoint.RecognitionSettings.DisplayAcsAccessResult;
        }

        public override async Task StartAsync()
        {
            // The previous source is disposed before it is replaced, so a restart does not keep
            // the old one alive; the null check covers the first start.
            _cancellation?.Dispose();
            _cancellation = new CancellationTokenSource();
            // Without this stamp a restarted connection would still carry its old last-message
            // time and fail CheckConnection on the next watchdog pass.
            ResetTime();

            await ListenerTasksService.StartListenerTaskAsync(_logger, _parameters, AccessGrantedListener,
                nameof(AccessGrantedListener),
                isStarted => { _isStarted = isStarted; },
                isEnabled => { _isEnabled = isEnabled; },
                requestLastTime => { _requestLastTime = requestLastTime; },
                lastMessageTime => { _lastMessageTime = lastMessageTime; },
                StopAsync,
                _cancellation.Token);
        }

        private void AccessGrantedListener(string message, string accessPointName)
        {
            // Only the exact string "1" counts as granted; any other message is ignored.
            if (message == _activeLevelForInA)
            {
                _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPointName, $"Access granted received", null, true);
                NetwiegandReceiver.SendAccessGrantedEvent(new SensorEventArgs
                {
                    AccessPointName = accessPointName
                });
            }
        }

        public override async Task StopAsync()
        {
            await ListenerTasksService.StopListenerTaskAsync(_logger, _parameters, nameof(AccessGrantedListener),
                isStarted => { _isStarted = isStarted; },
                _cancellation);
        }

        public override bool ShouldStart()
        {
            // Reads the access point setting directly rather than _isEnabled, so callback changes
            // to _isEnabled do not affect restarts.
            return _accessPoint.RecognitionSettings.DisplayAcsAccessResult && !IsStarted;
        }
    }
}
