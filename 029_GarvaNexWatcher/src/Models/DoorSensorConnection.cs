/*
 * Listens on a door sensor port for an access point and forwards each non-empty message as an
 * on/off door sensor event. Starting creates a new cancellation source each time and hands
 * ListenerTasksService the callback and setters for the base class's state and timing fields.
 * Stopping cancels through that source.
 */
namespace GarvaNex.Watcher.Models;

using System.Threading;
using System.Threading.Tasks;
using Common.Constants;
using Common.Services;
using Services;

public class DoorSensorConnection : ListenerConnectionBase
{
    private CancellationTokenSource? _cancellation;

    public DoorSensorConnection(Logger logger, string doorSensorPortUrl,
        AccessPoint accessPoint, int messageWaitingTimeSeconds) : base(logger, accessPoint, messageWaitingTimeSeconds)
    {
        _parameters.PortUrl = doorSensorPortUrl;
        _parameters.MessageWaitingTimeSeconds = messageWaitingTimeSeconds;
        // Enabled only when the recognition settings use the door contact, either to finish a
        // session or to hold one.
        _isEnabled = accessPoint.RecognitionSettings.FinishSessionByDoorContact || accessPoint.RecognitionSettings.HoldByDoorContact;
    }

    public override async Task StartAsync()
    {
        _cancellation?.Dispose();
        _cancellation = new CancellationTokenSource();
        ResetTime();

        await ListenerTasksService.StartListenerTaskAsync(
            _logger, _parameters, DoorSensorListener,
            nameof(DoorSensorListener),
            v => _isStarted = v, v => _isEnabled = v,
            v => _requestLastTime = v, v => _lastMessageTime = v,
            StopAsync,
            _cancellation.Token);
    }

    private void DoorSensorListener(string message, string accessPointName)
    {
        if (!string.IsNullOrEmpty(message))
        {
            // Any non-empty message other than the input B active level counts as Off, so an
            // unexpected value reports the sensor as not activated.
            var sensorEvent = new SensorEventArgs { AccessPointName = accessPointName, SensorActivated = message == _activeLevelForInB };
            _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPointName, $"Door sensor received ({(sensorEvent.SensorActivated ? "On" : "Off")})");

            NetwiegandReceiver.SendDoorSensorEvent(sensorEvent);
        }
    }

    public override async Task StopAsync()
    {
        await ListenerTasksService.StopListenerTaskAsync(_logger, _parameters, nameof(DoorSensorListener),
            v => _isStarted = v,
            _cancellation);
    }

    public override bool ShouldStart() => !IsStarted;
}
