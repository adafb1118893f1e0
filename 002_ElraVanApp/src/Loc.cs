using System.ComponentModel;
using System.Globalization;
using System.Windows;
using ElraVan.Core;

namespace ElraVan.App;

/// <summary>
/// The current language. XAML binds to Loc.I (indexer and Flow); code calls T and Cell. Changing the
/// language notifies every binding at once.
/// </summary>
public class Loc : INotifyPropertyChanged
{
    public static Loc I { get; } = new();

    /// <summary>"ku", "ar" or "en"; any other code (such as "ckb") is Kurdish, as in Strings.Get.</summary>
    public string Lang { get; private set; } = "ku";
    public FlowDirection Flow => Lang == "en" ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;
    public string this[string key] => Strings.Get(key, Lang);

    public event PropertyChangedEventHandler? PropertyChanged;

    public void SetLanguage(string code)
    {
        Lang = code is "ar" or "en" ? code : "ku";
        // An empty name refreshes every property, the indexer included.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }

    /// <summary>The text for key, with {0}… filled from args when there are any.</summary>
    public static string T(string key, params object?[] args)
    {
        var s = Strings.Get(key, I.Lang);
        return args.Length == 0 ? s : string.Format(CultureInfo.InvariantCulture, s, args);
    }

    /// <summary>A report cell as text: "@key" is translated, numbers are grouped, null is blank.</summary>
    public static string Cell(object? v) => v switch
    {
        null => "",
        string s => s.StartsWith('@') ? T(s[1..]) : s,
        long l => Fmt.Money(l),
        int i => Fmt.Money(i),
        double d => d % 1 == 0 ? Fmt.Money(d) : d.ToString("#,0.###", CultureInfo.InvariantCulture),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture) ?? ""
    };
}
