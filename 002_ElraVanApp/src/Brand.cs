/*
 * Builds the branded parts of the interface and the image helpers behind the shop logo. The logo
 * is kept in settings as base64 image bytes under LogoKey. MarketLogo decodes it once and caches
 * it. SetMarketLogo writes a new value, clears that cache and raises LogoChanged, and ApplyLogo
 * then reruns its setter for each Image it was given. ToPng and ToThumb shrink a chosen image file
 * before it is stored, and FromBytes turns stored bytes back into a frozen bitmap. The file also
 * holds the one-way converters used by bindings, and SdWindow, the base window whose background,
 * text colour, flow direction and title bar follow the current theme and language.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElraVan.Core;
using ElraVan.Core.Services;

namespace ElraVan.App;

/// <summary>Vendor details, the copyright line and the market logo.</summary>
public static class Brand
{
    public const string Website = "https://www.vendor.example";
    public const string WebsiteText = "www.vendor.example";
    public const string Phone = "0700 000 0000";
    public const string LogoKey = "market_logo";

    /// <summary>
    /// Cached logo. When _loaded is true, a null _logo means either no logo is set or the stored
    /// one failed to decode.
    /// </summary>
    static ImageSource? _logo;
    static bool _loaded;

    public static void OpenWebsite()
    {
        // UseShellExecute passes the address to the shell, which opens it in the default browser.
        // Any failure is ignored.
        try { Process.Start(new ProcessStartInfo(Website) { UseShellExecute = true }); }
        catch { }
    }

    public static TextBlock Copyright(double size = 11.5)
    {
        var text = new TextBlock
        {
            FontSize = size,
            HorizontalAlignment = HorizontalAlignment.Center,
            FlowDirection = FlowDirection.LeftToRight,
            TextAlignment = TextAlignment.Center
        };
        // Resource references are used instead of fixed brushes so the colours follow a theme
        // switch, which replaces the merged dictionary.
        text.SetResourceReference(TextBlock.ForegroundProperty, "Muted");
        text.Inlines.Add(new Run("© " + DateTime.Now.Year + " "));
        var link = new Hyperlink(new Run("ElraVan"))
        {
            NavigateUri = new Uri(Website),
            TextDecorations = null,
            FontWeight = FontWeights.SemiBold,
            ToolTip = WebsiteText
        };
        link.SetResourceReference(TextElement.ForegroundProperty, "Cyan");
        // OpenWebsite does the navigation and the event is marked handled, because a Hyperlink
        // outside a navigation host does not navigate on its own.
        link.RequestNavigate += (_, e) => { OpenWebsite(); e.Handled = true; };
        text.Inlines.Add(link);
        text.Inlines.Add(new Run(" · All rights reserved"));
        return text;
    }

    public static event Action? LogoChanged;

    /// <summary>The shop's own logo from settings, or null when none is set.</summary>
    public static ImageSource? MarketLogo
    {
        get
        {
            // Later reads return the cached result, including a cached null, until SetMarketLogo
            // clears _loaded.
            if (_loaded) return _logo;
            _loaded = true;
            try
            {
                var b64 = Settings.Get(LogoKey, "");
                // An empty setting means no logo. Bad base64 or undecodable image data goes to the
                // catch and leaves the logo null.
                if (!string.IsNullOrEmpty(b64)) _logo = FromBytes(Convert.FromBase64String(b64));
            }
            catch { _logo = null; }
            return _logo;
        }
    }

    public static BitmapImage? FromBytes(byte[]? data, int decodeWidth = 0)
    {
        // Null or empty data returns null, which MarketLogo passes on as no logo.
        if (data == null || data.Length == 0) return null;
        var bmp = new BitmapImage();
        bmp.BeginInit();
        // OnLoad decodes the whole stream during EndInit, so the MemoryStream is not read
        // afterwards. Freeze then makes the bitmap read-only and usable from any thread.
        bmp.CacheOption = BitmapCacheOption.OnLoad;
        // A positive decodeWidth decodes at that width, with the height scaled to keep the aspect
        // ratio. Zero keeps the full size.
        if (decodeWidth > 0) bmp.DecodePixelWidth = decodeWidth;
        bmp.StreamSource = new MemoryStream(data);
        bmp.EndInit();
        bmp.Freeze();
        return bmp;
    }

    /// <summary>Shows the market logo (or the theme's default logo) and keeps it current.</summary>
    public static void ApplyLogo(Image img)
    {
        void Set()
        {
            // A stored logo is assigned directly. Otherwise the image keeps a live reference to
            // the theme's LogoImage resource, so it changes with the theme.
            var logo = MarketLogo;
            if (logo != null) img.Source = logo;
            else img.SetResourceReference(Image.SourceProperty, "LogoImage");
        }
        Set();
        // Every call adds one more handler. Dispatcher.Invoke runs Set on the image's own thread,
        // whichever thread raised LogoChanged.
        LogoChanged += () => img.Dispatcher.Invoke(Set);
    }

    public static byte[] ToPng(string file, int max = 512)
    {
        var bmp = new BitmapImage();
        bmp.BeginInit();
        bmp.CacheOption = BitmapCacheOption.OnLoad;
        bmp.UriSource = new Uri(file);
        bmp.EndInit();
        // The longer side is fitted to max and the image is never enlarged. A 2048×1024 file with
        // max 512 gives 512/2048 = 0.25 and a 512×256 result, while a 300×200 file gives scale 1
        // and is encoded at its own size.
        double scale = Math.Min(1, (double)max / Math.Max(bmp.PixelWidth, bmp.PixelHeight));
        BitmapSource src = scale < 1 ? new TransformedBitmap(bmp, new ScaleTransform(scale, scale)) : bmp;
        var enc = new PngBitmapEncoder();
        enc.Frames.Add(BitmapFrame.Create(src));
        using var ms = new MemoryStream();
        enc.Save(ms);
        return ms.ToArray();
    }

    /// <summary>A JPEG thumbnail on a white background, at most <paramref name="max"/> pixels wide or high.</summary>
    public static byte[] ToThumb(string file, int max = 320)
    {
        var bmp = new BitmapImage();
        bmp.BeginInit();
        bmp.CacheOption = BitmapCacheOption.OnLoad;
        bmp.UriSource = new Uri(file);
        bmp.EndInit();
        double scale = Math.Min(1, (double)max / Math.Max(bmp.PixelWidth, bmp.PixelHeight));
        BitmapSource src = scale < 1 ? new TransformedBitmap(bmp, new ScaleTransform(scale, scale)) : bmp;
        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            var rect = new Rect(0, 0, src.PixelWidth, src.PixelHeight);
            // JPEG has no transparency, so a white rectangle is drawn first and transparent parts
            // of the image come out white.
            dc.DrawRectangle(Brushes.White, null, rect);
            dc.DrawImage(src, rect);
        }
        // At 96 DPI one device-independent unit is one pixel, so the rectangle drawn above fills
        // this bitmap exactly.
        var rtb = new RenderTargetBitmap(src.PixelWidth, src.PixelHeight, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(visual);
        var enc = new JpegBitmapEncoder { QualityLevel = 82 };
        enc.Frames.Add(BitmapFrame.Create(rtb));
        using var ms = new MemoryStream();
        enc.Save(ms);
        return ms.ToArray();
    }

    public static void SetMarketLogo(byte[]? png)
    {
        // A null logo is stored as an empty string, which MarketLogo reads as no logo.
        Settings.Set(LogoKey, png == null ? "" : Convert.ToBase64String(png));
        // Clearing the cache makes the next MarketLogo read decode the new setting. LogoChanged
        // then lets every image passed to ApplyLogo refresh.
        _loaded = false;
        _logo = null;
        LogoChanged?.Invoke();
    }
}

/// <summary>Display formatting for UI only — never changes stored units.</summary>
public class MilliConverter : System.Windows.Data.IValueConverter
{
    public static readonly MilliConverter I = new();
    /// <summary>
    /// Only long values are formatted. Zero, and values of any other type, show as an empty string.
    /// </summary>
    public object Convert(object? v, Type t, object? p, System.Globalization.CultureInfo c)
        => v is long n ? (n == 0 ? "" : Fmt.Qty(n, false)) : "";
    public object ConvertBack(object? v, Type t, object? p, System.Globalization.CultureInfo c) => throw new NotSupportedException();
}

public class NegativeConverter : System.Windows.Data.IValueConverter
{
    public static readonly NegativeConverter I = new();
    /// <summary>
    /// True only for a negative int, long or double. Null and every other type give false.
    /// </summary>
    public object Convert(object? v, Type t, object? p, System.Globalization.CultureInfo c)
        => (v is int i ? i < 0 : v is long l ? l < 0 : v is double d && d < 0);
    public object ConvertBack(object? v, Type t, object? p, System.Globalization.CultureInfo c) => throw new NotSupportedException();
}

/// <summary>Maps a storage key (e.g. "takeaway") through prefixed Loc keys.</summary>
public class KeyConverter : System.Windows.Data.IValueConverter
{
    public static readonly KeyConverter Move = new("move.");
    public static readonly KeyConverter Pay = new("pay.");
    public static readonly KeyConverter Cash = new("cash.");
    public static readonly KeyConverter Role = new("role.");
    public static readonly KeyConverter Ledger = new("ledger.");
    public static readonly KeyConverter Expense = new("exp.");
    readonly string _prefix;
    public KeyConverter(string prefix) => _prefix = prefix;
    /// <summary>
    /// The bound value is appended to the prefix and looked up, so "takeaway" through Pay becomes
    /// the key "pay.takeaway". Null gives an empty string.
    /// </summary>
    public object Convert(object? v, Type t, object? p, System.Globalization.CultureInfo c)
        => v == null ? "" : Loc.T(_prefix + v);
    public object ConvertBack(object? v, Type t, object? p, System.Globalization.CultureInfo c) => throw new NotSupportedException();
}

/// <summary>
/// Display-only mapping of tagged notes to the active language: "@tag rest" shows
/// as the translated tag followed by the rest; anything without the tag passes
/// through untouched.
/// </summary>
public class NoteConverter : System.Windows.Data.IValueConverter
{
    public static readonly NoteConverter I = new();

    public static string Show(string? s)
    {
        // Null becomes an empty string, and text not starting with @ is returned unchanged.
        if (string.IsNullOrEmpty(s) || s[0] != '@') return s ?? "";
        int sp = s.IndexOf(' ');
        // The tag is the text between @ and the first space, or everything after @ when there is
        // no space. For "@refund 3 items", "refund" is looked up and its translation is followed
        // by " 3 items".
        string word = Loc.T(sp < 0 ? s[1..] : s.Substring(1, sp - 1));
        // Trim removes the space left when nothing follows the tag, as in "@refund ".
        return (word + (sp < 0 ? "" : " " + s[(sp + 1)..])).Trim();
    }

    public object Convert(object? v, Type t, object? p, System.Globalization.CultureInfo c)
        => Show(v as string);

    public object ConvertBack(object? v, Type t, object? p, System.Globalization.CultureInfo c) => throw new NotSupportedException();
}

/// <summary>Base window: themed background and right-to-left awareness.</summary>
public class SdWindow : Window
{
    public SdWindow()
    {
        SetResourceReference(BackgroundProperty, "Bg");
        SetResourceReference(ForegroundProperty, "Text");
        // Each window mirrors its layout when Loc.I.Flow changes with the language.
        SetBinding(FlowDirectionProperty, new System.Windows.Data.Binding("Flow") { Source = Loc.I });
        UseLayoutRounding = true;
        // The native handle exists only from SourceInitialized on. Before that, ApplyTitleBar
        // finds a zero handle and returns.
        SourceInitialized += (_, _) => ApplyTitleBar(this);
        // A missing or unreadable icon is ignored, and the window keeps the default icon.
        try { Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/Assets/app.ico")); } catch { }
    }

    /// <summary>
    /// Match the native title bar to the app theme. Windows 11 otherwise keeps the
    /// window system colour while the content uses our dark theme.
    /// </summary>
    public static void ApplyTitleBar(System.Windows.Window w)
    {
        try
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(w).Handle;
            if (hwnd == IntPtr.Zero) return;
            // Theme.Current is read at call time, and Theme.Apply calls this again for every open
            // window after a switch.
            int dark = Theme.Current == "dark" ? 1 : 0;
            DwmSetWindowAttribute(hwnd, 20, ref dark, 4);      // DWMWA_USE_IMMERSIVE_DARK_MODE
            int round = 2;                                      // DWMWCP_ROUND
            DwmSetWindowAttribute(hwnd, 33, ref round, 4);      // DWMWA_WINDOW_CORNER_PREFERENCE
        }
        catch { /* unsupported on older Windows */ }
    }

    [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

    /// <summary>The window to own the next dialog: the one with the user's
    /// attention, falling back to the main window.</summary>
    public static System.Windows.Window? ActiveOwner() =>
        System.Linq.Enumerable.FirstOrDefault(
            System.Linq.Enumerable.OfType<System.Windows.Window>(System.Windows.Application.Current.Windows),
            x => x.IsActive) ?? System.Windows.Application.Current.MainWindow;

    void OnTheme(object? sender, EventArgs e) => ApplyTitleBar(this);
}
