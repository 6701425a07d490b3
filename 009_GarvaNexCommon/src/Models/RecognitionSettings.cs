/*
 * Holds the settings of one recognition mode group as a flat set of properties. Numbers default to
 * 0, flags to false and strings to empty, except AcsDeviceDll, which has a name as its default.
 */
namespace GarvaNex.Common.Models;

/// <summary>
/// The settings of one recognition mode group, read for each access point.
/// </summary>
public class RecognitionSettings
{
    /// <summary>
    /// Properties whose names end in Ms hold milliseconds as an int; an unset one stays 0.
    /// </summary>
    public int AccessGrantedTimeoutMs { get; set; }
    public string CardCodeMask { get; set; } = string.Empty;
    public bool DisplayAccessByCard { get; set; }
    public bool DisplayAccessByFace { get; set; }
    public bool DisplayAcsAccessResult { get; set; }
    public bool DisplayCardNotFound { get; set; }
    public bool DisplayFaceNotRecognized { get; set; }
    public int DisplayIntervalMs { get; set; }
    public int Facility { get; set; }
    public string FailedRecognitionCardNumber { get; set; } = string.Empty;
    public bool FinishSessionByDoorContact { get; set; }
    public bool ForwardReceivedCode { get; set; }
    public int GatewayVerificationTimeoutMs { get; set; }
    public bool HoldByDoorContact { get; set; }
    public string InputCardFormats { get; set; } = string.Empty;
    public string InputCardTargetFormat { get; set; } = string.Empty;
    public bool IntegrationByCardNumber { get; set; }
    public int KeyboardCodeLength { get; set; }
    public int KeyboardTimeoutMs { get; set; }
    public int LowSimilarity { get; set; }
    public bool ManualBypass { get; set; }
    public bool Parity { get; set; }
    public int PauseAfterRecognitionMs { get; set; }
    public int PreVerificationTimeoutMs { get; set; }
    /// <summary>
    /// This is a string, separate from the RecognitionMode enum on AccessPoint; nothing in this
    /// class converts one into the other.
    /// </summary>
    public string RecognitionMode { get; set; } = string.Empty;
    public int RelayDelayMs { get; set; }
    public bool RequestPhotoWhenCardPresented { get; set; }
    public int RequestTimeoutMs { get; set; }
    public bool ReverseCardCodeBytes { get; set; }
    /// <summary>
    /// Similarity and LowSimilarity are plain ints; no range, and no order between the two, is
    /// enforced here.
    /// </summary>
    public int Similarity { get; set; }
    public string TerminalDll { get; set; } = string.Empty;
    public bool UseRelay { get; set; }
    public bool UseWiegand { get; set; }
    public bool VariableLengthCardCode { get; set; }
    public int VerificationTimeoutMs { get; set; }
    public string VkvGreetingTemplateDataFileName { get; set; } = string.Empty;
    /// <summary>
    /// configAcsDeviceDll and AcsDeviceDll are separate properties; setting one leaves the other
    /// unchanged.
    /// </summary>
    public string configAcsDeviceDll { get; set; } = string.Empty;
    public string AcsDeviceDll { get; set; } = "NetwiegandDevice";
}
