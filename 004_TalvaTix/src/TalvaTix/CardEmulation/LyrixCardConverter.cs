namespace TalvaTix.CardEmulation;

public static class LyrixCardConverter
{
    /// <summary>
    /// Packs a '0'/'1' card code into bytes, first bit in the high bit of the first byte; the last
    /// byte is padded with zero bits.
    /// </summary>
    public static byte[] CardCodeToBytes(string? cardCode)
    {
        if (string.IsNullOrEmpty(cardCode))
        {
            return [];
        }

        var bytes = new byte[(cardCode.Length + 7) / 8];
        for (var i = 0; i < cardCode.Length; i++)
        {
            if (cardCode[i] == '1')
            {
                bytes[i / 8] |= (byte)(0x80 >> (i % 8));
            }
        }
        return bytes;
    }
}
