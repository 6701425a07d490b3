/*
 * Keeps four listener connections for each NetWiegand access point and restarts stale ones from a
 * watchdog timer. The constructor keeps only the access points whose AcsDeviceDll is
 * "NetwiegandDevice" and prepares a one-shot timer. Start builds the input URLs, stores the
 * connections per access point and arms the timer, but starts no connection itself. Because a new
 * connection has never stamped its last-message time, the first watchdog pass sees it as stale and
 * starts it if ShouldStart allows. Each pass reports one watchdog event per access point and
 * re-arms the timer. Stop sets a flag so the timer is not re-armed, then asks each connection to
 * stop.
 */
using GarvaNex.Common.Constants;
using GarvaNex.Common.Services;
using GarvaNex.Watcher.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Timers;

namespace GarvaNex.Watcher.Services
{
    public class NetWiegandEventsReceiver : NetwiegandReceiver
    {
        private readonly Logger _logger = new Logger("Netwiegand");
        private readonly Dictionary<string, AccessPoint> _accessPoints = new Dictionary<string, AccessPoint>();

        private readonly System.Timers.Timer watchdog;
        /// <summary>
        /// Written by Start and Stop on the caller's thread and read in the timer handler on a pool
        /// thread.
        /// </summary>
        private volatile bool _isStopped;

        /// <summary>
        /// Keyed by access point key; filled only in Start and read by the timer handler.
        /// </summary>
        private readonly Dictionary<string, List<ListenerConnectionBase>> _connections;
        private readonly int defaultConnectionLimit = 12;
        private readonly int watchdogIntervalSeconds = 12;
        /// <summary>
        /// A connection with no message in the last 12 seconds counts as stale.
        /// </summary>
        private readonly int messageWaitingTimeSeconds = 12;


        public NetWiegandEventsReceiver(Dictionary<string, AccessPoint> accessPoints)
        {
            // Points with any other device setting get no connections and no watchdog events.
            _accessPoints = accessPoints
                .Where(i => i.Value.RecognitionSettings.AcsDeviceDll == "NetwiegandDevice")
                .ToDictionary(i => i.Key, i => i.Value);

            _connections = new Dictionary<string, List<ListenerConnectionBase>>();

            // AutoReset is false, so each Elapsed fires once and the handler re-arms the timer at
            // its end; passes therefore never overlap.
            watchdog = new System.Timers.Timer
            {
                AutoReset = false,
                Interval = watchdogIntervalSeconds * 1000
            };
            watchdog.Elapsed += CheckNetWiegandsConnections;
        }

        private void CheckNetWiegandsConnections(object sender, ElapsedEventArgs e)
        {
            try
            {
                foreach (var accessPointConnections in _connections)
                {
                    WatchDogEventArgs watchDogArgs = new WatchDogEventArgs
                    {
                        AccessPointName = accessPointConnections.Key,
                        IsConnected = true
                    };


                    foreach (var connection in accessPointConnections.Value)
                    {
                        if (!connection.CheckConnection(messageWaitingTimeSeconds))
                        {
                            // Only a silent Wiegand input marks the access point as disconnected;
                            // silence on the door sensor or access-granted inputs does not.
                            if (connection is WiegandInConnection)
                            {
                                watchDogArgs.IsConnected = false;
                            }

                            if (connection.ShouldStart())
                            {
                                // Not awaited; exceptions from StartAsync stay in the discarded
                                // task and do not reach the catch below.
                                _ = System.Threading.Tasks.Task.Run(connection.StartAsync);
                            }
                        }
                    }

                    // Sent once per access point on every pass, with IsConnected true unless the
                    // Wiegand input was stale.
                    SendWatchDogEvent(watchDogArgs);
                }

            }
            catch (Exception ex)
            {
                _logger.Write(Common.Interfaces.LogType.Error, ex.Message, ex, true);
            }
            finally
            {
                // Re-arms the timer even after an exception; without this the watchdog would stop
                // after its first failure. A pass that ends after Stop leaves it stopped.
                if (!_isStopped)
                {
                    watchdog.Start();
                }
            }
        }

