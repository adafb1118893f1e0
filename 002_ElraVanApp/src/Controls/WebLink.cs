/*
 * Links a tablet's browser to the program. Unless the database is remote, it starts the WebPos
 * server in the background. It shows each server address as a QR code and checks or adds a Windows
 * firewall rule through netsh. The port and enabled flag live in Settings. Card builds a panel
 * whose local Refresh redraws links and status from WebPos state, and whose Apply saves settings,
 * starts or stops the server, writes an audit entry, then calls Refresh.
 */
using System.Diagnostics;
using System.IO;
using System.Windows; using System.Windows.Controls; using System.Windows.Media; using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;
using ElraVan.Web;
using ZXing; using ZXing.Common; using ZXing.QrCode;

namespace ElraVan.App.Controls;

/// <summary>ربط الآيباد بالبرنامج.</summary>
public static class WebLink
{
    /// <summary>
    /// The stored long is clamped before the cast, so a saved 80 reads as 1024 and 70000 reads as
    /// 65535.
    /// </summary>
    public static int Port => (int)Math.Clamp(Settings.GetLong("web_port", 8090), 1024, 65535);
    public static bool Enabled => Settings.GetBool("web_enabled", true);

    /// <summary>يشغّل خادم الآيباد في الخلفية إن لم يكن العميل.</summary>
    public static void StartIfEnabled()
    {
        // Translate is set before the remote and enabled checks, so it is in place even if the
        // server is started later from the card.
        WebPos.Translate = (k, a) => Loc.T(k, a ?? Array.Empty<object>());
        if (Db.IsRemote || !Enabled) return;
        int port = Port;
        // The port is read on the calling thread, then the server starts on a pool thread so
        // startup does not block the UI.
        Task.Run(() => WebPos.Start(port));
    }

