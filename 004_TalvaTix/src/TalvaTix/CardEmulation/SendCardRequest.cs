namespace TalvaTix.CardEmulation;

/// <summary>
/// Body of the send-card command; property names are the wire names.
/// </summary>
public class SendCardRequest
{
    public int u32Door { get; set; }

    public byte[] card { get; set; } = [];

    public int u8BitCount { get; set; }
}
