/*
 * Builds the settings screen entirely in code and moves values between its controls and the
 * Settings store. The constructor lays out cards in two columns inside a scroll viewer under a
 * Save button. OnShown then copies stored values into the field controls, and Save validates the
 * market name and writes the fields back, so both share these control fields. The logo is stored
 * as soon as it is picked, and the network card keeps its own NetConfig object, saved only through
 * its Apply button followed by a restart. Test print, drawer test and Drive sync call Save first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ElraVan.App.Printing;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using UserControl = System.Windows.Controls.UserControl;

namespace ElraVan.App.Pages;

public partial class SettingsPage : UserControl, Views.IPage
{
    /// <summary>
    /// Each control is created once and reused; OnShown overwrites its contents every time the page
    /// is shown and Save reads them back.
    /// </summary>
    readonly TextBox _name = new(), _phone = new() { FlowDirection = System.Windows.FlowDirection.LeftToRight }, _address = new(),
        _currency = new(), _footer = new() { AcceptsReturn = true, MinHeight = 60 }, _tax = new();
    readonly ComboBox _printer = new(), _labelPrinter = new(), _paper = new(), _scaleMode = new();
    readonly CheckBox _autoPrint = new() { Content = Loc.T("set.auto_print") }, _logo = new() { Content = Loc.T("set.receipt_logo") },
        _negative = new() { Content = Loc.T("set.allow_negative") }, _scale = new() { Content = Loc.T("set.scale_enabled") },
        _autoBackup = new() { Content = Loc.T("set.auto_backup") };
    /// <summary>
    /// Boxes holding numbers, phone text or folder paths are forced to LeftToRight so they lay out
    /// left to right whatever flow direction the page itself has.
    /// </summary>
    readonly TextBox _prefixes = new() { FlowDirection = System.Windows.FlowDirection.LeftToRight }, _expiryDays = new() { FlowDirection = System.Windows.FlowDirection.LeftToRight },
        _keep = new() { FlowDirection = System.Windows.FlowDirection.LeftToRight }, _labelW = new() { FlowDirection = System.Windows.FlowDirection.LeftToRight }, _labelH = new() { FlowDirection = System.Windows.FlowDirection.LeftToRight },
        _extra = new() { FlowDirection = System.Windows.FlowDirection.LeftToRight };
    readonly CheckBox _drawer = new() { Content = Loc.T("drawer.enabled") }, _drawerAuto = new() { Content = Loc.T("drawer.auto") }, _gdrive = new() { Content = Loc.T("gd.enable") };
    readonly ComboBox _drawerPin = new(), _lockMins = new(), _gdHours = new();
    readonly TextBox _gdFolder = new() { FlowDirection = System.Windows.FlowDirection.LeftToRight };
    readonly TextBlock _gdStatus = new() { FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
    /// <summary>
    /// The preview keeps the image's aspect ratio within a fixed 64 height and at most 240 width.
    /// </summary>
    readonly Image _logoPreview = new() { Height = 64, MaxWidth = 240, Stretch = System.Windows.Media.Stretch.Uniform,
        HorizontalAlignment = System.Windows.HorizontalAlignment.Left };

    public SettingsPage()
    {
        // Same layout as TwoColumns: a and b separated by a 14-unit gutter column.
        Grid Two(FrameworkElement a, FrameworkElement b)
        {
            var g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition());
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
            g.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(b, 2);
            g.Children.Add(a);
            g.Children.Add(b);
            return g;
        }
        CheckBox Pad(CheckBox c) { c.Margin = new Thickness(0, 4, 0, 12); return c; }

        // The leading empty string lets the user choose no printer; both printer combos share this
        // one list, and Save writes "" when nothing is selected.
        var printers = new List<string> { "" };
        printers.AddRange(Views.SetupWizard.Printers());
        _printer.ItemsSource = printers;
        _labelPrinter.ItemsSource = printers;
        _paper.ItemsSource = new[] { "80", "58" };
        // SelectedValuePath Key makes SelectedValue the string "weight" or "price", which is what
        // OnShown assigns and Save reads back with as string.
        _scaleMode.ItemsSource = new[] { new KeyValuePair<string, string>("weight", Loc.T("set.scale_weight")), new KeyValuePair<string, string>("price", Loc.T("set.scale_price")) };
        _scaleMode.DisplayMemberPath = "Value"; _scaleMode.SelectedValuePath = "Key";

        var stack = new StackPanel();
        stack.Children.Add(Section("set.market", P.Field("set.market_name", _name), Two(P.Field("set.phone", _phone), P.Field("set.currency", _currency)),
            P.Field("set.address", _address), P.Field("set.tax_number", _tax)));
        stack.Children.Add(Section("set.stock", Pad(_negative),
            P.Field("set.expiry_days", _expiryDays), Pad(_scale),
            Two(P.Field("set.scale_prefixes", _prefixes), P.Field("set.scale_mode", _scaleMode)),
            new TextBlock { Text = Loc.T("set.scale_hint"), Style = P.S("MutedText"), FontSize = 12 }));

        var col2 = new StackPanel();
        var testBtn = new Button { Content = Loc.T("set.test_print"), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
        testBtn.Click += (_, _) => TestPrint();
        col2.Children.Add(Section("set.printing", P.Field("set.printer", _printer), P.Field("set.paper", _paper), Pad(_autoPrint),
            Pad(_logo), P.Field("set.receipt_footer", _footer),
            testBtn));
        col2.Children.Add(Section("set.labels", P.Field("set.label_printer", _labelPrinter),
            Two(P.Field("set.label_w", _labelW), P.Field("set.label_h", _labelH))));
        var pickFolder = new Button { Content = "…", Width = 44, Margin = new Thickness(6, 0, 0, 0) };
        pickFolder.Click += (_, _) => { var d = Ui.PickFolder(Loc.T("backup.pick_folder")); if (d != null) _extra.Text = d; };
        var folderRow = new DockPanel();
        // The … button docks right, so _extra, added last, fills the remaining width of the row.
        DockPanel.SetDock(pickFolder, Dock.Right);
        folderRow.Children.Add(pickFolder);
        folderRow.Children.Add(_extra);
        col2.Children.Add(Section("set.backup", Pad(_autoBackup), P.Field("set.backup_keep", _keep), P.Field("set.extra_backup", folderRow)));

        // Logo
        var pick = new Button { Content = Loc.T("set.logo_choose"), Margin = new Thickness(0, 10, 8, 0) };
        var reset = new Button { Content = Loc.T("set.logo_reset"), Margin = new Thickness(0, 10, 0, 0) };
        pick.Click += (_, _) =>
        {
            var path = Ui.OpenFile("Images|*.png;*.jpg;*.jpeg;*.bmp;*.webp");
            if (path == null) return;
            // The logo is stored through Brand immediately, independent of the Save button; a
            // conversion or storage exception shows its message and skips the refresh, audit and
            // toast.
            try { Brand.SetMarketLogo(Brand.ToPng(path)); ShowLogo(); Audit.Write("settings.logo"); Ui.Toast(Loc.T("msg.saved"), true); }
            catch (Exception ex) { Ui.Error(ex.Message); }
        };
        // Passing null clears the stored logo, and ShowLogo then falls back to the LogoImage
        // resource.
        reset.Click += (_, _) => { Brand.SetMarketLogo(null); ShowLogo(); };
        var btns = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        btns.Children.Add(pick);
        btns.Children.Add(reset);
        var preview = new Border { Padding = new Thickness(12), CornerRadius = new CornerRadius(12), Child = _logoPreview,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left, MinWidth = 160 };
        preview.SetResourceReference(Border.BackgroundProperty, "Panel2");
        // Insert at index 1 puts branding directly after the market card and before stock, since
        // it is added after those two cards already exist.
        stack.Children.Insert(1, Section("set.branding", new TextBlock { Text = Loc.T("set.logo_hint"), Style = P.S("MutedText"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) }, preview, btns));

        // The 0L literal makes the whole array long[], so keys are boxed longs that match the is
        // long pattern in Save; 0 gets the off label instead of a minute count.
        _lockMins.ItemsSource = new[] { 0L, 1, 2, 3, 5, 10, 15, 30, 60 }.Select(m => new KeyValuePair<long, string>(m, m == 0 ? Loc.T("set.lock_off") : Loc.T("set.lock_min", m))).ToList();
        _lockMins.DisplayMemberPath = "Value"; _lockMins.SelectedValuePath = "Key";
        stack.Children.Add(Section("set.security", P.Field("set.auto_lock", _lockMins),
            new TextBlock { Text = Loc.T("set.auto_lock_hint"), Style = P.S("MutedText"), FontSize = 12, TextWrapping = TextWrapping.Wrap }));

        // Cash drawer
        _drawer.Content = Loc.T("drawer.enabled"); _drawerAuto.Content = Loc.T("drawer.auto");
        // Keys 0 and 1 are what gets stored as drawer_pin; an unselected combo makes Save write 0.
        _drawerPin.ItemsSource = new[] { new KeyValuePair<long, string>(0, Loc.T("drawer.pin2")), new KeyValuePair<long, string>(1, Loc.T("drawer.pin5")) };
        _drawerPin.DisplayMemberPath = "Value"; _drawerPin.SelectedValuePath = "Key";
        var testDrawer = new Button { Content = Loc.T("drawer.test"), Margin = new Thickness(0, 4, 8, 0) };
        testDrawer.Click += (_, _) =>
        {
            // Save returns nothing, so the drawer test proceeds even when Save stops at the
            // blank-name check.
            Save();
            if (CashDrawer.Open(out var err)) Ui.Toast(Loc.T("drawer.opened"), true);
            else Ui.Error(Loc.T("drawer.failed") + "\n" + err);
        };
        var guideBtn = new Button { Content = Ui.IconText("\uE897", Loc.T("hw.guide")), Margin = new Thickness(0, 4, 0, 0) };
        guideBtn.Click += (_, _) => new Views.HardwareGuide { Owner = Window.GetWindow(this) }.ShowDialog();
        var drawerBtns = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        drawerBtns.Children.Add(testDrawer);
        drawerBtns.Children.Add(guideBtn);
        stack.Children.Add(Section("drawer.title", new TextBlock { Text = Loc.T("drawer.hint"), Style = P.S("MutedText"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) },
            Pad(_drawer), Pad(_drawerAuto), P.Field("drawer.pin", _drawerPin), drawerBtns));

        // Google Drive
        _gdrive.Content = Loc.T("gd.enable");
        // Interval choices in hours; a stored value outside this list leaves the combo empty and
        // Save then writes 2.
        _gdHours.ItemsSource = new[] { 1L, 2, 4, 8, 24 }.Select(h => new KeyValuePair<long, string>(h, Loc.T("gd.every", h))).ToList();
        _gdHours.DisplayMemberPath = "Value"; _gdHours.SelectedValuePath = "Key";
        var custom = new Button { Content = "…", Width = 44, Margin = new Thickness(6, 0, 0, 0) };
        custom.Click += (_, _) => { var d = Ui.PickFolder(Loc.T("gd.pick")); if (d != null) _gdFolder.Text = d; };
        var folder = new DockPanel();
        DockPanel.SetDock(custom, Dock.Right);
        folder.Children.Add(custom);
        folder.Children.Add(_gdFolder);
        var syncNow = new Button { Content = Loc.T("gd.now"), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0, 10, 0, 0) };
        // Save runs first; the value returned by BackupToGoogleDrive appears in the success
        // message, and GdStatus refreshes only when Ui.Run returns true.
        syncNow.Click += (_, _) => { Save(); if (Ui.Run(() => { var d = BackupService.BackupToGoogleDrive(); Ui.Success(Loc.T("backup.saved_to", d)); })) GdStatus(); };
        col2.Children.Add(Section("gd.title", new TextBlock { Text = Loc.T("gd.hint"), Style = P.S("MutedText"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) },
            Pad(_gdrive), P.Field("gd.folder", folder), P.Field("gd.interval", _gdHours), syncNow, _gdStatus));

        // Index 0 puts the web link card above printing; the network card goes last in the right
        // column.
        col2.Children.Insert(0, Controls.WebLink.Card());
        col2.Children.Add(NetworkCard());
        // Left column is stack, right is col2, with the same 14-unit gutter as Two.
        var cols = new Grid();
        cols.ColumnDefinitions.Add(new ColumnDefinition());
        cols.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
        cols.ColumnDefinitions.Add(new ColumnDefinition());
        Grid.SetColumn(col2, 2);
        cols.Children.Add(stack);
        cols.Children.Add(col2);

        var save = new Button { Content = Loc.T("btn.save"), Style = P.S("Primary"), MinWidth = 160,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 14) };
        save.Click += (_, _) => Save();

        var dock = new DockPanel();
        // Save docks at the top; the scroll viewer, added last, fills the rest because DockPanel
        // stretches its last child by default.
        DockPanel.SetDock(save, Dock.Top);
        dock.Children.Add(save);
        dock.Children.Add(new ScrollViewer { Content = cols, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        Content = dock;
    }

    /// <summary>
    /// Each field is reloaded from Settings, with defaults given as the second argument, so unsaved
    /// edits from a previous visit are discarded.
    /// </summary>
    public void OnShown()
    {
        _name.Text = Settings.Get("market_name");
        _phone.Text = Settings.Get("market_phone");
        _address.Text = Settings.Get("market_address");
        _currency.Text = Settings.Get("currency_symbol", "د.ع");
        _footer.Text = Settings.Get("receipt_footer");
        _tax.Text = Settings.Get("tax_number");
        // A stored printer name missing from the current printer list selects nothing, and Save
        // would then write "" for it.
        _printer.SelectedItem = Settings.Get("printer");
        _labelPrinter.SelectedItem = Settings.Get("label_printer");
        _paper.SelectedItem = Settings.Get("paper_width", "80");
        _autoPrint.IsChecked = Settings.GetBool("auto_print", true);
        _logo.IsChecked = Settings.GetBool("receipt_logo", true);
        _negative.IsChecked = Settings.GetBool("allow_negative_stock", true);
        _scale.IsChecked = Settings.GetBool("scale_enabled");
        _prefixes.Text = Settings.Get("scale_prefixes", "21,22,23,24,25,26,27,28");
        _scaleMode.SelectedValue = Settings.Get("scale_mode", "weight");
        _expiryDays.Text = Settings.GetLong("expiry_warn_days", 30).ToString();
        _autoBackup.IsChecked = Settings.GetBool("auto_backup", true);
        _keep.Text = Settings.GetLong("backup_keep", 30).ToString();
        _extra.Text = Settings.Get("extra_backup_folder");
        _labelW.Text = Settings.GetLong("label_width_mm", 40).ToString();
        _labelH.Text = Settings.GetLong("label_height_mm", 30).ToString();
        // The drawer checkbox reads CashDrawer.Enabled, while Save writes the drawer_enabled key.
        _drawer.IsChecked = Printing.CashDrawer.Enabled;
        _drawerAuto.IsChecked = Settings.GetBool("drawer_auto", true);
        _drawerPin.SelectedValue = Settings.GetLong("drawer_pin", 0);
        // Stored minutes not among 0, 1, 2, 3, 5, 10, 15, 30 or 60 select nothing, and Save then
        // writes 5.
        _lockMins.SelectedValue = Settings.GetLong("auto_lock_minutes", 5);
        _gdrive.IsChecked = Settings.GetBool("gdrive_enabled");
        _gdHours.SelectedValue = Settings.GetLong("gdrive_hours", 2);
        _gdFolder.Text = Settings.Get("gdrive_folder");
        // A blank Drive folder is filled with the detected location, or left empty if none is
        // found; the detected path is stored only once Save runs.
        if (string.IsNullOrWhiteSpace(_gdFolder.Text))
            _gdFolder.Text = BackupService.DetectGoogleDrive() ?? "";
        ShowLogo();
        GdStatus();
    }

    /// <summary>
    /// Builds the network card around one NetConfig object that every handler below captures; edits
    /// change that object in memory and reach storage only through Apply.
    /// </summary>
    Border NetworkCard()
    {
        // network — لا يُحفظ مع بقية الصفحة لأن تغييره يحتاج إعادة تشغيل
        var cfg = NetConfig.Load();
        // Each radio is checked when Role equals its name; any other stored role leaves all three
        // unchecked, and Apply then treats it as single.
        var single = new RadioButton { Content = Loc.T("net.single"), GroupName = "net", Margin = new Thickness(0, 4, 0, 6), IsChecked = cfg.Role == "single" };
        var host = new RadioButton { Content = Loc.T("net.host"), GroupName = "net", Margin = new Thickness(0, 0, 0, 6), IsChecked = cfg.Role == "host" };
        var client = new RadioButton { Content = Loc.T("net.client"), GroupName = "net", Margin = new Thickness(0, 0, 0, 10), IsChecked = cfg.Role == "client" };
        // A missing key is generated here so host info has one to show; it is saved only if Apply
        // completes.
        if (string.IsNullOrWhiteSpace(cfg.Key)) { cfg.Key = NetConfig.NewKey(); }

        // A stored terminal name wins; otherwise Shifts.Terminal fills the box.
        var term = new TextBox { Text = string.IsNullOrWhiteSpace(cfg.Terminal) ? Shifts.Terminal : cfg.Terminal,
            FlowDirection = System.Windows.FlowDirection.LeftToRight };

        // host mode
        var ips = string.Join("   •   ", NetConfig.LocalAddresses());
        // Addresses are joined with a bullet separator; with none found the IP line shows a dash.
        var hostInfo = new TextBox { IsReadOnly = true, FlowDirection = System.Windows.FlowDirection.LeftToRight,
            FontFamily = new System.Windows.Media.FontFamily("Consolas"), FontSize = 15,
            Text = $"IP: {(ips.Length == 0 ? "—" : ips)}\nPort: {cfg.Port}\nKey: {cfg.Key}",
            TextWrapping = TextWrapping.Wrap, AcceptsReturn = true };
        var newKey = new Button { Content = Loc.T("net.new_key"), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0, 8, 0, 0) };
        // A fresh key replaces cfg.Key and the text is rebuilt in the same format, but it is saved
        // only through Apply.
        newKey.Click += (_, _) => { cfg.Key = NetConfig.NewKey(); hostInfo.Text = $"IP: {(ips.Length == 0 ? "—" : ips)}\nPort: {cfg.Port}\nKey: {cfg.Key}"; };
        // Status is read once when the card is built and does not update while the page stays
        // open.
        var hostStatus = new TextBlock
        {
            Text = Db.IsRemote ? Loc.T("net.connected_to", Db.RemoteHost) :
                   NetServer.Running ? Loc.T("net.serving", NetServer.Clients) : "",
            Style = P.S("MutedText"), FontSize = 12, Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap
        };
        var hostPanel = new StackPanel();
        hostPanel.Children.Add(new TextBlock { Text = Loc.T("net.host_hint"), Style = P.S("MutedText"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
        hostPanel.Children.Add(hostInfo);
        hostPanel.Children.Add(newKey);

        // client mode
        var hIp = new TextBox { Text = cfg.Host, FlowDirection = System.Windows.FlowDirection.LeftToRight };
        // The key box is prefilled only for a client role, since otherwise cfg.Key is the key
        // shown in host info; typed input is uppercased.
        var hKey = new TextBox { Text = cfg.Role == "client" ? cfg.Key : "", FlowDirection = System.Windows.FlowDirection.LeftToRight,
            CharacterCasing = System.Windows.Controls.CharacterCasing.Upper };
        var test = new Button { Content = Loc.T("net.test"), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0, 8, 0, 0) };
        // Tests the typed host, key and terminal with cfg.Port and stores nothing. If the store
        // name is not a string, "ElraVan" is shown instead.
        test.Click += (_, _) => Ui.Run(() =>
        {
            // Trimmed typed values are used with the stored cfg.Port; the connection and command
            // are both disposed when the lambda ends.
            using var conn = new RemoteDbConnection(hIp.Text.Trim(), cfg.Port, hKey.Text.Trim(), term.Text.Trim());
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT value FROM settings WHERE key='market_name'";
            Ui.Success(Loc.T("net.test_ok", cmd.ExecuteScalar() as string ?? "ElraVan"));
        });
        var clientPanel = new StackPanel();
        clientPanel.Children.Add(new TextBlock { Text = Loc.T("net.client_hint"), Style = P.S("MutedText"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
        clientPanel.Children.Add(P.Field("net.host_ip", hIp));
        clientPanel.Children.Add(P.Field("net.key", hKey));
        clientPanel.Children.Add(test);

        // Single shows neither panel; host and client each show only their own.
        void Sync()
        {
            hostPanel.Visibility = host.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            clientPanel.Visibility = client.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }
        single.Checked += (_, _) => Sync();
        host.Checked += (_, _) => Sync();
        client.Checked += (_, _) => Sync();
        // Runs once so the panels match the stored role before any radio changes.
        Sync();

        var apply = new Button { Content = Loc.T("net.apply"), Style = P.S("Primary"),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0, 14, 0, 0) };
        apply.Click += (_, _) =>
        {
            // With no radio checked the role falls back to single.
            cfg.Role = host.IsChecked == true ? "host" : client.IsChecked == true ? "client" : "single";
            cfg.Terminal = term.Text.Trim();
            // IP and key are required only for a client; other roles keep cfg.Host and cfg.Key
            // unchanged.
            if (cfg.Role == "client")
            {
                if (string.IsNullOrWhiteSpace(hIp.Text) || string.IsNullOrWhiteSpace(hKey.Text))
                { Ui.Error(Loc.T("net.need_ip_key")); return; }
                cfg.Host = hIp.Text.Trim();
                cfg.Key = hKey.Text.Trim();
            }
            // Declining the restart saves nothing, but cfg keeps the edited Role, Terminal, Host
            // and Key in memory for the next Apply.
            if (!Ui.Confirm(Loc.T("net.restart_q"))) return;
            // Order is save, audit with the new role, then restart, so the restart comes only
            // after cfg.Save returns.
            cfg.Save();
            Audit.Write("network.change", cfg.Role);
            Ui.Restart();
        };

        var card = new Border { Style = P.S("Card"), Margin = new Thickness(0, 0, 0, 14) };
        // Terminal field, status and Apply follow both mode panels, so they show in every role.
        card.Child = Stack(P.H2("net.title"),
            new TextBlock { Text = Loc.T("net.hint"), Style = P.S("MutedText"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) },
            single, host, client, hostPanel, clientPanel, P.Field("net.terminal", term), hostStatus, apply);
        return card;
    }

    /// <summary>
    /// Adds els in order to a new StackPanel with no heading or styling.
    /// </summary>
    static StackPanel Stack(params UIElement[] els)
    {
        var p = new StackPanel();
        foreach (var e in els) p.Children.Add(e);
        return p;
    }

    void ShowLogo()
    {
        var img = Brand.MarketLogo;
        // A stored logo is assigned directly; without one, Source follows the LogoImage resource
        // reference instead.
        if (img != null) _logoPreview.Source = img;
        else _logoPreview.SetResourceReference(Image.SourceProperty, "LogoImage");
    }

    void GdStatus()
    {
        var target = BackupService.GoogleDriveTarget();
        var last = Settings.Get("gdrive_last");
        // With no Drive target the text reports not found in the Warning brush; otherwise it names
        // the target and, if gdrive_last is non-empty, adds the last backup on a second line in
        // the Muted brush.
        _gdStatus.Text = target == null ? Loc.T("gd.not_found")
            : Loc.T("gd.target", target) + (string.IsNullOrEmpty(last) ? "" : "\n" + Loc.T("gd.last", last));
        _gdStatus.SetResourceReference(TextBlock.ForegroundProperty, target == null ? "Warning" : "Muted");
    }

    void Save()
    {
        // A blank market name shows a required-field error and returns before anything is written.
        if (string.IsNullOrWhiteSpace(_name.Text)) { Ui.Error(Loc.T("err.required_field", Loc.T("set.market_name"))); return; }
        Settings.Set("market_name", _name.Text.Trim());
        Settings.Set("market_phone", _phone.Text.Trim());
        Settings.Set("market_address", _address.Text.Trim());
        Settings.Set("currency_symbol", _currency.Text.Trim());
        Fmt.CurrencySymbol = _currency.Text.Trim();
        Settings.Set("receipt_footer", _footer.Text.Trim());
        Settings.Set("tax_number", _tax.Text.Trim());
        // Null selections become "" for the printers and "80" for paper width.
        Settings.Set("printer", _printer.SelectedItem as string ?? "");
        Settings.Set("label_printer", _labelPrinter.SelectedItem as string ?? "");
        Settings.Set("paper_width", _paper.SelectedItem as string ?? "80");
        Settings.Set("auto_print", _autoPrint.IsChecked == true);
        Settings.Set("receipt_logo", _logo.IsChecked == true);
        Settings.Set("allow_negative_stock", _negative.IsChecked == true);
        Settings.Set("scale_enabled", _scale.IsChecked == true);
        Settings.Set("scale_prefixes", _prefixes.Text.Trim());
        Settings.Set("scale_mode", _scaleMode.SelectedValue as string ?? "weight");
        // Numeric boxes are parsed with Fmt.ParseMoney and clamped to a minimum: a parsed 0 here
        // is stored as 1, while 45 stays 45.
        Settings.Set("expiry_warn_days", Math.Max(1, Fmt.ParseMoney(_expiryDays.Text)));
        Settings.Set("auto_backup", _autoBackup.IsChecked == true);
        // Kept backups never drop below 3: a parsed 1 is stored as 3.
        Settings.Set("backup_keep", Math.Max(3, Fmt.ParseMoney(_keep.Text)));
        Settings.Set("extra_backup_folder", _extra.Text.Trim());
        // Label size floors are 20 mm wide and 15 mm high, so 12 by 10 is stored as 20 by 15.
        Settings.Set("label_width_mm", Math.Max(20, Fmt.ParseMoney(_labelW.Text)));
        Settings.Set("label_height_mm", Math.Max(15, Fmt.ParseMoney(_labelH.Text)));
        Settings.Set("drawer_enabled", _drawer.IsChecked == true);
        Settings.Set("drawer_auto", _drawerAuto.IsChecked == true);
        // An empty combo falls back to pin 0, 5 lock minutes and 2 Drive hours, the same defaults
        // OnShown reads with.
        Settings.Set("drawer_pin", _drawerPin.SelectedValue is long p ? p : 0);
        Settings.Set("auto_lock_minutes", _lockMins.SelectedValue is long lm ? lm : 5);
        Settings.Set("gdrive_enabled", _gdrive.IsChecked == true);
        Settings.Set("gdrive_hours", _gdHours.SelectedValue is long h ? h : 2);
        Settings.Set("gdrive_folder", _gdFolder.Text.Trim());
        Audit.Write("settings.save");
        Ui.Toast(Loc.T("msg.saved"), true);
    }

    void TestPrint()
    {
        Save();
        // The newest sale is taken as the one with the highest id; with no sales an info message
        // replaces printing.
        var id = Db.Scalar<long?>("SELECT id FROM sales ORDER BY id DESC LIMIT 1");
        if (id == null) { Ui.Info(Loc.T("set.test_need_sale")); return; }
        ReceiptPrinter.TryPrint(id.Value, true);
    }
}
