/*
 * Polls each configured terminal over HTTP every few seconds and reports whether it answered. The
 * constructor keeps only access points that have a terminal IP. Start arms a one-shot timer whose
 * handler sends a GET to each terminal's capabilities URL in turn. For each terminal it raises
 * OnMonitoringEvent with isConnected true on success, or false after logging a failure, then
 * re-arms itself while _isStarted is set. Stop clears that flag, so a pass already under way ends
 * the cycle instead of scheduling another.
 */
using GarvaNex.Common;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Services;
using System.Timers;
using GarvaNex.Common.Models;

namespace GarvaNex.LunaFastTerminal
{
    public class LunaFastTerminalMonitoring : IDisplayMonitoring
    {
        /// <summary>
        /// Does not repeat on its own; Timer_Elapsed re-arms it after each pass.
        /// </summary>
        private readonly System.Timers.Timer _watchdogTimer;
        private readonly int _watchdogCheckIntervalSec = 5;
        /// <summary>
        /// Read at the end of each pass; Stop must clear it, because stopping the timer alone would
        /// be undone by a pass that restarts it.
        /// </summary>
        private bool _isStarted;

        private class TerminalState
        {
            public string AccessPointName = String.Empty;
            public string TerminalIP = String.Empty;
        }

        private List<TerminalState> _terminals = new List<TerminalState>();

        public event DisplayMonitoringEventHandler? OnMonitoringEvent;

        public readonly Logger _logger = new Logger("FaceTerminal");
        public LunaFastTerminalMonitoring(Dictionary<string, AccessPoint> accessPoints)
        {
            // The list is copied here, so access points added to the dictionary later are not
            // polled.
            _terminals = accessPoints
                .Where(i => String.IsNullOrEmpty(i.Value.TerminalIP) == false)
                .Select(i => new TerminalState
                {
                    AccessPointName = i.Key,
                    TerminalIP = i.Value.TerminalIP,
                })
                .ToList();

            // With the 5 second setting, Interval is 5 × 1000 = 5000 ms, and AutoReset false fires
            // Elapsed once per Start.
            _watchdogTimer = new System.Timers.Timer
            {
                AutoReset = false,
                Interval = _watchdogCheckIntervalSec * 1000
            };

            _watchdogTimer.Elapsed += Timer_Elapsed;
        }

        private async void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // Terminals are checked one at a time, with each request awaited before the next
            // begins.
            foreach (TerminalState terminal in _terminals)
            {
                string uri = String.Format(Constants.CapabilitiesUrl, terminal.TerminalIP);
                int requestTimeoutMs = int.Parse(Configuration.GetValue("RequestTimeoutMs"));
                try
                {
                    // Any return without an exception counts as connected, and the response is not
                    // inspected.
                    await Functions.MakeRequest
                        (
                           HttpMethod.Get,
                           uri,
                           null,
                           "application/xml",
                           null,
                           requestTimeoutMs,
                           Configuration.GetValue("Username"),
                           Configuration.GetValue("Password")
                        );

                    // Raised inside the try, so an exception thrown by a handler is logged and
                    // followed by a disconnected event for the same terminal.
                    OnMonitoringEvent?.Invoke( new DisplayMonitoringEventArgs()
                    {
                        accessPointName = terminal.AccessPointName,
                        isConnected = true,
                        isStreaming = false,
                        message = String.Empty
                    });

                    // Skips the disconnected event below, which is reached only after a caught
                    // exception.
                    continue;
                }
                catch (Exception ex)
                {
                    _logger.Write(LogType.Error, ex.Message, ex);
                }

                OnMonitoringEvent?.Invoke(new DisplayMonitoringEventArgs()
                {
                    accessPointName = terminal.AccessPointName,
                    isConnected = false,
                    isStreaming = false,
                    message = String.Empty
                });
            }
            // Restarting here keeps the 5 second gap measured from the end of a pass, not its
            // start, so a slow pass delays the next one; after Stop it is not restarted.
            if (_isStarted)
            {
                _watchdogTimer.Start();
            }
        }

        public void Start()
        {
            // Set before the timer starts, so the first pass sees it and re-arms.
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
