/*
 * Maps a controller metrics JSON payload onto typed properties through Newtonsoft.Json. Each
 * property binds by its JsonProperty wire name, not its C# name. The root type holds flat
 * counters, voltages, temperatures and error fields. It also nests license limits, an RS485 mode
 * and two firmware descriptors, built from the smaller types further down. Wire names carry a
 * width prefix such as u8, u16, u32, u64 or n16. Every numeric property uses a .NET type of the
 * same size or wider, so any value in the prefixed range deserializes without overflow.
 */
using Newtonsoft.Json;

namespace TalvaTix.CardEmulation.Dto;

/// <summary>
/// Root response object; nested members stay null when their keys are absent from the JSON, since
/// Newtonsoft leaves unmatched properties at their defaults.
/// </summary>
public class GetControllerMetricsResponseDto
{
    [JsonProperty("u32SystemNumber")]
    public uint SystemNumber { get; set; }

    [JsonProperty("u32DeviceNumber")]
    public uint DeviceNumber { get; set; }

    [JsonProperty("u32SerialNumber")]
    public uint SerialNumber { get; set; }

    /// <summary>
    /// The u16 wire field is held in a 32-bit uint, as are the other u16 fields below.
    /// </summary>
    [JsonProperty("u16DeviceType")]
    public uint DeviceType { get; set; }

    /// <summary>
    /// The u8 wire field is held in a 16-bit ushort; FW_subVer follows the same pattern.
    /// </summary>
    [JsonProperty("u8FW_ver")]
    public ushort FW_ver { get; set; }

    [JsonProperty("u8FW_subVer")]
    public ushort FW_subVer { get; set; }

    [JsonProperty("u16PageSize")]
    public uint PageSize { get; set; }

    [JsonProperty("u16FlashSize")]
    public uint FlashSize { get; set; }

    [JsonProperty("u16RamSize")]
    public uint RamSize { get; set; }

    [JsonProperty("u16NRamSize")]
    public uint NRamSize { get; set; }

    [JsonProperty("u16InputCount")]
    public uint InputCount { get; set; }

    [JsonProperty("u16OutputCount")]
    public uint OutputCount { get; set; }

    [JsonProperty("u16V_suppl")]
    public uint V_suppl { get; set; }

    [JsonProperty("u16V_ext1")]
    public uint V_ext1 { get; set; }

    [JsonProperty("u16V_ext2")]
    public uint V_ext2 { get; set; }

    [JsonProperty("u16V_ext3")]
    public uint V_ext3 { get; set; }

    [JsonProperty("u16V_5")]
    public uint V_5 { get; set; }

    [JsonProperty("u16V_akk")]
    public uint V_akk { get; set; }

    [JsonProperty("u16I_suppl")]
    public uint I_suppl { get; set; }

    [JsonProperty("u16R_akk")]
    public uint R_akk { get; set; }

    /// <summary>
    /// Signed as the n16 wire name says, so a reading below zero is held.
    /// </summary>
    [JsonProperty("n16Temperature1")]
    public short Temperature1 { get; set; }

    /// <summary>
    /// Signed like Temperature1, per its n16 wire name.
    /// </summary>
    [JsonProperty("n16Temperature2")]
    public short Temperature2 { get; set; }

    [JsonProperty("u16V_10")]
    public uint V_10 { get; set; }

    [JsonProperty("u16V_3")]
    public uint V_3 { get; set; }

    [JsonProperty("u32ErrorCode")]
    public uint ErrorCode { get; set; }

    [JsonProperty("u16ReaderActivity")]
    public uint ReaderActivity { get; set; }

    /// <summary>
    /// Input activity arrives as two separate fields for inputs 0–15 and 16–31; they are read
    /// independently and not combined here.
    /// </summary>
    [JsonProperty("u16InputActivity_0_15")]
    public uint InputActivity_0_15 { get; set; }

    [JsonProperty("u16InputActivity_16_31")]
    public uint InputActivity_16_31 { get; set; }

    [JsonProperty("u16RS485Error")]
    public uint RS485Error { get; set; }