        public override void Start()
        {
            // Process-wide setting for HTTP connections per endpoint, applied before any listener
            // opens a request.
            ServicePointManager.DefaultConnectionLimit = defaultConnectionLimit;

            try
            {
                foreach (var accessPoint in _accessPoints.Keys)
                {
                    // A surrogate address is logged and gets no connections, so the watchdog never
                    // reports this point.
                    if (_accessPoints[accessPoint].IsSurrogateNwIp)
                    {
                        _logger.LogAccessPoint(NLog.LogLevel.Error, accessPoint, "NetWiegand not specified in configuration", null, true);
                    }
                    else if (!string.IsNullOrEmpty(_accessPoints[accessPoint].WiegandInIP))
                    {
                        // The Wiegand input number is appended to "/wiegand" and the URL ends in
                        // "?in"; for example, number 1 gives a path of "/wiegand1?in".
                        var wiegandInUrl = $"http://{_accessPoints[accessPoint].WiegandInIP}/wiegand{_accessPoints[accessPoint].WiegandInNum}?in";
                        var doorSensorUrl = $"http://{_accessPoints[accessPoint].DoorSensorIP}/in{_accessPoints[accessPoint].DoorSensorChannel}{_accessPoints[accessPoint].DoorSensorPort}";
                        var ledDimChannel = _accessPoints[accessPoint].LedAccessChannel;

                        // In two-camera mode the access-granted input is always read from channel
                        // "1", whatever the configured channel is.
                        if (_accessPoints[accessPoint].RecognitionMode == RecognitionMode.TwoCameras)
                        {
                            ledDimChannel = "1";
                        }

                        var accessGrantedUrl = $"http://{_accessPoints[accessPoint].LedAccessIP}/in{ledDimChannel}{_accessPoints[accessPoint].LedAccessPort}";
                        // The gateway input uses the fixed path "in0A" on the same host as the
                        // access-granted input.
                        var accessGrantedGatewayUrl = $"http://{_accessPoints[accessPoint].LedAccessIP}/in0A";

                        var connections = new List<ListenerConnectionBase>
                        {
                            new AccessGrantedConnection(
                                _logger,
                                accessGrantedUrl,
                                _accessPoints[accessPoint],
                                messageWaitingTimeSeconds),

                            new AccessGrantedGatewayConnection(
                                _logger,
                                accessGrantedGatewayUrl,
                                _accessPoints[accessPoint],
                                messageWaitingTimeSeconds),

                            new WiegandInConnection(
                                _logger,
                                wiegandInUrl,
                                _accessPoints[accessPoint],
                                messageWaitingTimeSeconds),

                            new DoorSensorConnection(
                                _logger,
                                doorSensorUrl,
                                _accessPoints[accessPoint],
                                messageWaitingTimeSeconds),
                        };

                        _connections.Add(accessPoint, connections);
                    }
                }

                // The flag is cleared before the timer starts, so the first pass re-arms it.
                _isStopped = false;
                watchdog.Start();
            }
            catch (Exception ex)
            {
                _logger.Write(Common.Interfaces.LogType.Error, ex.Message, ex, true);
            }
        }

        public override void Stop()
        {
            try
            {
                // The flag is set first, so a pass already running finds it in its finally block
                // and does not re-arm.
                _isStopped = true;
                watchdog.Stop();

                foreach (var accessPointConnections in _connections)
                {
                    foreach(var connection in accessPointConnections.Value)
                    {
                        // Not awaited, so the stops run concurrently and their exceptions do not
                        // reach this catch.
                        connection?.StopAsync();
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.Write(Common.Interfaces.LogType.Error, ex.Message, ex, true);
            }
        }
    }
}
