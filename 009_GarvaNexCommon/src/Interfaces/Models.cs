/*
 * Defines the data exchanged through the face recognition, data provider, ACS device, terminal and
 * display interfaces: recognition events, person records, change records, and connection and
 * monitoring notifications. Images cross these interfaces as SkiaSharp SKImage or SKBitmap. The
 * interfaces only declare members and the classes only hold values. PersonInfo hands its full-name
 * form to Functions.
 */
using GarvaNex.Common.Constants;
using SkiaSharp;

namespace GarvaNex.Common.Interfaces;

/// <summary>
/// A face event from a recognition server or a terminal: the detected face and the best match.
/// </summary>
public class RecognitionEventData
{
    public string? EventId { get; set; }
    public DateTime EventTime { get; set; }
    public string? CameraId { get; set; }
    public string? CameraName { get; set; }
    public string? DetectedFaceId { get; set; }
    public double DetectionScore { get; set; }
    public string? PersonId { get; set; }
    public string? PersonFaceId { get; set; }
    public string? PersonName { get; set; }
    public string? ExternalId { get; set; }
    public double Score { get; set; }
    public bool EventFromTerminal { get; set; }
}

/// <summary>
/// A person as the access-control database and face recognition know it.
/// </summary>
public class PersonInfo
{
    public string? AcsPersonId { get; set; }
    public string? FirstName { get; set; }
    public string? MiddleName { get; set; }
    public string? LastName { get; set; }
    public string? SSNO { get; set; }
    public string? Department { get; set; }
    public string? JobTitle { get; set; }
    public string? AdditionalData { get; set; }
    /// <summary>
    /// CardNumber and the two hex fields are separate strings; nothing here keeps them consistent
    /// with one another.
    /// </summary>
    public string? CardNumber { get; set; }
    public string? CardNumberHex { get; set; }
    public string? CardFacilityHex { get; set; }

    /// <summary>
    /// "Last First Middle (SSNO)", the form Functions.ParsePersonInfo reads back.
    /// </summary>
    public string GetFullName() => Functions.GetFullName(this, true);
}

public class ChangeInfo
{
    public string personId { get; set; } = string.Empty;
    public DateTime LastChanged { get; set; }
}

public class ConnectionStateEventData
{
    public bool IsConnect { get; set; }
}

/// <summary>
/// The handler returns a Task so it can be awaited. Invoking an event that has several subscribers
/// returns only the last handler's Task.
/// </summary>
public delegate Task ConnectionStateEventHandler(object sender, ConnectionStateEventData e);

/// <summary>
/// Has no properties; the event carries no data beyond the fact that it happened.
/// </summary>
public class LiftAllocationEventEventData
{
}

public class DisplayMonitoringEventArgs
{
    public string accessPointName { get; set; } = string.Empty;
    public bool isConnected { get; set; }
    public bool isStreaming { get; set; }
    public string message { get; set; } = string.Empty;
}

public delegate void DisplayMonitoringEventHandler(DisplayMonitoringEventArgs args);

public interface IFaceRecognition
{
    Task<string> CreatePerson(PersonInfo person, SKImage personPhoto);
    Task DeleteAllPersons();
    Task DeletePerson(string personId);
    Task<List<string>> GetAllPersonIds();
    Task<SKImage?> GetDetectedPhoto(string photoId);
    Task<PersonInfo?> GetPerson(string personId);
    Task<SKImage?> GetPersonPhoto(string personId);
    Task<long> GetPersonsCount();
    /// <summary>
    /// Returns null when there is no match. Otherwise the result holds the detected face and the
    /// best-matching person.
    /// </summary>
    Task<RecognitionEventData?> SearchFace(SKImage image, string camera);
    Task<bool> UpdatePerson(string personId, PersonInfo person, SKImage? personPhoto);
    /// <summary>
    /// Scores one known person against an event, whereas SearchFace looks up the best match for an
    /// image.
    /// </summary>
    Task<double> VerifyPerson(string personId, RecognitionEventData recognitionEvent);
}

public interface IDataProvider
{
    List<ChangeInfo> GetChanges(DateTime from, DateTime to);
    PersonInfo? GetPersonInfo(string personId);
    SKImage? GetPersonPhoto(string personId);
    /// <summary>
    /// The flag narrows the returned ids; which persons count as having cards is left to each
    /// implementation.
    /// </summary>
    List<string> GetAllPersonIds(bool replicateWithCardsOnly);
}

public interface IAcsDevice
{
    Task SendCardCode(string deviceIp, int deviceChannel, string cardCode, string accessPointName);
}

public interface IFaceTerminal
{
    Task<RecognitionEventData?> SearchFace(SKImage image, string terminalName);
}

public interface IDisplay
{
    /// <summary>
    /// The picture arrives as an SKBitmap, while GetScreenSize reports a System.Drawing.Size.
    /// </summary>
    Task ShowMessage(AccessPoint accessPoint, string messageText, PersonInfo? person, SKBitmap picture, bool isAccessGranted, int timeout);
    Task ClearScreen(AccessPoint accessPoint);
    System.Drawing.Size GetScreenSize();
}

public interface IDisplayMonitoring
{
    event DisplayMonitoringEventHandler OnMonitoringEvent;
    void Start();
    void Stop();
}
