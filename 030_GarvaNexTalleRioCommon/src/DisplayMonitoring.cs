/*
 * Polls terminals with a one-shot timer that rearms itself. Each elapse checks every terminal in
 * turn, awaiting each request, and restarts the timer only while Start is in effect. So the next
 * round begins 5 seconds after the previous one ends, not on a fixed beat. Access points without a
 * terminal IP are dropped at construction and are never polled.
 */
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using Newtonsoft.Json.Linq;
using System.Timers;

namespace GarvaNex.TalleRioCommon
{
    /// <summary>
    /// Polls the status of each access point's Vkv terminal every 5 seconds and raises connected,
    /// streaming and the terminal's camera status for it; a failed poll raises disconnected.
    /// </summary>
    public class DisplayMonitoring : IDisplayMonitoring
    {
        private readonly System.Timers.Timer _watchdogTimer = new() { AutoReset = false, Interval = 5000 };
        private readonly Dictionary<string, string> _terminals;
        private readonly Logger _logger = new Logger("FaceTerminal");
        private bool _isStarted;

        /// <summary>
        /// The RequestTimeoutMs setting; without it the request's own default.
        /// </summary>
        private static int? RequestTimeoutMs => Configuration.GetIntValue("RequestTimeoutMs") is > 0 and var ms ? ms : null;

        public event DisplayMonitoringEventHandler? OnMonitoringEvent;

        public DisplayMonitoring(Dictionary<string, AccessPoint> accessPoints)
        {
            _terminals = accessPoints
                .Where(i => !string.IsNullOrEmpty(i.Value.TerminalIP))
                .ToDictionary(i => i.Key, i => i.Value.TerminalIP);

            _watchdogTimer.Elapsed += Timer_Elapsed;
        }

        private async void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            foreach (var terminal in _terminals)
            {
                var args = new DisplayMonitoringEventArgs { accessPointName = terminal.Key };
                try
                {
                    // The reply must parse as a JSON object; a missing streaming field gives false
                    // and a missing message field gives empty text.
                    var status = JObject.Parse(await Common.Functions.MakeRequest(HttpMethod.Get,
                        string.Format(Functions.StatusUrl, terminal.Value), null, null, null, RequestTimeoutMs));

                    args.isConnected = true;
                    args.isStreaming = (bool?)status["streaming"] ?? false;
                    args.message = (string?)status["message"] ?? string.Empty;
                }
                catch (Exception ex)
                {
                    // A failed request or an unparsable reply does not set isConnected, and the
                    // event carries the exception's message instead of the terminal's.
                    _logger.Write(LogType.Error, ex.Message, ex);
                    args.message = ex.Message;
                }

                // Raised on the timer's thread-pool thread, once per terminal per round, so
                // handlers that touch UI must marshal themselves.
                OnMonitoringEvent?.Invoke(args);
            }

            // Checked only after the whole round, so a Stop during polling still lets the
            // remaining terminals report and then ends the cycle.
            if (_isStarted)
            {
                _watchdogTimer.Start();
            }
        }

        public void Start()
        {
            _isStarted = true;
            _watchdogTimer.Start();
        }

        public void Stop()
        {
            _isStarted = false;
            _watchdogTimer.Stop();
        }
    }
}
