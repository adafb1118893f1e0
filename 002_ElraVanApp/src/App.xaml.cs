using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;
using Settings = ElraVan.Core.Services.Settings;
using ElraVan.App.Views;
using ElraVan.Licensing;

namespace ElraVan.App;

public partial class App : Application
{
    /// <summary>
    /// Holds the named mutex for the life of the process, so the single-instance lock stays taken
    /// until ReleaseSingleInstance or exit.
    /// </summary>
    static Mutex? _single;
    public static void ReleaseSingleInstance()
    {
        // Setting the field to null makes a second call do nothing. Restart calls this before
        // launching the new copy so that copy passes the check below.
        try { _single?.ReleaseMutex(); _single?.Dispose(); _single = null; } catch { }
    }

    /// <summary>Proportional UI typeface with a Segoe UI fallback.</summary>
    public static readonly FontFamily UiFont = new(new Uri("pack://application:,,,/"),
        "./Assets/Fonts/#NRT Reg, Segoe UI");
    public static LicenseCheck License { get; private set; } = null!;
    public static string MachineCode { get; private set; } = "";
    /// <summary>This computer's network settings (single / host / client).</summary>
    public static NetConfig Net { get; private set; } = new();

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // The mutex is created already owned. `first` is false when another process created it, so
        // a second copy exits before it touches any settings or the database.
        _single = new Mutex(true, "ElraVan.Supermarket.POS.SingleInstance", out var first);
        if (!first)
        {
            MessageBox.Show("ElraVan is already running.", "ElraVan", MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown(); return;
        }

        DispatcherUnhandledException += OnUnhandled;
        AppDomain.CurrentDomain.UnhandledException += (_, a)
            => Log.Error("domain", a.ExceptionObject as Exception ?? new Exception("unknown"));

        // Make Arabic text readable everywhere (proportional typeface, larger size).
        TextElement_SetDefaults();

        // Order matters: paths must exist before NetConfig loads, and a client must connect before
        // Db.Init so that Db.IsRemote is already set.
        try
        {
            AppPaths.Init();
            Net = NetConfig.Load();
            if (!string.IsNullOrWhiteSpace(Net.Terminal)) Shifts.Terminal = Net.Terminal.Trim();
            // The setup wizard language is not a saved setting yet, but the user
            // has already chosen one — pick it back up for the login screen and
            // the first-run wizard.
            try
            {
                var pick = Path.Combine(AppPaths.Data, "first-run-language.txt");
                if (File.Exists(pick)) Loc.I.SetLanguage(File.ReadAllText(pick).Trim());
            }
            catch { }
            // Network: a client (till / cashier PC) joins the main computer and
            // does no local database work. Everyone else owns their own database.
            if (Net.Role == "client" && !ConnectToMain()) { Shutdown(); return; }
            // When ConnectToMain falls back to standalone, Db is not remote and a local database
            // opens here.
            if (!Db.IsRemote) Db.Init(AppPaths.Database);
            // Only a host that owns a local database serves clients.
            if (Net.Role == "host" && !Db.IsRemote) StartServer();
        }
        catch (Exception ex)
        {
            Log.Error("startup", ex);
            MessageBox.Show("ElraVan could not open its database.\n\n" + ex.Message, "ElraVan",
                MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown(); return;
        }

        // Settings are only readable once the database is open. The first-run language choice is
        // just the default for a missing "language" setting.
        string firstLang = "ku";
        try
        {
            var pick = Path.Combine(AppPaths.Data, "first-run-language.txt");
            if (File.Exists(pick)) firstLang = File.ReadAllText(pick).Trim();
        }
        catch { }
        Loc.I.SetLanguage(Settings.Get("language", firstLang));
        Theme.Apply(Settings.Get("theme", "dark"));
        Fmt.CurrencySymbol = Settings.Get("currency_symbol", "د.ع");
        MachineCode = MachineId.GetCode();

        // With no valid key, the app continues only if the trial is active and the licence check
        // reported Missing (no key). Anything else goes to activation.
        if (!CheckLicense())
        {
            // No valid key — fall back to the free trial.
            if (!TrialActive || License.Status != LicenseStatus.Missing)
            {
                var act = new ActivationWindow();
                // A null dialog result counts as cancel. After activation, the app needs either a
                // valid key or a running trial.
                if (!(act.ShowDialog() ?? false) || (!CheckLicense() && !TrialActive)) { Shutdown(); return; }
            }
        }
        // Tablets sell through this program, so the web till starts only behind the licence or trial.
        ElraVan.App.Controls.WebLink.StartIfEnabled();

        // First run, or no user accounts yet: run the setup wizard.
        if (!Settings.GetBool("setup_done", false) || !Auth.HasUsers())
        {
            // Cancelling the wizard exits, so the login screen never runs without accounts.
            if (!(new SetupWizard().ShowDialog() ?? false)) { Shutdown(); return; }
        }

        // Scheduled backup, if one is due. Failures are logged and never block login.
        try { BackupService.AutoBackupIfDue(); }
        catch (Exception ex) { Log.Error("auto-backup", ex); }

        ShowLogin();
    }

    // ---------------- Network ----------------

    /// <summary>Connects this PC to the main computer, retrying if it is not up
    /// yet. Returns false if the cashier gives up (which exits the app).</summary>
    static bool ConnectToMain()
    {
        // Only Yes retries. No switches to standalone and saves it, so the next start does not try
        // the host. Cancel exits.
        while (true)
        {
            try
            {
                Db.InitRemote(Net.Host, Net.Port, Net.Key, Shifts.Terminal);
                Log.Info("Connected to main computer " + Net.Host);
                return true;
            }
            catch (Exception ex)
            {
                var choice = MessageBox.Show(
                    (ex is BusinessException be ? Loc.T(be.Key, be.Args) : ex.Message)
                    + "\n\n" + Loc.T("net.retry_q"),
                    "ElraVan", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                if (choice == MessageBoxResult.Yes) continue;       // try again
                if (choice == MessageBoxResult.No)
                {
                    // Fall back to owning a local (standalone) database.
                    Net.Role = "single"; Net.Save();
                    return true;
                }
                return false;
            }
        }
    }

    public static void StartServer()
    {
        try
        {
            // The key is generated once and saved, so clients set up with it still match after a
            // restart.
            if (string.IsNullOrWhiteSpace(Net.Key)) { Net.Key = NetConfig.NewKey(); Net.Save(); }
            NetServer.Start(Net.Port, Net.Key);
        }
        catch (Exception ex)
        {
            Log.Error("net server", ex);
            MessageBox.Show(Loc.T("net.server_failed", Net.Port) + "\n" + ex.Message,
                "ElraVan", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    public static Trial.State? TrialState { get; private set; }

    /// <summary>True when no valid license but the free trial is still running.</summary>
    public static bool IsTrial => License?.IsValid != true && TrialActive;
    /// <summary>
    /// The state is cached after the first successful read. A failed read returns false without
    /// caching, so the next call tries again. MachineCode must be set before the first call.
    /// </summary>
    public static bool TrialActive
    {
        get
        {
            if (TrialState == null)
                try { TrialState = Trial.Get(MachineCode, AppPaths.Data); }
                catch { return false; }
            return TrialState.Active;
        }
    }

    public static bool CheckLicense()
    {
        var key = File.Exists(AppPaths.LicenseFile) ? File.ReadAllText(AppPaths.LicenseFile) : null;
        // Watermark of the latest time this copy has run, so a reset system
        // clock cannot bring an expired or trial-time key back to life.
        DateTime? lastSeen = null;
        try
        {
            var s = Settings.Get("last_seen", "");
            // A missing or unparsable value leaves lastSeen null, which the check receives as no
            // watermark.
            if (!string.IsNullOrEmpty(s)) lastSeen = Clock.Parse(s);
        }
        catch { }
        License = LicenseCodec.Check(key, MachineCode, lastSeen);
        if (License.IsValid)
        {
            try
            {
                // The watermark only moves forward, and only while the licence is valid.
                if (lastSeen == null || DateTime.Now > lastSeen.Value)
                    Settings.Set("last_seen", Clock.Now());
            }
            catch { }
        }
        return License.IsValid;
    }

    public static void ShowLogin()
    {
        // Clears any previous user so logging out and back in starts with no session.
        Session.User = null;
        if (new LoginWindow().ShowDialog() == true)
        {
            var main = new MainWindow();
            Current.MainWindow = main;
            main.Show();
        }
        else
        {
            Current.Shutdown();
        }
    }

    static void TextElement_SetDefaults()
    {
        // OverrideMetadata can only be applied once per type, so this runs once, before any window
        // exists.
        TextElement.FontFamilyProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(UiFont));
        TextElement.FontSizeProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(14.0));
        TextOptionsHelper();
    }

    static void TextOptionsHelper()
    {
        // Display-grade (GDI) rendering keeps Arabic comfortable at small sizes.
        System.Windows.Media.TextOptions.TextFormattingModeProperty
            .OverrideMetadata(typeof(Window),
                new FrameworkPropertyMetadata(TextFormattingMode.Display,
                    FrameworkPropertyMetadataOptions.Inherits));
    }

    void OnUnhandled(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // Marking the exception handled stops WPF from ending the process.
        e.Handled = true; // keep app usable; expected errors shown here
        if (e.Exception is BusinessException b) Ui.Error(Loc.T(b.Key, b.Args));
        else { Log.Error("ui", e.Exception); Ui.Error(Loc.T("err.unexpected") + "\n\n" + e.Exception.Message); }
    }

    /// <summary>
    /// Each step is guarded separately, so one failure still lets the others run.
    /// </summary>
    protected override void OnExit(ExitEventArgs e)
    {
        try { ElraVan.Web.WebPos.Stop(); } catch { }
        try { Db.CloseAll(); } catch { }
        base.OnExit(e);
    }
}

public static class Theme
{
    public static string Current { get; private set; } = "dark";

    public static void Apply(string theme)
    {
        // Any value other than "light" becomes dark.
        Current = theme == "light" ? "light" : "dark";
        var dict = new ResourceDictionary
        {
            Source = new Uri($"Themes/{(Current == "light" ? "Light" : "Dark")}.xaml", UriKind.Relative)
        };
        // App.xaml puts the theme as merged dictionary 0. Replacing that slot swaps every
        // DynamicResource at once.
        Application.Current.Resources.MergedDictionaries[0] = dict;
        // The native title bar follows the app theme, not the Windows setting.
        foreach (Window w in Application.Current.Windows)
            SdWindow.ApplyTitleBar(w);
    }
}
