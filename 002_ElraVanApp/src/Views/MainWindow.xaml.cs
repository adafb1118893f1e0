/*
 * Builds the main window: a navigation bar filtered by the user's permissions, a host that shows
 * one page at a time, and a header with the user, clock, shift state and license banner. Each page
 * comes from a list of definitions. Pages marked Keep are created once and cached, so the POS page
 * and its cart survive navigation; all other pages are rebuilt on each visit. Timers drive the
 * clock, hiding the toast, the idle auto-lock and periodic cloud backups. Logout, auto-lock and
 * update exit set _loggingOut so that OnClosing skips its prompts and does not shut down; any
 * other close asks for confirmation, runs backups and ends the application.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ElraVan.App.Pages;
using ElraVan.Core;
using ElraVan.Core.Services;

namespace ElraVan.App.Views;

/// <summary>Main shell: top bar + navigation, with a content host.</summary>
public partial class MainWindow : SdWindow
{
    /// <summary>
    /// Order here sets the order of the nav buttons; Navigate looks entries up by Key, so every key
    /// passed to it must exist in this list.
    /// </summary>
    private readonly List<NavDef> _defs;
    /// <summary>
    /// Cache of pages with Keep set, by nav key; in the list below only "pos" has Keep.
    /// </summary>
    private readonly Dictionary<string, FrameworkElement> _kept = [];
    /// <summary>
    /// Holds buttons only for entries the user may open; used to relabel them and to mark the
    /// active one.
    /// </summary>
    private readonly Dictionary<string, RadioButton> _buttons = [];
    /// <summary>
    /// With a 20-second tick, the shown minute can lag the real time by up to 20 seconds.
    /// </summary>
    private readonly DispatcherTimer _clock = new() { Interval = TimeSpan.FromSeconds(20) };
    private readonly DispatcherTimer _toastTimer = new() { Interval = TimeSpan.FromSeconds(3.2) };
    /// <summary>
    /// Null until the first Navigate call at the end of the constructor.
    /// </summary>
    private string? _current;
    private bool _loggingOut;

    public MainWindow()
    {
        InitializeComponent();
        Brand.ApplyLogo(SideLogo);
        SideFooter.Content = Brand.Copyright();

        // A null Perm means every user sees the entry; each Make lambda builds a fresh page when
        // called.
        _defs =
        [
            new("dashboard", "\uE80F", null, () => new DashboardPage()),
            new("pos", "\uE7BF", "POS", () => new PosPage(), true),
            new("sales", "\uE81C", null, () => new SalesPage()),
            new("products", "\uE719", "PRODUCTS", () => new ProductsPage()),
            new("inventory", "\uE7B8", "INVENTORY", () => new InventoryPage()),
            new("purchases", "\uE8B7", "PURCHASES", () => new PurchasesPage()),
            new("customers", "\uE716", "CUSTOMERS", () => new PartiesPage(true)),
            new("suppliers", "\uE806", "SUPPLIERS", () => new PartiesPage(false)),
            new("cash", "\uE8C7", "CASH", () => new CashPage()),
            new("expenses", "\uE8A5", "EXPENSES", () => new ExpensesPage()),
            new("reports", "\uE9D2", "REPORTS", () => new ReportsPage()),
            new("users", "\uE77B", "USERS", () => new UsersPage()),
            new("settings", "\uE713", "SETTINGS", () => new SettingsPage()),
            new("backup", "\uE74E", "BACKUP", () => new BackupPage()),
            new("about", "\uE8D7", null, () => new AboutPage()),
        ];
        // Must run before RefreshTexts, which labels the buttons stored here.
        BuildNav();

        var u = Session.User;
        UserName.Text = u.FullName;
        // Takes the first letter of the full name, so "sara" shows "S"; an empty name shows "?".
        UserInitial.Text = u.FullName.Length > 0 ? u.FullName[..1].ToUpperInvariant() : "?";
        MarketText.Text = Settings.Get("market_name", "");

        _clock.Tick += (_, _) => ClockText.Text = DateTime.Now.ToString("yyyy-MM-dd  HH:mm");
        _clock.Start();
        // Set at once, because the first tick comes only after 20 seconds.
        ClockText.Text = DateTime.Now.ToString("yyyy-MM-dd  HH:mm");
        StartIdleLock();

        // Auto-update check (owner/manager, network version-file), after first paint.
        Dispatcher.BeginInvoke(new Action(CheckForUpdate), DispatcherPriority.ApplicationIdle);

        // Cloud backup: periodically (every 10 min); the service decides when one is due.
        var cloud = new DispatcherTimer { Interval = TimeSpan.FromMinutes(10) };
        // Task.Run keeps the backup work off the UI thread; nothing here awaits it or catches its
        // errors.
        cloud.Tick += (_, _) => System.Threading.Tasks.Task.Run(() => BackupService.CloudBackupIfDue());
        cloud.Start();
        Closed += (_, _) => cloud.Stop();
        System.Threading.Tasks.Task.Run(() => BackupService.CloudBackupIfDue()); // and once at startup

        _toastTimer.Tick += (_, _) => { Toast.Visibility = Visibility.Collapsed; _toastTimer.Stop(); };
        // The delegate is kept in a variable because only the same instance can be removed from
        // the event on close.
        System.ComponentModel.PropertyChangedEventHandler texts = (_, _) => RefreshTexts();
        Loc.I.PropertyChanged += texts;
        Closed += (_, _) => { Loc.I.PropertyChanged -= texts; _clock.Stop(); };
        RefreshTexts();
        RefreshShift();
        CheckLicenseBanner();
        PreviewKeyDown += OnKeys;
        Closing += OnClosing;

        LicenseBanner.Cursor = Cursors.Hand;
        LicenseBanner.MouseLeftButtonUp += (_, _) =>
        {
            // A successful activation re-reads the license and updates the banner right away.
            if (new ActivationWindow { Owner = this }.ShowDialog() == true)
            { App.CheckLicense(); CheckLicenseBanner(); }
        };

        // A cashier with POS permission starts on the POS page; everyone else starts on the
        // dashboard, which has no permission check.
        Navigate(Session.Can("POS") && u.Role == "CASHIER" ? "pos" : "dashboard");
    }

    private void BuildNav()
    {
        Nav.Children.Clear();
        _buttons.Clear();
        foreach (var d in _defs)
        {
            if (d.Perm != null && !Session.Can(d.Perm)) continue;
            // Tag carries the icon glyph for the NavItem style; the shared GroupName keeps only
            // one button checked at a time.
            var b = new RadioButton { Style = (Style)FindResource("NavItem"), Tag = d.Icon, GroupName = "nav" };
            // The loop variable d is captured, so each button navigates to its own key.
            b.Click += (_, _) => Navigate(d.Key);
            _buttons[d.Key] = b;
            Nav.Children.Add(b);
        }
    }

    private void RefreshTexts()
    {
        foreach (var (key, b) in _buttons)
            b.Content = Loc.T($"nav.{key}");
        // With no user the key becomes "role.", the same lookup with nothing after the dot.
        UserRole.Text = Loc.T($"role.{Session.User?.Role}");
        if (_current != null)
            PageTitle.Text = Loc.T($"nav.{_current}");
        RefreshShift();
        CheckLicenseBanner();
    }

    public void Navigate(string key)
    {
        // First throws if no definition has this key.
        var def = _defs.First(d => d.Key == key);
        // A page the user may not open is ignored without any message.
        if (def.Perm != null && !Session.Can(def.Perm)) return;
        FrameworkElement el;
        if (def.Keep)
        {
            // The first visit creates and caches the page; later visits reuse that instance and
            // its state.
            if (!_kept.TryGetValue(key, out var kept)) _kept[key] = kept = def.Make();
            el = kept;
        }
        else
            el = def.Make();
        _current = key;
        Host.Content = el;
        // Keeps the checked button in sync when navigation comes from code, such as F2 or the
        // shift button, and not from a click.
        if (_buttons.TryGetValue(key, out var b)) b.IsChecked = true;
        PageTitle.Text = Loc.T($"nav.{key}");
        (el as IPage)?.OnShown();
    }

    public void RefreshShift()
    {
        var s = Shifts.Current();
        if (s != null)
        {
            // Shows the open time as HH:mm and the user who opened the shift.
            ShiftText.Text = Loc.T("shift.open_since", Clock.Parse(s.OpenedAt).ToString("HH:mm"), s.Username);
            ShiftDot.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, "Success");
        }
        else
        {
            ShiftText.Text = Loc.T("shift.none");
            ShiftDot.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, "Warning");
        }
    }

    private void CheckLicenseBanner()
    {
        // A trial always shows its banner, whatever the license says.
        if (App.IsTrial)
        {
            LicenseBanner.Visibility = Visibility.Visible;
            LicenseBannerText.Text = Loc.T("trial.banner", App.TrialState.DaysLeft);
            return;
        }
        var days = App.License?.DaysLeft;
        // Shows the banner when 14 or fewer days remain, zero and negative values included: 10
        // shows it, 15 hides it; with no license it is hidden.
        if (days.HasValue && days.Value <= 14)
        {
            LicenseBanner.Visibility = Visibility.Visible;
            LicenseBannerText.Text = Loc.T("lic.expiring_banner", days.Value);
            return;
        }
        LicenseBanner.Visibility = Visibility.Collapsed;
    }

    public void ShowToast(string msg, bool ok)
    {
        ToastText.Text = msg;
        ToastIcon.Text = ok ? "\uE73E" : "\uE7BA";
        ToastIcon.SetResourceReference(TextBlock.ForegroundProperty, ok ? "Success" : "Warning");
        Toast.Visibility = Visibility.Visible;
        // Stopping before starting resets the countdown, so each new toast stays a full 3.2
        // seconds.
        _toastTimer.Stop();
        _toastTimer.Start();
    }

    private void Shift_Click(object s, System.Windows.RoutedEventArgs e)
    {
        // Either permission is enough to open the cash page.
        if (Session.Can("CASH") || Session.Can("POS"))
            Navigate("cash");
    }

    private void Lang_Click(object s, System.Windows.RoutedEventArgs e)
    {
        var menu = new ContextMenu();
        foreach (var (code, name) in new[] { ("ku", "کوردی (سۆرانی)"), ("ar", "العربية"), ("en", "English") })
        {
            var it = new MenuItem { Header = name, IsChecked = Loc.I.Lang == code };
            it.Click += (_, _) =>
            {
                Loc.I.SetLanguage(code);
                Settings.Set("language", code);
                // Re-navigating rebuilds a non-kept page in the new language; a kept page such as
                // POS is reused as it is.
                Navigate(_current!);
            };
            menu.Items.Add(it);
        }
        menu.PlacementTarget = (System.Windows.UIElement)s;
        menu.IsOpen = true;
    }

    private void Theme_Click(object s, System.Windows.RoutedEventArgs e)
    {
        // Any current value other than "dark" switches to dark.
        var t = Theme.Current == "dark" ? "light" : "dark";
        Theme.Apply(t);
        Settings.Set("theme", t);
    }

    private void OnKeys(object s, KeyEventArgs e)
    {
        if (e.Key == Key.F2 && Session.Can("POS"))
        { Navigate("pos"); e.Handled = true; }
        else if (e.Key == Key.F11)
        {
            // windowed ↔ borderless fullscreen on the current monitor
            WindowStyle = WindowStyle == WindowStyle.None ? WindowStyle.SingleBorderWindow : WindowStyle.None;
            // Going through Normal before Maximized re-applies the maximized size with the new
            // border style.
            WindowState = WindowState.Normal; WindowState = WindowState.Maximized;
            e.Handled = true;
        }
    }

    // ---- auto-lock: lock the session after N minutes of no input -------------
    private DateTime _lastInput = DateTime.Now;
    /// <summary>
    /// Idle time is checked every 15 seconds, so a lock can come up to 15 seconds after the limit.
    /// </summary>
    private readonly DispatcherTimer _idle = new() { Interval = TimeSpan.FromSeconds(15) };
    public const string AutoLockKey = "auto_lock_minutes";

    private void StartIdleLock()
    {
        // PreProcessInput sees input for the whole application, so activity in any of its windows
        // resets the idle time.
        PreProcessInputEventHandler h = (_, e) =>
        {
            if (e.StagingItem.Input is MouseEventArgs or KeyboardEventArgs or TouchEventArgs or StylusEventArgs)
                _lastInput = DateTime.Now;
        };
        InputManager.Current.PreProcessInput += h;
        // InputManager.Current is shared across the application, so the handler is removed when
        // this window closes.
        Closed += (_, _) => { InputManager.Current.PreProcessInput -= h; _idle.Stop(); };
        _idle.Tick += (_, _) =>
        {
            // Defaults to 5 minutes; a value of 0 or less turns auto-lock off.
            long mins = Settings.GetLong(AutoLockKey, 5);
            if (mins <= 0 || _loggingOut) return;
            // With mins = 5 and the last input 4.9 minutes ago, the tick returns and checks again
            // later.
            if ((DateTime.Now - _lastInput).TotalMinutes < mins) return;
            // never lock over a dialog or another window
            if (OwnedWindows.Count > 0
                || System.Linq.Enumerable.Any(System.Windows.Application.Current.Windows.OfType<Window>(), w => !ReferenceEquals(w, this) && w.IsVisible))
                return;
            // Reached only when the limit has passed and no other window of the application is
            // visible.
            AutoLock();
        };
        _idle.Start();
    }

    private void AutoLock()
    {
        // keep the cashier's order: park it, then bounce to login
        if (_kept.TryGetValue("pos", out var posEl) && posEl is PosPage pos && pos.HasItems)
            pos.HoldAs(Loc.T("pos.auto_held") + " " + DateTime.Now.ToString("HH:mm"));
        Audit.Write("auto.lock", Session.User?.Username);
        // Set before Close so OnClosing returns early without prompts and without shutting the
        // application down.
        _loggingOut = true;
        Close();
        App.ShowLogin();
    }

    /// <summary>
    /// Called by Updater before installer launch. Parks a live POS cart (same as
    /// AutoLock) and suppresses the exit confirmation, so an update install
    /// doesn't prompt twice.
    /// </summary>
    public void ExitForUpdate()
    {
        if (_kept.TryGetValue("pos", out var posEl) && posEl is PosPage pos && pos.HasItems)
            pos.HoldAs(Loc.T("pos.auto_held") + " " + DateTime.Now.ToString("HH:mm"));
        // Only parks the cart and sets the flag; the window is not closed here.
        _loggingOut = true;
    }

    // ---- auto-update: check the network version file; one-click install -------
    private void CheckForUpdate()
    {
        // Owner/manager only: a cashier must not bump into a surprise install prompt.
        var role = Session.User?.Role;
        // Any other role, or no user, skips the check.
        if (role is not ("OWNER" or "MANAGER")) return;
        try
        {
            var found = Updater.FindNewer();
            // A version the user declined before is not offered again; the comparison uses its
            // string form.
            if (found == null || Settings.Get("upd_skip", "") == found.Value.version.ToString()) return;
            var v = found.Value.version;
            // Shows the found version as major.minor.build next to the current one.
            if (Ui.Confirm(Loc.T("upd.found", $"{v.Major}.{v.Minor}.{v.Build}", Updater.CurrentText)))
                Updater.Install(found.Value.src, this);
            else
                Settings.Set("upd_skip", v.ToString());
        }
        catch (Exception ex) { Log.Error("update check", ex); }
    }

    private void Logout_Click(object s, System.Windows.RoutedEventArgs e)
    {
        // Unlike auto-lock, logout does not park the cart; it asks before dropping it and stays if
        // the user refuses.
        if (_kept.TryGetValue("pos", out var posEl) && posEl is PosPage pos && pos.HasItems
            && !Ui.Confirm(Loc.T("pos.leave_cart"))) return;
        Audit.Write("logout", Session.User?.Username);
        _loggingOut = true;
        Close();
        App.ShowLogin();
    }

    private void OnClosing(object? s, System.ComponentModel.CancelEventArgs e)
    {
        // Logout, auto-lock and update exit all set this flag before the window closes.
        if (_loggingOut) return; // logging out → reopen login, no exit confirm
        if (_kept.TryGetValue("pos", out var posEl) && posEl is PosPage pos && pos.HasItems
            && !Ui.Confirm(Loc.T("pos.leave_cart")))
        { e.Cancel = true; return; }
        // Refusing either prompt cancels the close and the window stays open.
        if (!Ui.Confirm(Loc.T("app.exit_confirm"))) { e.Cancel = true; return; }
        // Final once-a-day backup before the exit (local, then cloud best-effort).
        try { BackupService.AutoBackupIfDue(); } catch { }
        // Backup errors are swallowed so that they cannot block the exit.
        try { BackupService.CloudBackupIfDue(true); } catch { }
        Audit.Write("app.exit", Session.User?.Username);
        // Shutdown is called here because logout and auto-lock close this window without ending
        // the application.
        System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// Key also names the localized text "nav.{Key}"; Keep selects caching in Navigate.
    /// </summary>
    private record NavDef(string Key, string Icon, string? Perm, Func<FrameworkElement> Make, bool Keep = false);
}
