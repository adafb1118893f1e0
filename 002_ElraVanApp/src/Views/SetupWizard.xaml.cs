/*
 * First-run wizard that walks five panels (P0–P4) indexed by _step, with Show redrawing the
 * visible panel, texts, buttons and step list. Language and theme handlers save and apply their
 * choice at once, then call Show to re-render. Next_Click validates steps 1 and 2 before
 * advancing, and on the last step Finish writes all settings and default categories. When no user
 * exists yet, Finish also creates the owner, optionally seeds demo data and opens a shift.
 * Restore_Click swaps in a backup database and can close the wizard without Finish.
 */
using System.Windows;
using System.Windows.Controls;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Views;

/// <summary>First-launch guide: language and theme → market → owner account → printer → opening cash.
/// Language and theme apply at once; everything else is saved on Finish.</summary>
public partial class SetupWizard : SdWindow
{
    private int _step;
    /// <summary>
    /// Set only after the constructor has filled the controls, so the change events that setting
    /// SelectedValue and IsChecked raise there neither write settings nor re-render.
    /// </summary>
    private bool _ready;        // ignore control events while populating
    /// <summary>
    /// Both arrays are indexed by step and must stay at five entries to match P0–P4 and the step ==
    /// 4 checks.
    /// </summary>
    private readonly string[] _titles = { "wiz.s0", "wiz.s1", "wiz.s2", "wiz.s3", "wiz.s4" };
    private readonly string[] _hints  = { "wiz.h0", "wiz.h1", "wiz.h2", "wiz.h3", "wiz.h4" };

    public SetupWizard()
    {
        InitializeComponent();
        Foot.Content = Brand.Copyright(11.5);

        LangBox.ItemsSource = new[]
        {
            new KeyValuePair<string, string>("ku", "کوردی (سۆرانی)"),
            new KeyValuePair<string, string>("ar", "العربية"),
            new KeyValuePair<string, string>("en", "English"),
        };
        LangBox.DisplayMemberPath = "Value";
        LangBox.SelectedValuePath = "Key";
        LangBox.SelectedValue = Loc.I.Lang;

        (Theme.Current == "light" ? LightRb : DarkRb).IsChecked = true;

        // Uses the saved market name, then the licensee name, then empty.
        MarketName.Text  = Settings.Get("market_name", App.License?.Info?.Licensee ?? "");
        MarketPhone.Text = App.License?.Info?.Phone ?? "";

        PrinterBox.ItemsSource = Printers();
        // Index 0 is the default printer when one exists, because of the ordering in Printers.
        if (PrinterBox.Items.Count > 0) PrinterBox.SelectedIndex = 0;

        _ready = true;
        Show(0);
    }

    public static List<string> Printers()
    {
        var list = new List<string>();
        try
        {
            using var srv = new System.Printing.LocalPrintServer();
            list.AddRange(srv.GetPrintQueues().Select(q => q.FullName));
        }
        catch { /* no printer service */ }
        string def = "";
        try { def = System.Printing.LocalPrintServer.GetDefaultPrintQueue().FullName; } catch { }
        // Sorting on a bool descending puts the default queue first and the rest alphabetically;
        // queues B, A, Def with default Def give Def, A, B. If the default lookup fails, def stays
        // empty and the list is plain alphabetical.
        return list.OrderByDescending(p => p == def).ThenBy(p => p).ToList();
    }

    private void Show(int step)
    {
        _step = step;
        var panels = new[] { P0, P1, P2, P3, P4 };
        foreach (var (p, i) in panels.Select((p, i) => (p, i))) p.Visibility = i == step ? Visibility.Visible : Visibility.Collapsed;

        StepTitle.Text = Loc.T(_titles[step]);
        StepHint.Text  = Loc.T(_hints[step]);
        // Hidden rather than Collapsed keeps the button's layout space on the first step.
        BackBtn.Visibility = step == 0 ? Visibility.Hidden : Visibility.Visible;
        NextBtn.Content = Loc.T(step == 4 ? "wiz.finish" : "btn.next");

        var accent = (System.Windows.Media.Brush)FindResource("Accent");
        var muted  = (System.Windows.Media.Brush)FindResource("BorderBrush");
        var ok     = (System.Windows.Media.Brush)FindResource("Success");
        // Earlier steps show a check mark on the Success brush, the current one gets Accent at
        // full opacity, and later ones are numbered on the border brush at 0.7. On step 2 the
        // badges read ✓, ✓, 3, 4, 5.
        StepList.ItemsSource = _titles.Select((t, i) => new
        {
            Num   = i < step ? "✓" : (i + 1).ToString(),
            Title = Loc.T(t),
            Bg    = i < step ? ok : i == step ? accent : muted,
            Op    = i == step ? 1.0 : 0.7,
        }).ToList();
    }

