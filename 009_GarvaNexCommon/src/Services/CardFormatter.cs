namespace GarvaNex.Common.Services;

/// <summary>
/// Card codes are strings of '0' and '1', one character a bit, laid out by a format mask of the
/// same length: 'f' facility bits, 'n' card number bits (most significant first), 'p' parity bits
/// (the first one even parity over the first half of the other bits, the last one odd parity over
/// the second half, as in Wiegand 26); any other mask character is copied as it is.
/// </summary>
public static class CardFormatter
{
    public static string Encode(long cardNumber, string format, long facility = 0, bool parity = true, bool variableLength = false, bool reverseBytes = false)
    {
        var numberBits = format.Count(c => c == 'n');
        if (reverseBytes)
        {
            var bytes = BitConverter.GetBytes(cardNumber).Take((numberBits + 7) / 8).Reverse().ToArray();
            cardNumber = BitConverter.ToInt64(bytes.Concat(new byte[8 - bytes.Length]).ToArray());
        }
        if (variableLength)
        {
            // The number field grows to the bits the number needs.
            var needed = Convert.ToString(cardNumber, 2).Length;
            var index = format.IndexOf('n');
            if (needed > numberBits && index >= 0)
            {
                format = format.Insert(index, new string('n', needed - numberBits));
            }
        }
        var number = Convert.ToString(cardNumber, 2).PadLeft(64, '0');
        var fac = Convert.ToString(facility, 2).PadLeft(64, '0');
        var n = format.Count(c => c == 'n');
        var f = format.Count(c => c == 'f');
        var result = format.ToCharArray();
        for (int i = 0; i < result.Length; i++)
        {
            switch (result[i])
            {
                case 'n':
                    result[i] = number[64 - n--];
                    break;
                case 'f':
                    result[i] = fac[64 - f--];
                    break;
                case 'p':
                    result[i] = '0';
                    break;
            }
        }
        if (parity)
        {
            SetParity(result, format);
        }
        return new string(result);
    }

    /// <summary>
    /// Reads cardCode by the first of inputFormats (separated by ',' or ';') of its length and
    /// writes its facility and number in targetFormat; empty when no format fits.
    /// </summary>
    public static string Decode(string cardCode, string inputFormats, string targetFormat)
    {
        var format = inputFormats.Split(',', ';').Select(i => i.Trim()).FirstOrDefault(i => i.Length == cardCode.Length);
        if (format == null || cardCode.Any(c => c != '0' && c != '1'))
        {
            return string.Empty;
        }
        var number = string.Concat(cardCode.Where((c, i) => format[i] == 'n'));
        var facility = string.Concat(cardCode.Where((c, i) => format[i] == 'f'));
        return Encode(number.Length > 0 ? Convert.ToInt64(number, 2) : 0, targetFormat,
            facility.Length > 0 ? Convert.ToInt64(facility, 2) : 0, false);
    }

    private static void SetParity(char[] code, string format)
    {
        var first = format.IndexOf('p');
        var last = format.LastIndexOf('p');
        var data = Enumerable.Range(0, code.Length).Where(i => format[i] != 'p').ToList();
        if (first < 0)
        {
            return;
        }
        var half = data.Count / 2;
        var ones = data.Take(last > first ? (data.Count + 1) / 2 : data.Count).Count(i => code[i] == '1');
        code[first] = ones % 2 == 1 ? '1' : '0';
        if (last > first)
        {
            ones = data.Skip(data.Count - half).Count(i => code[i] == '1');
            code[last] = ones % 2 == 0 ? '1' : '0';
        }
    }
}
