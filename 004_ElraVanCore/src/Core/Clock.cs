using System.Globalization;

namespace ElraVan.Core;

/// <summary>
/// Times are stored as local text "yyyy-MM-dd HH:mm:ss", so the first ten characters are the day.
/// </summary>
public static class Clock
{
    const string Full = "yyyy-MM-dd HH:mm:ss", DayFormat = "yyyy-MM-dd";

    public static string Now() => DateTime.Now.ToString(Full, CultureInfo.InvariantCulture);
    public static string Day(DateTime d) => d.ToString(DayFormat, CultureInfo.InvariantCulture);
    public static string DayStart(DateTime d) => Day(d) + " 00:00:00";
    public static string DayEnd(DateTime d) => Day(d) + " 23:59:59";

    public static DateTime Parse(string s)
    {
        s = (s ?? "").Trim();
        if (DateTime.TryParseExact(s, new[] { Full, DayFormat, "yyyy-MM-dd HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
            return d;
        return DateTime.Parse(s, CultureInfo.InvariantCulture);
    }
}