    /// <summary>
    /// The only 64-bit field, matching its u64 wire prefix.
    /// </summary>
    [JsonProperty("u64WiegandError")]
    public ulong WiegandError { get; set; }

    [JsonProperty("u32SecurityCode")]
    public uint SecurityCode { get; set; }

    [JsonProperty("u16Reset_powerUpCount")]
    public uint Reset_powerUpCount { get; set; }

    [JsonProperty("u16Reset_BODCount")]
    public uint Reset_BODCount { get; set; }

    [JsonProperty("u16Reset_WDCount")]
    public uint Reset_WDCount { get; set; }

    [JsonProperty("u16V_x_2")]
    public uint V_x_2 { get; set; }

    [JsonProperty("u16V_x_3")]
    public uint V_x_3 { get; set; }

    [JsonProperty("u16InitIndex")]
    public uint InitIndex { get; set; }

    [JsonProperty("u16ConnectedDeviceIndex_left")]
    public uint ConnectedDeviceIndex_left { get; set; }

    [JsonProperty("u16ConnectedDeviceIndex_right")]
    public uint ConnectedDeviceIndex_right { get; set; }

    [JsonProperty("u16ConnectedDeviceIndex_direct")]
    public uint ConnectedDeviceIndex_direct { get; set; }

    [JsonProperty("u16PagesUsed")]
    public uint PagesUsed { get; set; }

    [JsonProperty("u16PagesTotal")]
    public uint PagesTotal { get; set; }

    [JsonProperty("u32FlashRewriteMaxCount")]
    public uint FlashRewriteMaxCount { get; set; }

    /// <summary>
    /// Plain string, so it is null if the key is missing and not an empty string.
    /// </summary>
    [JsonProperty("strFullName")]
    public string FullName { get; set; }

    /// <summary>
    /// Deserialized from a nested JSON object into ControllerLicenseLimitsDto.
    /// </summary>
    [JsonProperty("licenseLimits")]
    public ControllerLicenseLimitsDto LicenseLimits { get; set; }

    [JsonProperty("rs485Mode")]
    public ControllerRs485ModeDto RS485Mode { get; set; }

    /// <summary>
    /// CurrentFW and RequiredFW share ControllerFirmwareDto, so both carry Major, Minor and Full.
    /// </summary>
    [JsonProperty("currentFW")]
    public ControllerFirmwareDto CurrentFW { get; set; }

    [JsonProperty("requiredFW")]
    public ControllerFirmwareDto RequiredFW { get; set; }
}

/// <summary>
/// License limits also carry their own currentFW and requiredFW keys, deserialized apart from the
/// root's same-named properties.
/// </summary>
public class ControllerLicenseLimitsDto
{
    [JsonProperty("cards")]
    public uint Cards { get; set; }

    [JsonProperty("readers")]
    public uint Readers { get; set; }

    [JsonProperty("macro")]
    public uint Macro { get; set; }

    [JsonProperty("kg_keys")]
    public uint Kg_keys { get; set; }

    /// <summary>
    /// The wire name 485exts begins with a digit and cannot be a C# identifier, so the JsonProperty
    /// attribute maps it to RS485exts.
    /// </summary>
    [JsonProperty("485exts")]
    public uint RS485exts { get; set; }

    [JsonProperty("currentFW")]
    public ControllerFirmwareDto CurrentFW { get; set; }

    [JsonProperty("requiredFW")]
    public ControllerFirmwareDto RequiredFW { get; set; }
}

public class ControllerRs485ModeDto
{
    [JsonProperty("u32RS485_Mode")]
    public uint RS485_Mode { get; set; }
}

/// <summary>
/// Major and Minor come from u8 wire fields but are held as signed 16-bit shorts; Full holds the
/// version as a string.
/// </summary>
public class ControllerFirmwareDto
{
    [JsonProperty("u8Major")]
    public short Major { get; set; }

    [JsonProperty("u8Minor")]
    public short Minor { get; set; }

    [JsonProperty("strFull")]
    public string Full { get; set; }
}
