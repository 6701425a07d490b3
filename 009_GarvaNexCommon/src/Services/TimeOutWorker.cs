using GarvaNex.Common.Constants;

namespace GarvaNex.Common.Services;

/// <summary>
/// Waits, on the thread that runs Start, until timeoutMs after start, then raises the access
/// granted timeout of the access point, unless Stop came first.
/// </summary>
public class TimeOutWorker
{
    public delegate void TimeOutEventHandler(AccessPoint accessPoint);

    public static event TimeOutEventHandler? OnAccessGrantedTimeOut;
    public static event TimeOutEventHandler? OnAccessGrantedGatewayTimeOut;

    private readonly AccessPoint _accessPoint;
    private readonly DateTime _start;
    private readonly int _timeoutMs;
    private readonly bool _isGateway;
    private readonly ManualResetEventSlim _stopped = new();

    public TimeOutWorker(AccessPoint accessPoint, DateTime start, int timeoutMs, bool isGateway)
    {
        _accessPoint = accessPoint;
        _start = start;
        _timeoutMs = timeoutMs;
        _isGateway = isGateway;
    }

    public void Start()
    {
        var wait = _start.AddMilliseconds(_timeoutMs) - DateTime.Now;
        if (_stopped.Wait(wait > TimeSpan.Zero ? wait : TimeSpan.Zero))
        {
            return;
        }
        if (_isGateway)
        {
            OnAccessGrantedGatewayTimeOut?.Invoke(_accessPoint);
        }
        else
        {
            OnAccessGrantedTimeOut?.Invoke(_accessPoint);
        }
    }

    public void Stop()
    {
        _stopped.Set();
    }
}
