/*
 * Reads and writes key-value settings in the settings table through an in-memory cache filled on
 * first use. Some keys are stored per terminal by appending @ and Shifts.Terminal. Reads try the
 * terminal key first and fall back to the shared key, while writes go to the terminal key.
 */
using System.Collections.Concurrent;
using ElraVan.Core.Data;

namespace ElraVan.Core.Services;

public static class Settings
{
    private static ConcurrentDictionary<string, string>? _cache;
    /// <summary>
    /// Loads the whole table on first use; Reload drops the cache so the next read queries the
    /// table again.
    /// </summary>
    private static ConcurrentDictionary<string, string> Cache => _cache ??= new(Db.Query<(string key, string value)>(
        "SELECT key, value FROM settings").Select(x => new KeyValuePair<string, string>(x.key, x.value)));

    // These keys are stored per terminal (key@terminal), all in the same database.
    private static readonly HashSet<string> PerPc = new()
    {
        Printer, PaperWidth, AutoPrint, LabelPrinter, LabelWidth, LabelHeight,
        LastSeen, Theme, "drawer_enabled", "drawer_auto", "drawer_pin", "drawer_printer", "pos_browser"
    };
    /// <summary>
    /// For example, printer on terminal T1 becomes printer@T1; other keys pass through unchanged.
    /// </summary>
    private static string Pc(string key) => PerPc.Contains(key) ? key + "@" + Shifts.Terminal : key;

    private static bool TryGet(string key, out string? v) =>
        Cache.TryGetValue(Pc(key), out v) || Cache.TryGetValue(key, out v);

    public static void Reload() => _cache = null;

    /// <summary>
    /// A stored null gives def.
    /// </summary>
    public static string Get(string key, string def = "") => TryGet(key, out var v) ? v ?? def : def;
    /// <summary>
    /// Only the exact string "1" reads as true; a missing key gives def.
    /// </summary>
    public static bool GetBool(string key, bool def = false) => TryGet(key, out var v) ? v == "1" : def;
    /// <summary>
    /// A missing or non-numeric value gives def.
    /// </summary>
    public static long GetLong(string key, long def = 0) => TryGet(key, out var v) && long.TryParse(v, out var n) ? n : def;

    public static void Set(string key, string value)
    {
        // A per-terminal key is written only for this terminal, leaving the shared row untouched.
        key = Pc(key);
        Db.Exec("INSERT INTO settings(key,value) VALUES(@key,@value) " +
                "ON CONFLICT(key) DO UPDATE SET value=excluded.value", new { key, value });
        // The cache is updated in place, so reads see the new value without Reload.
        Cache[key] = value;
    }
    public static void Set(string key, bool value) => Set(key, value ? "1" : "0");
    public static void Set(string key, long value) => Set(key, value.ToString());

    /// <summary>
    /// Keys for Get and Set; Printer, PaperWidth, AutoPrint, LabelPrinter, LabelWidth, LabelHeight,
    /// LastSeen and Theme are per terminal.
    /// </summary>
    public const string SetupDone = "setup_done";
    public const string MarketName = "market_name";
    public const string MarketAddress = "market_address";
    public const string MarketPhone = "market_phone";
    public const string Language = "language";
    public const string Theme = "theme";
    public const string Currency = "currency_symbol";
    public const string ReceiptFooter = "receipt_footer";
    public const string Printer = "printer";
    public const string PaperWidth = "paper_width";
    public const string AutoPrint = "auto_print";
    public const string ShowLogoOnReceipt = "receipt_logo";
    public const string AllowNegativeStock = "allow_negative_stock";
    public const string ScaleEnabled = "scale_enabled";
    public const string ScalePrefixes = "scale_prefixes";
    public const string ScaleMode = "scale_mode";
    public const string ExpiryWarnDays = "expiry_warn_days";
    public const string AutoBackup = "auto_backup";
    public const string BackupKeep = "backup_keep";
    public const string LastAutoBackup = "last_auto_backup";
    public const string LastSeen = "last_seen";
    public const string LabelPrinter = "label_printer";
    public const string LabelWidth = "label_width_mm";
    public const string LabelHeight = "label_height_mm";
    public const string TaxNumber = "tax_number";
    public const string ExtraBackupFolder = "extra_backup_folder";
}