    public static BitmapSource Qr(string text, int px = 220)
    {
        // Width and height 0 make the writer return the matrix at its natural module size, with a
        // two-module margin included.
        var m = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 0, 0,
            new Dictionary<EncodeHintType, object> { [EncodeHintType.MARGIN] = 2, [EncodeHintType.ERROR_CORRECTION] = ZXing.QrCode.Internal.ErrorCorrectionLevel.M });
        // The scale is an integer, so the image can be smaller than px: a 25-module matrix with px
        // 220 gives scale 8 and a 200-pixel square. When n exceeds px, scale stays 1 and the image
        // is larger.
        int n = m.Width, scale = Math.Max(1, px / n), w = n * scale, stride = w * 4;
        var pixels = new byte[w * stride];
        for (int y = 0; y < w; y++)
            for (int x = 0; x < w; x++)
            {
                // Set modules become black and clear ones white; all three colour bytes match, so
                // BGRA order does not matter.
                byte c = m[x / scale, y / scale] ? (byte)0 : (byte)255;
                int i = y * stride + x * 4; pixels[i] = pixels[i + 1] = pixels[i + 2] = c; pixels[i + 3] = 255;
            }
        var bmp = BitmapSource.Create(w, w, 96, 96, PixelFormats.Bgra32, null, pixels, stride);
        // Freezing makes the bitmap immutable, so it can be used from any thread.
        bmp.Freeze();
        return bmp;
    }

    private const string RuleName = "ElraVan Supermarket (link)";
    private static string Exe => Environment.ProcessPath ?? Path.Combine(AppContext.BaseDirectory, "ElraVan.exe");

    /// <summary>هل مسموح بالوصول الخارجي عبر الجدار الناري؟
    /// نفحص **القاعدة** لا المنفذ.</summary>
    public static bool FirewallAllowed()
    {
        try
        {
            // Looks the rule up by name only; the ports inside the rule are not checked.
            var si = new ProcessStartInfo("netsh", $"advfirewall firewall show rule name=\"{RuleName}\"")
            { CreateNoWindow = true, UseShellExecute = false, RedirectStandardOutput = true };
            using var p = Process.Start(si)!;
            string outText = p.StandardOutput.ReadToEnd();
            // Output is read to the end before waiting. A timeout or any failure ends in the catch
            // and returns false.
            p.WaitForExit(5000);
            return p.ExitCode == 0 && outText.Contains(RuleName);
        }
        catch { return false; }
    }

    /// <summary>يفتح المنفذ في الجدار الناري (يطلب الأدمن مرة). يُعيد true عند النجاح.</summary>
    public static bool AllowInFirewall()
    {
        // The rule opens both the web port and the network port, which falls back to 47800 when
        // App.Net is null.
        var ports = $"{Port},{App.Net?.Port ?? 47800}";
        // The old rule is deleted first, with its output discarded, so repeated clicks never pile
        // up duplicates. "&" runs the add whether or not the delete succeeded, and the rule is
        // limited to this executable.
        string args = $"/c netsh advfirewall firewall delete rule name=\"{RuleName}\" >nul 2>&1 & " +
                      $"netsh advfirewall firewall add rule name=\"{RuleName}\" dir=in action=allow protocol=TCP localport={ports} program=\"{Exe}\" profile=private,public,domain enable=yes";
        try
        {
            // نُطلق cmd مُرتفعاً مرة واحدة؛ و Hidden كي لا يظهر نافذة سوداء.
            var si = new ProcessStartInfo("cmd.exe", args) { UseShellExecute = true, Verb = "runas", WindowStyle = ProcessWindowStyle.Hidden };
            // The runas verb shows the elevation prompt; cancelling it throws Win32Exception. The
            // elevated process's output can't be read, so success is judged by checking the rule
            // again after up to 15 seconds.
            using var p = Process.Start(si);
            p?.WaitForExit(15000);
            return FirewallAllowed();
        }
        catch (System.ComponentModel.Win32Exception) { return false; } // أُلغي في نافذة الصلاحيات
    }

    /// <summary>
    /// Builds the settings card; Refresh, Apply and the event handlers share these controls through
    /// closures.
    /// </summary>
    public static Border Card()
    {
        var list = new StackPanel();
        var status = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        var fw = new Button { Content = "🛡  " + Loc.T("web.firewall"), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 10, 0, 0) };
        var fwHint = new TextBlock { Text = Loc.T("web.firewall_hint"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) }.Muted();
        var port = new TextBox { Text = Port.ToString(), Width = 90, FlowDirection = FlowDirection.LeftToRight, HorizontalAlignment = HorizontalAlignment.Left };
        var enable = new CheckBox { Content = Loc.T("web.enable"), IsChecked = Enabled, Margin = new Thickness(0, 0, 0, 10) };

        void Refresh()
        {
            list.Children.Clear();
            // Priority: running, then a busy port, then stopped.
            status.Text = WebPos.Running ? Loc.T("web.running", WebPos.Connected) :
                          WebPos.LastError == "port" ? Loc.T("web.port_busy", Port) : Loc.T("web.stopped");
            status.SetResourceReference(TextBlock.ForegroundProperty, WebPos.Running ? "Success"
                              : WebPos.LastError != null ? "Danger" : "Muted");

            // When stopped, the link list stays empty and the firewall button keeps its previous
            // text.
            if (!WebPos.Running) return;
            var links = WebPos.Links(WebPos.Port);
            if (links.Count == 0)
            {
                list.Children.Add(new TextBlock { Text = Loc.T("web.no_network"), Foreground = (Brush)Application.Current.FindResource("Warning"), TextWrapping = TextWrapping.Wrap });
                return;
            }

            // At most three addresses are shown.
            foreach (var (url, name, wifi) in links.Take(3))
            {
                var row = new Grid { Margin = new Thickness(0, 0, 0, 10) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition());

                // The QR is built near 150 pixels and shown at 132 with nearest-neighbour scaling,
                // which keeps module edges sharp.
                var qr = new Image { Source = Qr(url, 150), Width = 132, Height = 132, Margin = new Thickness(0, 0, 14, 0) };
                RenderOptions.SetBitmapScalingMode(qr, BitmapScalingMode.NearestNeighbor);
                var qrWrap = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(10), Padding = new Thickness(6), Child = qr, Margin = new Thickness(0, 0, 14, 0), VerticalAlignment = VerticalAlignment.Top };
                // The white border now carries the spacing, so the image's own margin is reset.
                qr.Margin = new Thickness(0);

                var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                // The adapter name is appended only when it lacks "Wi-Fi" or "Ethernet". A cabled
                // adapter named "Local Area Connection" shows the cable label followed by " ·
                // Local Area Connection".
                stack.Children.Add(new TextBlock { Text = (wifi ? "📶 " + Loc.T("web.wifi") : "🔌 " + Loc.T("web.cable")) + (name.Contains("Wi-Fi", StringComparison.OrdinalIgnoreCase) || name.Contains("Ethernet", StringComparison.OrdinalIgnoreCase) ? "" : " · " + name), FontSize = 12 }.Muted());

                var urlBox = new TextBox { Text = url, IsReadOnly = true, FlowDirection = FlowDirection.LeftToRight, FontSize = 20, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 4, 0, 8) };
                urlBox.SetResourceReference(Control.ForegroundProperty, "Cyan");
                stack.Children.Add(urlBox);

                var buttonRow = new StackPanel { Orientation = Orientation.Horizontal };
                var copy = new Button { Content = "📋  " + Loc.T("web.copy"), Style = (Style)Application.Current.FindResource("Primary"), Margin = new Thickness(0, 0, 8, 0) };
                // A clipboard failure is swallowed, but the toast still appears.
                copy.Click += (_, _) => { try { Clipboard.SetText(url); } catch { } Ui.Toast(Loc.T("web.copied", url), true); };
                var open = new Button { Content = Loc.T("web.open") };
                // Opens localhost on the running port, not the row's address.
                open.Click += (_, _) => { try { Process.Start(new ProcessStartInfo($"http://localhost:{WebPos.Port}") { UseShellExecute = true }); } catch { } };
                buttonRow.Children.Add(copy); buttonRow.Children.Add(open);
                stack.Children.Add(buttonRow);
                stack.Children.Add(new TextBlock { Text = Loc.T("web.scan_qr"), FontSize = 11, Margin = new Thickness(0, 6, 0, 0) }.Muted());

                row.Children.Add(qrWrap);
                Grid.SetColumn(stack, 1);
                row.Children.Add(stack);
                list.Children.Add(row);
            }

            // Runs netsh on every refresh that shows links.
            bool allowed = FirewallAllowed();
            fw.Content = allowed ? Loc.T("web.firewall_done") : "🛡  " + Loc.T("web.firewall");
            fwHint.Visibility = allowed ? Visibility.Collapsed : Visibility.Visible;
        }

        void Apply()
        {
            // Invalid or out-of-range input falls back to 8090: "80" becomes 8090, while " 9000"
            // becomes 9000.
            if (!int.TryParse(Fmt.NormalizeDigits(port.Text).Trim(), out int p) || p < 1024 || p > 65535) p = 8090;
            port.Text = p.ToString();
            Settings.Set("web_port", (long)p);
            Settings.Set("web_enabled", enable.IsChecked == true);
            // Unlike StartIfEnabled, this starts the server on the UI thread.
            if (enable.IsChecked == true) WebPos.Start(p); else WebPos.Stop();
            Audit.Write("web.link", enable.IsChecked == true ? $"on :{p}" : "off");
            Refresh();
        }

        enable.Click += (_, _) => Apply();
        // Compares the raw trimmed text with the running port and applies it only while enabled,
        // so a port edited while disabled is saved on the next checkbox click.
        port.LostFocus += (_, _) => { if (port.Text.Trim() != WebPos.Port.ToString()) { if (enable.IsChecked == true) Apply(); } };
        // Refresh runs even when elevation was refused, so the button and hint reflect the real
        // rule state.
        fw.Click += (_, _) => { if (AllowInFirewall()) Ui.Success(Loc.T("web.firewall_ok")); Refresh(); };

        var card = new StackPanel();
        card.Children.Add(new TextBlock { Text = Loc.T("web.title"), FontSize = 17, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) });
        card.Children.Add(new TextBlock { Text = Loc.T("web.hint"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) }.Muted());

        // العميل: البرنامج يعمل على الخادم.
        if (Db.IsRemote)
        {
            // A remote client gets only this message, with no controls and no timer.
            card.Children.Add(new TextBlock { Text = Loc.T("web.on_client"), TextWrapping = TextWrapping.Wrap }.Muted());
            return new Border { Style = (Style)Application.Current.FindResource("Card"), Child = card, Margin = new Thickness(0, 0, 0, 14) };
        }

        var portRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 10) };
        portRow.Children.Add(new TextBlock { Text = Loc.T("web.port") + ":", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) }.Muted());
        portRow.Children.Add(port);

        card.Children.Add(enable);
        card.Children.Add(portRow);
        card.Children.Add(list);
        card.Children.Add(status);
        card.Children.Add(fw);
        card.Children.Add(fwHint);

        Refresh();
        var cardOuter = new Border { Style = (Style)Application.Current.FindResource("Card"), Child = card, Margin = new Thickness(0, 0, 0, 14) };

        // يتابع الاتصالات الحيّة.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
        // Only the status text is updated, not the links. When the server is stopped, the existing
        // text is kept.
        timer.Tick += (_, _) => { if (cardOuter.IsVisible) status.Text = WebPos.Running ? Loc.T("web.running", WebPos.Connected) : status.Text; };
        // The timer runs only while the card is in the visual tree.
        cardOuter.Loaded += (_, _) => timer.Start();
        cardOuter.Unloaded += (_, _) => timer.Stop();

        return cardOuter;
    }

    /// <summary>
    /// A resource reference, not a fixed brush, so the colour follows theme changes.
    /// </summary>
    private static TextBlock Muted(this TextBlock t) { t.SetResourceReference(TextBlock.ForegroundProperty, "Muted"); return t; }
}
