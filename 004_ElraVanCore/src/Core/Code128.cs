namespace ElraVan.Core;

/// <summary>
/// Code 128 as module widths: bar, space, bar… from the start symbol through the checksum symbol to
/// the stop symbol. Digit-only text uses set C (two digits a symbol, an odd last digit in set B);
/// other text uses set B (ASCII 32–126).
/// </summary>
public static class Code128
{
    // Symbol values 0–105 (six widths each, eleven modules); the stop symbol has seven widths.
    static readonly string[] Patterns =
    {
        "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
        "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
        "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
        "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
        "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
        "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
        "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
        "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
        "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
        "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
        "114131", "311141", "411131", "211412", "211214", "211232"
    };
    const string Stop = "2331112";
    const int CodeB = 100, StartB = 104, StartC = 105;

    public static List<int> Encode(string text)
    {
        text ??= "";
        var values = new List<int>();
        if (text.Length >= 2 && text.All(char.IsAsciiDigit))
        {
            values.Add(StartC);
            int i = 0;
            for (; i + 1 < text.Length; i += 2) values.Add((text[i] - '0') * 10 + text[i + 1] - '0');
            if (i < text.Length) { values.Add(CodeB); values.Add(text[i] - 32); }
        }
        else
        {
            values.Add(StartB);
            foreach (char ch in text)
            {
                if (ch < 32 || ch > 126) throw new ArgumentException("Code 128 set B has no character U+" + ((int)ch).ToString("X4"), nameof(text));
                values.Add(ch - 32);
            }
        }
        // The checksum is the start value plus each symbol's value times its position, modulo 103.
        int sum = values[0];
        for (int i = 1; i < values.Count; i++) sum += values[i] * i;
        values.Add(sum % 103);

        return values.SelectMany(v => Patterns[v]).Concat(Stop).Select(c => c - '0').ToList();
    }
}
