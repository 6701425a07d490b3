using GarvaNex.Common.Interfaces;

namespace GarvaNex.RecognitionTest.Models;

/// <summary>
/// One row of the event grid: the shown fields of a recognition event and the event itself, which
/// VerifyPerson is given.
/// </summary>
public class EventLog
{
    public DateTime EventTime { get; set; }
    public string? CameraName { get; set; }
    public string? PersonName { get; set; }
    public double Score { get; set; }
    public string? CameraId { get; set; }
    public string? PersonId { get; set; }
    public string? PersonFaceId { get; set; }
    public string? DetectedFaceId { get; set; }
    public string? EventId { get; set; }
    public RecognitionEventData EventData { get; set; } = new();
}
