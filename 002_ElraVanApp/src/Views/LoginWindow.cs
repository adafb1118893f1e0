/*
 * Runs the sign-in window: it prefills credentials saved for the current Windows user or, failing
 * that, the last user name, then checks them through `Auth.Login`. Five failed attempts block
 * further checks for 30 seconds. A successful login sets `Session.User`, saves the user name,
 * stores or deletes the remembered credentials according to the checkbox, writes an audit entry
 * and closes the window with `DialogResult` true.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ElraVan.Core;
using ElraVan.Core.Services;
using ElraVan.Licensing;

namespace ElraVan.App.Views;

public partial class LoginWindow : SdWindow
{
    /// <summary>
    /// Failed attempts since the last lockout; reset only by the 30-second timer.
    /// </summary>
    private int _fails;
    private static string RememberFile => Path.Combine(AppPaths.Data, "login.dat");

    public LoginWindow()
    {
        InitializeComponent();
        Brand.ApplyLogo(LogoImg);
        Foot.Content = Brand.Copyright(11.5);
        MarketText.Text = Settings.Get("market_name");
        UpdateLicenseText();

        var (rememberUser, rememberPwd) = ReadRemembered();
        if (rememberUser != null)
        {
            UserBox.Text = rememberUser;
            PwdBox.Password = rememberPwd ?? "";
            RememberBox.IsChecked = true;
            // Focus is set on `Loaded`, once the window's controls are shown.
            Loaded += (_, _) => SignInBtn.Focus();
        }
        else
        {
            UserBox.Text = Settings.Get("last_user");
            Loaded += (_, _) => { if (string.IsNullOrEmpty(UserBox.Text)) UserBox.Focus(); else PwdBox.Focus(); };
        }
        // Typing a new user name hides any earlier error message.
        UserBox.TextChanged += (_, _) => ErrorText.Visibility = Visibility.Collapsed;
    }

    private void UpdateLicenseText()
    {
        // Shows days left for a trial, else the licensee plus days left for non-perpetual
        // licences; with neither, the text is left unchanged.
        if (App.IsTrial)
            LicenseText.Text = Loc.T("trial.banner", App.TrialState.DaysLeft);
        else if (App.License?.Info is { } i)
            LicenseText.Text = Loc.T("lic.licensed_to", i.Licensee) + (i.IsPerpetual ? "" : "  ·  " + Loc.T("lic.days_left", App.License.DaysLeft));
    }

    private void Login_Click(object s, RoutedEventArgs e)
    {
        var u = (UserBox.Text ?? "").Trim();
        if (u.Length == 0) { UserBox.Focus(); return; }
        // Checked before `Auth.Login`, so no credentials are tested while locked out.
        if (_fails >= 5) { Fail(Loc.T("login.too_many")); return; }
        var user = Auth.Login(u, PwdBox.Password);
        if (user == null)
        {
            _fails++;
            Fail(Loc.T("login.failed"));
            Audit.Write("login.failed", u);
            // Reached only once per lockout, because later clicks return at the check above, so a
            // single timer runs at a time.
            if (_fails >= 5)
            {
                var t = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
                t.Tick += (_, _) => { _fails = 0; t.Stop(); ErrorText.Visibility = Visibility.Collapsed; };
                t.Start();
            }
            return;
        }
        Session.User = user;
        Settings.Set("last_user", user.Username);
        if (RememberBox.IsChecked == true) Remember(user.Username, PwdBox.Password); else Forget();
        Audit.Write("login", user.Username);
        DialogResult = true;
    }

    private void Fail(string msg)
    {
        ErrorText.Text = msg; ErrorText.Visibility = Visibility.Visible;
        PwdBox.Clear(); PwdBox.Focus();
    }

    private void Lang_Click(object s, RoutedEventArgs e)
    {
        var code = (string)((Button)s).Tag;
        Loc.I.SetLanguage(code);
        Settings.Set("language", code);
        // License text is built from localised strings when assigned, so it must be rebuilt after
        // a language change.
        UpdateLicenseText();
    }

    private static void Remember(string user, string pwd)
    {
        try
        {
            // Stores "user\npassword" encrypted with Windows DPAPI for the current user, with a
            // fixed entropy string; a failure is only logged, so login still succeeds.
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(user + "\n" + pwd), Encoding.UTF8.GetBytes("ElraVan.Login"), DataProtectionScope.CurrentUser);
            File.WriteAllBytes(RememberFile, data);
        }
        catch (Exception ex) { Log.Error("remember", ex); }
    }

    public static void Forget()
    {
        // Errors are ignored, so a file that cannot be deleted just stays.
        try { if (File.Exists(RememberFile)) File.Delete(RememberFile); } catch { }
    }

    private static (string? u, string? p) ReadRemembered()
    {
        try
        {
            if (!File.Exists(RememberFile)) return (null, null);
            var bytes = File.ReadAllBytes(RememberFile);
            // Unprotecting fails under another Windows account or on a damaged file; the catch
            // then returns (null, null) and the window falls back to `last_user`.
            var plain = Encoding.UTF8.GetString(ProtectedData.Unprotect(bytes, Encoding.UTF8.GetBytes("ElraVan.Login"), DataProtectionScope.CurrentUser));
            var i = plain.IndexOf('\n');
            // Splits at the first newline: "admin\npass1" gives ("admin", "pass1"), and data with
            // no newline is treated as nothing remembered.
            return i < 0 ? (null, null) : (plain[..i], plain[(i + 1)..]);
        }
        catch { return (null, null); }
    }
}
