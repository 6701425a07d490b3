/*
 * Holds one access point's configuration: its recognition mode and settings, and the addresses,
 * channels and ports of its terminal, Wiegand, relay, door sensor and LED devices. It also holds
 * the mutable state of the current session: timers, start times, hold and bypass flags, and the
 * last card, recognition event and person seen. The class has no logic of its own; the code that
 * runs a session reads and sets these properties.
 */
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;

namespace GarvaNex.Common.Constants;

/// <summary>
/// One access point: its devices, its recognition settings and the state of its current session.
/// </summary>
public class AccessPoint
{
    public string Name { get; set; } = string.Empty;
    public RecognitionMode RecognitionMode { get; set; }
    /// <summary>
    /// Never null by default: a new instance has zero numbers, false flags and empty strings.
    /// </summary>
    public RecognitionSettings RecognitionSettings { get; set; } = new();

    public string TerminalIP { get; set; } = string.Empty;
    public string TerminalToken { get; set; } = string.Empty;
    public bool IsExternalTerminal { get; set; }
    public string NetWiegandIP { get; set; } = string.Empty;
    public string NetWiegandChannel { get; set; } = string.Empty;
    public bool IsSurrogateNwIp { get; set; }
    public bool PortsEnable { get; set; }
    public string WiegandOutIP { get; set; } = string.Empty;
    public int WiegandOutNum { get; set; }
    public string WiegandInIP { get; set; } = string.Empty;
    public int WiegandInNum { get; set; }
    public string RelayIP { get; set; } = string.Empty;
    public int RelayNum { get; set; }
    public string DoorSensorIP { get; set; } = string.Empty;
    public string DoorSensorChannel { get; set; } = string.Empty;
    public string DoorSensorPort { get; set; } = string.Empty;
    public string LedAccessIP { get; set; } = string.Empty;
    public string LedAccessChannel { get; set; } = string.Empty;
    public string LedAccessPort { get; set; } = string.Empty;
    public string LedDenyIP { get; set; } = string.Empty;
    public string LedDenyChannel { get; set; } = string.Empty;
    public string LedDenyPort { get; set; } = string.Empty;

    public AccessGrantedType AccessGrantedType { get; set; }
    /// <summary>
    /// Both timers stay null until assigned, so check them before use.
    /// </summary>
    public TimeOutWorker? AccessGrantedTimeOutWorker { get; set; }
    public TimeOutWorker? AccessGrantedGatewayTimeOutWorker { get; set; }
    public DateTime CheckAccessGrantedStartTime { get; set; }
    public DateTime CheckAccessGrantedGatewayStartTime { get; set; }
    public DateTime CheckAccessDeniedGatewayStartTime { get; set; }
    public DateTime SessionStartTime { get; set; }
    public bool IsWaitingAccessGranted { get; set; }
    public bool IsVerificationAvailableForGate { get; set; }
    public bool IsHolded { get; set; }
    public DateTime LastHold { get; set; }
    public bool ManualBypassActivated { get; set; }

    /// <summary>
    /// Starts as an empty CardEventArgs rather than null, so its CardCode and CardNumber read as
    /// empty strings until a card event is stored.
    /// </summary>
    public CardEventArgs LastIdentificatorEvent { get; set; } = new();
    /// <summary>
    /// These last-seen values stay null until the first event, person, card or id is stored.
    /// </summary>
    public RecognitionEventData? LastRecognitionEvent { get; set; }
    public PersonInfo? LastPerson { get; set; }
    public string? LastSentCardCode { get; set; }
    public string? LastFRid { get; set; }
    public string? LastGrantedPersonId { get; set; }
    public string? LastDetectionPhotoId { get; set; }
    /// <summary>
    /// An unset DateTime is DateTime.MinValue, so a time difference taken against it comes out very
    /// large.
    /// </summary>
    public DateTime LastDetectionTime { get; set; }
    public DateTime LastDetectionTimeForGate { get; set; }
    public DateTime LastReaderEventTime { get; set; }
    public DateTime LastVerificationTime { get; set; }
    public DateTime LastKeyboardEventTime { get; set; }
}
