/*
 * Defines the recognition, bypass and access-granted modes, plus the argument types and delegate
 * used for sensor, card and watchdog notifications.
 */
namespace GarvaNex.Common.Constants;

/// <summary>
/// The members take the values 0 to 7 in the order listed, so reordering them changes any number
/// that has been stored or cast.
/// </summary>
public enum RecognitionMode
{
    VideoIn,
    Identification,
    IdentificationWithCard,
    Hybrid,
    VerificationCardAndFace,
    VerificationFaceAndCard,
    VerificationGateway,
    TwoCameras
}

public enum BypassMode
{
    Manual,
    Emergency,
    ByCard
}

public enum AccessGrantedType
{
    Face,
    Card,
    Person
}

public class SensorEventArgs
{
    public string AccessPointName { get; set; } = string.Empty;
    public bool SensorActivated { get; set; }
}

public class CardEventArgs
{
    public string AccessPointName { get; set; } = string.Empty;
    public string CardCode { get; set; } = string.Empty;
    public string CardNumber { get; set; } = string.Empty;
}

public class WatchDogEventArgs
{
    public string AccessPointName { get; set; } = string.Empty;
    public bool IsConnected { get; set; }
}

public delegate void WatchDogEventHandler(WatchDogEventArgs args);
