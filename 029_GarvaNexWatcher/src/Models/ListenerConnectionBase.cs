/*
 * Holds the state and liveness timing shared by the listener connections of one access point. The
 * constructor copies the access point's name and mode into a NetWiegandParameters object, and
 * copies its timeout and card formats into readonly fields. Subclasses add the port URL to those
 * parameters and pass them to the listener service. Liveness rests on _lastMessageTime: ResetTime
 * stamps it, and CheckConnection compares the elapsed seconds with a limit. Subclasses supply
 * ShouldStart, StartAsync and StopAsync, which the watchdog uses to restart stale connections.
 */
namespace GarvaNex.Watcher.Models;

using System;
using System.Threading.Tasks;
using Common.Constants;
using Common.Services;

/// <summary>
/// Parameter bag handed to the listener service; its strings start empty rather than null.
/// </summary>
public class NetWiegandParameters
{
    public string AccessPointName { get; set; } = string.Empty;
    public string PortUrl { get; set; } = string.Empty;
    public RecognitionMode RecognitionMode { get; set; }
    public int MessageWaitingTimeSeconds { get; set; }

    public NetWiegandParameters() { }
}

public abstract class ListenerConnectionBase
{
    protected readonly Logger _logger;
    protected readonly NetWiegandParameters _parameters;
    protected readonly AccessPoint _accessPoint;
    protected readonly int _requestTimeoutMs;

    protected readonly string _wiegandInputFormats;
    protected readonly string _wiegandTargetFormat;

    protected readonly int _reconnectIntervalMs = 10 * 1000;
    /// <summary>
    /// Incoming input messages are compared with these strings; "1" is the active level.
    /// </summary>
    protected readonly string _activeLevelForInA = "1";
    protected readonly string _activeLevelForInB = "1";

    /// <summary>
    /// The watchdog passes its own limit to CheckConnection, not this field.
    /// </summary>
    public int MessageWaitingTimeSeconds;

    protected DateTime _lastMessageTime;
    /// <summary>
    /// Starts at MinValue and is written through the setter a subclass gives the listener service.
    /// </summary>
    public DateTime _requestLastTime = DateTime.MinValue;

    protected bool _isStarted;
    protected bool _isEnabled;

    public string AccessPointName => _parameters.AccessPointName;
    public RecognitionMode RecognitionMode => _parameters.RecognitionMode;
    
    protected bool IsEnabled => _isEnabled;
    protected bool IsStarted => _isStarted;

    public ListenerConnectionBase(Logger logger, AccessPoint accessPoint, int messageWaitingTimeSeconds)
    {
        _logger = logger;
        _accessPoint = accessPoint;
        _parameters = new NetWiegandParameters { RecognitionMode = accessPoint.RecognitionMode, AccessPointName = accessPoint.Name };

        MessageWaitingTimeSeconds = messageWaitingTimeSeconds;

        _requestTimeoutMs = accessPoint.RecognitionSettings.RequestTimeoutMs;

        _wiegandInputFormats = accessPoint.RecognitionSettings.InputCardFormats;
        _wiegandTargetFormat = accessPoint.RecognitionSettings.InputCardTargetFormat;
    }

    /// <summary>
    /// With a 12 s limit, a last message 10 s ago gives true and one 13 s ago gives false; exactly
    /// 12 s still counts as connected. Before the first ResetTime the time is default(DateTime), so
    /// the result is false.
    /// </summary>
    public bool CheckConnection(double messageWaitingTime) => (DateTime.Now - _lastMessageTime).TotalSeconds <= messageWaitingTime;

    public void ResetTime()
    {
        _lastMessageTime = DateTime.Now;
    }

    public abstract bool ShouldStart();

    public abstract Task StartAsync();
    public abstract Task StopAsync();
}
