/*
 * Runs the license activation window. It shows this machine's code and the state of the current
 * license or trial. The user can copy or save that code, and can paste or load a license key.
 * Activate_Click checks the key against the machine code, stores it in the license file and has
 * App reload the license. The dialog closes with true after a successful activation or when the
 * user continues the trial, and with false on exit.
 */
using System;
using System.IO;
using System.Windows;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;
using ElraVan.Licensing;

namespace ElraVan.App.Views;

public partial class ActivationWindow : SdWindow
{
    public ActivationWindow()
    {
        InitializeComponent();
        Foot.Content = Brand.Copyright(11.5);
        CodeBox.Text = App.MachineCode;
        // With no loaded license the status counts as Missing. Any other status shows the text
        // found under "lic." plus the status name.
        var status = App.License?.Status ?? LicenseStatus.Missing;
        if (status != LicenseStatus.Missing)
            ShowStatus(Loc.T("lic." + status));
        // Trial text and the trial button appear only when no license exists. A license that is
        // present but not valid keeps its own status message.
        if (App.TrialActive && status == LicenseStatus.Missing)
        {
            ShowStatus(Loc.T("trial.active", App.TrialState.DaysLeft), true);
            TrialBtn.Content = Loc.T("trial.continue", App.TrialState.DaysLeft);
            TrialBtn.Visibility = Visibility.Visible;
        }
        else if (status == LicenseStatus.Missing)
            ShowStatus(Loc.T("trial.ended"));
        // The backup button appears only when the database holds at least one sale or one product.
        BackupBtn.Visibility = (Db.Scalar<long>("SELECT COUNT(*) FROM sales") > 0 || Db.Scalar<long>("SELECT COUNT(*) FROM products") > 0)
            ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ShowStatus(string text, bool ok = false)
    {
        StatusBox.Visibility = Visibility.Visible;
        StatusText.Text = text;
        // Resource references are used instead of fixed brushes, so the box follows later changes
        // to those resources; ok chooses the success colours over the warning ones.
        StatusBox.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, ok ? "SuccessSoft" : "WarningSoft");
        StatusText.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, ok ? "Success" : "Warning");
    }

    private void CopyCode_Click(object s, RoutedEventArgs e)
    {
        Clipboard.SetText(App.MachineCode);
        ShowStatus(Loc.T("act.copied"), true);
    }

    private void SaveCode_Click(object s, RoutedEventArgs e)
    {
        // The suggested file name includes the computer name and the folder defaults to the
        // desktop. A null path means the user cancelled.
        var path = Ui.SaveFile("ElraVan-MachineCode-" + Environment.MachineName + ".txt", "Text|*.txt", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        if (path == null) return;
        File.WriteAllText(path, $"ElraVan Supermarket and Market\r\nMachine code: {App.MachineCode}\r\nComputer: {Environment.MachineName}\r\nDate: {DateTime.Now:yyyy-MM-dd HH:mm}\r\n");
        ShowStatus(Loc.T("act.code_saved"), true);
    }

    private void OpenFile_Click(object s, RoutedEventArgs e)
    {
        var path = Ui.OpenFile("ElraVan license|*.lic;*.txt|All|*.*");
        // Text loaded from a file goes straight into activation, so an invalid file shows its
        // status at once.
        if (path != null) { KeyBox.Text = File.ReadAllText(path); Activate_Click(s, e); }
    }

    private void Activate_Click(object s, RoutedEventArgs e)
    {
        // Surrounding whitespace is trimmed before the check, and this trimmed text is what gets
        // saved.
        var text = KeyBox.Text.Trim();
        if (text.Length == 0) { ShowStatus(Loc.T("act.enter_key")); return; }
        var check = LicenseCodec.Check(text, App.MachineCode);
        if (!check.IsValid) { ShowStatus(Loc.T("lic." + check.Status)); return; }
        // The data folder is created first so that writing the license file works on a fresh
        // install.
        Directory.CreateDirectory(AppPaths.Data);
        File.WriteAllText(AppPaths.LicenseFile, text);
        Settings.Set("last_seen", Clock.Now());
        Log.Info("Activated license " + check.Info!.LicenseId + " for " + check.Info.Licensee);
        // The key is written before CheckLicense runs so that App reloads the newly saved license.
        App.CheckLicense();
        // The licensee becomes the market name only when no market name has been set yet.
        if (string.IsNullOrWhiteSpace(Settings.Get("market_name", ""))) Settings.Set("market_name", check.Info.Licensee);
        Ui.Success(Loc.T("act.success", check.Info.Licensee));
        DialogResult = true;
    }

    private void Backup_Click(object s, RoutedEventArgs e)
    {
        var folder = Ui.PickFolder(Loc.T("backup.pick_folder"));
        if (folder == null) return;
        // The backup runs inside Ui.Run, and the saved path is reported only after CreateBackup
        // returns.
        Ui.Run(() => { var p = BackupService.CreateBackup("manual", folder); Ui.Success(Loc.T("backup.saved_to", p)); });
    }

    /// <summary>
    /// Trial and Exit only set the dialog result, and the caller acts on true or false.
    /// </summary>
    private void Trial_Click(object s, RoutedEventArgs e) => DialogResult = true;
    private void Exit_Click(object s, RoutedEventArgs e) => DialogResult = false;
}
