/*
 * Listens on a gateway port for an access point and turns a matching message into an
 * access-granted gateway event. StartAsync creates a fresh cancellation source and passes
 * ListenerTasksService the listener callback, plus setters for the base class's started, enabled
 * and timing fields. StopAsync cancels through that same source. The connection is enabled on
 * construction and starts only in gateway verification mode.
 */
namespace GarvaNex.Watcher.Models;

using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Constants;
using Common.Services;
using Services;

public class AccessGrantedGatewayConnection : ListenerConnectionBase
{
    private CancellationTokenSource? _cancellation;

    public AccessGrantedGatewayConnection(Logger logger, string accessGrantedGatewayPortUrl, AccessPoint accessPoint, int messageWaitingTimeSeconds)
        : base(logger, accessPoint, messageWaitingTimeSeconds)
    {
        _parameters.PortUrl = accessGrantedGatewayPortUrl;
        _parameters.MessageWaitingTimeSeconds = messageWaitingTimeSeconds;
        _isEnabled = true;
    }

    public override async Task StartAsync()
    {
        // The previous run's source is disposed before it is replaced, so each restart holds one
        // live source, and StopAsync cancels the newest token.
        _cancellation?.Dispose();
        _cancellation = new CancellationTokenSource();
        ResetTime();

        await ListenerTasksService.StartListenerTaskAsync(
            _logger, _parameters, AccessGrantedGatewayListener,
            nameof(AccessGrantedGatewayListener),
            v => _isStarted = v, v => _isEnabled = v,
            v => _requestLastTime = v, v => _lastMessageTime = v,
            StopAsync,
            _cancellation.Token);
    }

    private void AccessGrantedGatewayListener(string message, string accessPointName)
    {
        // Only a message equal to the configured active level for input A raises the event; any
        // other value is ignored without logging.
        if (message == _activeLevelForInA)
        {
            _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPointName, "Access granted gateway received");
            NetwiegandReceiver.SendAccessGrantedGatewayEvent(new SensorEventArgs { AccessPointName = accessPointName });
        }
    }

    public override async Task StopAsync()
    {
        await ListenerTasksService.StopListenerTaskAsync(_logger, _parameters, nameof(AccessGrantedGatewayListener), 
            v => _isStarted = v,
            _cancellation);
    }

    /// <summary>
    /// Only runs in gateway verification mode, and never twice while already started.
    /// </summary>
    public override bool ShouldStart() => RecognitionMode == RecognitionMode.VerificationGateway && !IsStarted;
}
