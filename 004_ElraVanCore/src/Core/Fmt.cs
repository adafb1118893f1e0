using System.Globalization;

namespace ElraVan.Core;

/// <summary>
/// Number formats. Money is whole currency units in a long; quantities are thousandths
/// (1000 = one piece or one kg).
/// </summary>
public static class Fmt
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static string CurrencySymbol { get; set; } = "د.ع";

    /// <summary>Groups thousands: 1500 gives "1,500".</summary>
    public static string Money(long amount) => amount.ToString("#,0", Inv);
    public static string Money(double amount) => Money((long)Math.Round(amount, MidpointRounding.AwayFromZero));

    /// <summary>Money followed by the currency symbol.</summary>
    public static string MoneyC(long amount) => string.IsNullOrEmpty(CurrencySymbol) ? Money(amount) : Money(amount) + " " + CurrencySymbol;

    /// <summary>1500 gives "1.5"; a weighted quantity keeps three decimals, so 1250 gives "1.250".</summary>
    public static string Qty(long qty, bool weighted = false) => (qty / 1000m).ToString(weighted ? "0.000" : "0.###", Inv);

    /// <summary>price × qty / 1000, rounded half away from zero.</summary>
    public static long LineTotal(long unitPrice, long qtyMilli) =>
        (long)Math.Round((decimal)unitPrice * qtyMilli / 1000m, MidpointRounding.AwayFromZero);

    /// <summary>Arabic-Indic and Persian digits and separators become ASCII.</summary>
    public static string NormalizeDigits(string s)
    {
        if (string.IsNullOrEmpty(s)) return s ?? "";
        var a = s.ToCharArray();
        for (int i = 0; i < a.Length; i++)
        {
            char c = a[i];
            if (c >= '\u0660' && c <= '\u0669') a[i] = (char)('0' + c - '\u0660');
            else if (c >= '\u06F0' && c <= '\u06F9') a[i] = (char)('0' + c - '\u06F0');
            else if (c == '\u066B') a[i] = '.';
            else if (c == '\u066C' || c == '\u060C') a[i] = ',';
        }
        return new string(a);
    }

    /// <summary>Reads a number typed by a user: any digits, thousands commas and spaces allowed.</summary>
    public static bool TryParseNumber(string s, out double value)
    {
        var t = NormalizeDigits(s ?? "").Replace(",", "").Replace(" ", "").Replace("\u00A0", "").Trim();
        return double.TryParse(t, NumberStyles.Float, Inv, out value);
    }

    /// <summary>A typed amount in whole units; text that is not a number gives 0.</summary>
    public static long ParseMoney(string s) =>
        TryParseNumber(s, out var d) ? (long)Math.Round(d, MidpointRounding.AwayFromZero) : 0;

    /// <summary>1.5 gives 1500.</summary>
    public static long ToMilli(double value) => (long)Math.Round(value * 1000, MidpointRounding.AwayFromZero);
}