    private void Lang_Changed(object s, SelectionChangedEventArgs e)
    {
        if (!_ready || LangBox.SelectedValue is not string code) return;
        Loc.I.SetLanguage(code);
        Settings.Set("language", code);
        Show(_step);
    }

    private void Theme_Changed(object s, RoutedEventArgs e)
    {
        if (!_ready) return;
        string t = LightRb.IsChecked == true ? "light" : "dark";
        Theme.Apply(t);
        Settings.Set("theme", t);
        Show(_step);
    }

    private void Back_Click(object s, RoutedEventArgs e) { if (_step > 0) Show(_step - 1); }
    private void Cancel_Click(object s, RoutedEventArgs e) => DialogResult = false;

    private void Next_Click(object s, RoutedEventArgs e)
    {
        // Only steps 1 and 2 validate: market name is required, and the owner needs a name, a
        // username and a password of at least four characters that matches its confirmation.
        if (_step == 1 && string.IsNullOrWhiteSpace(MarketName.Text))
        { Ui.Error(Loc.T("err.required_field", Loc.T("set.market_name"))); MarketName.Focus(); return; }
        if (_step == 2)
        {
            if (string.IsNullOrWhiteSpace(OwnerName.Text) || string.IsNullOrWhiteSpace(OwnerUser.Text))
            { Ui.Error(Loc.T("err.required")); return; }
            if (OwnerPwd.Password.Length < 4) { Ui.Error(Loc.T("err.password_short")); return; }
            if (OwnerPwd.Password != OwnerPwd2.Password) { Ui.Error(Loc.T("err.password_mismatch")); return; }
        }
        if (_step < 4) { Show(_step + 1); return; }
        Finish();
    }

    private void Finish()
    {
        // When Ui.Run returns false, DialogResult is not set and the wizard stays open.
        if (!Ui.Run(() =>
        {
            Settings.Set("market_name",    MarketName.Text.Trim());
            Settings.Set("market_phone",   MarketPhone.Text.Trim());
            Settings.Set("market_address", MarketAddress.Text.Trim());
            // An empty currency field falls back to a fixed symbol, and Fmt is refreshed from the
            // stored value.
            Settings.Set("currency_symbol", string.IsNullOrWhiteSpace(Currency.Text) ? "د.ع" : Currency.Text.Trim());
            Fmt.CurrencySymbol = Settings.Get("currency_symbol");

            Settings.Set("printer",       PrinterBox.SelectedItem as string ?? "");
            Settings.Set("paper_width",   P58.IsChecked == true ? "58" : "80");
            Settings.Set("auto_print",    AutoPrint.IsChecked == true);
            Settings.Set("receipt_logo",  true);
            Settings.Set("allow_negative_stock", true);
            Settings.Set("auto_backup",   true);
            Settings.Set("backup_keep",   30L);
            Settings.Set("expiry_warn_days", 30L);
            Settings.Set("receipt_footer", Loc.T("rcpt.default_footer"));

            // Category names are written in the current language.
            foreach (var k in new[] { "cat.food", "cat.drinks", "cat.dairy", "cat.cleaning", "cat.vegetables", "cat.bakery" })
                Db.Exec("INSERT OR IGNORE INTO categories(name) VALUES(@n)", new { n = Loc.T(k) });

            // The owner, demo data and opening shift are created only when no user exists.
            // Session.User is set so these run as the owner, then cleared so nobody stays signed
            // in.
            if (!Auth.HasUsers())
            {
                Auth.CreateOwner(OwnerUser.Text.Trim(), OwnerName.Text.Trim(), OwnerPwd.Password);
                Session.User = Auth.Login(OwnerUser.Text.Trim(), OwnerPwd.Password);
                if (SampleData.IsChecked == true)
                    try { DemoData.Seed(Loc.I.Lang); } catch (Exception ex) { Log.Error("demo seed", ex); }
                Shifts.Open(Fmt.ParseMoney(OpeningCash.Text), "setup");
                Session.User = null;
            }

            // The completion flag is written last, after everything above has succeeded.
            Settings.Set("setup_done", true);
            Audit.Write("setup.done", MarketName.Text.Trim());
        })) return;

        DialogResult = true;
    }

    private void Restore_Click(object s, RoutedEventArgs e)
    {
        var file = Ui.OpenFile("ElraVan backup|*.sdb;*.db|All|*.*");
        if (file == null || !Ui.Confirm(Loc.T("backup.restore_confirm"), danger: true)) return;
        if (!Ui.Run(() => BackupService.Restore(file))) return;
        // The database is reopened and settings are reloaded before the restored state is checked.
        Db.Init(AppPaths.Database);
        Settings.Reload();
        Ui.Success(Loc.T("backup.restored"));
        // The wizard closes only if the restored database had finished setup and has users;
        // otherwise setup continues.
        if (Settings.GetBool("setup_done") && Auth.HasUsers()) DialogResult = true;
    }
}
