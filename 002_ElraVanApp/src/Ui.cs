/*
 * Shared UI helpers: message dialogs, a wrapper that turns exceptions into messages, icon blocks,
 * toasts, file and folder pickers, and an app restart. Dialog titles come from Loc so they follow
 * the current language. The pickers are owned by SdWindow.ActiveOwner, so they open over the
 * window in use.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ElraVan.Core;
using ElraVan.Core.Services;
using Microsoft.Win32;

namespace ElraVan.App;

public static class Ui
{
    // Start a fresh copy of the app, then let each main window exit for the update
    // and shut down. If the new copy cannot start, an error is shown and this copy
    // keeps running.
    public static void Restart()
    {
        try
        {
            var exe = Environment.ProcessPath;
            // The single-instance mutex is released first. Otherwise the new copy would find it
            // held, report that the app is already running and exit.
            App.ReleaseSingleInstance();
            Process.Start(new ProcessStartInfo(exe!) { UseShellExecute = true });
        }
        catch (Exception ex) { Error(ex.Message); return; }
        // This point is reached only if the new process started, because a failed start shows the
        // error and returns above.
        foreach (var w in Application.Current.Windows.OfType<ElraVan.App.Views.MainWindow>())
            w.ExitForUpdate();
        Application.Current.Shutdown();
    }

    public static void Info(string msg, string? title = null)
        => MessageDialog.Show(msg, title ?? Loc.T("app.name"), MessageDialog.Kind.Info, false);

    public static void Success(string msg)
        => MessageDialog.Show(msg, Loc.T("app.name"), MessageDialog.Kind.Success, false);

    public static void Error(string msg)
        => MessageDialog.Show(msg, Loc.T("dlg.error"), MessageDialog.Kind.Error, false);

    public static bool Confirm(string msg, bool danger = false)
        => MessageDialog.Show(msg, Loc.T("dlg.confirm"),
            danger ? MessageDialog.Kind.Danger : MessageDialog.Kind.Confirm,
            true);

    /// <summary>Run an action; translate BusinessException to a friendly message.</summary>
    public static bool Run(Action a)
    {
        // A BusinessException shows its translated message and is not logged. Any other exception
        // is logged and shown with the generic text. Both return false so the caller can stop.
        try { a(); return true; }
        catch (BusinessException b) { Error(Loc.T(b.Key, b.Args)); return false; }
        catch (Exception e) { Log.Error("action", e); Error(Loc.T("err.unexpected") + "\n\n" + e.Message); return false; }
    }

    /// <summary>
    /// Nothing is shown when the main window is not a MainWindow, for example while the login
    /// window is the only one open.
    /// </summary>
    public static void Toast(string msg, bool ok = true)
        => (Application.Current.MainWindow is Views.MainWindow m ? m : null)?.ShowToast(msg, ok);

    /// <summary>An icon (and text) rendered with the icon font.</summary>
    public static TextBlock Icon(string glyph, double size = 16)
        => new()
        {
            Text = glyph,
            FontFamily = (FontFamily)Application.Current.Resources["IconFont"],
            FontSize = size,
            VerticalAlignment = VerticalAlignment.Center
        };

    public static object IconText(string glyph, string text)
    {
        var sp = new StackPanel { Orientation = Orientation.Horizontal };
        var ic = Icon(glyph, 15);
        ic.Margin = new Thickness(0, 0, 8, 0);
        sp.Children.Add(ic);
        sp.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
        return sp;
    }

    public static string? SaveFile(string defaultName, string filter, string? folder = null)
    {
        // Save dialogs start in AppPaths.Reports unless a folder is given. Open dialogs get an
        // empty start folder, which leaves the choice to the dialog.
        var dlg = new SaveFileDialog { FileName = defaultName, Filter = filter,
            InitialDirectory = folder ?? AppPaths.Reports };
        return dlg.ShowDialog(SdWindow.ActiveOwner()) == true ? dlg.FileName : null;
    }

    public static string? OpenFile(string filter, string? folder = null)
    {
        var dlg = new OpenFileDialog { Filter = filter, InitialDirectory = folder ?? "" };
        return dlg.ShowDialog(SdWindow.ActiveOwner()) == true ? dlg.FileName : null;
    }

    /// <summary>A folder chooser owned by the active window.</summary>
    public static string? PickFolder(string title)
    {
        var dlg = new OpenFolderDialog { Title = title };
        return dlg.ShowDialog(SdWindow.ActiveOwner()) == true ? dlg.FolderName : null;
    }

    public static void OpenInExplorer(string path)
    {
        try
        {
            // An existing file is passed with /select, so Explorer opens its folder with the file
            // highlighted. Any other path is opened directly, and failures are ignored.
            Process.Start("explorer.exe", File.Exists(path)
                ? $"/select,\"{path}\"" : $"\"{path}\"");
        }
        catch { /* best effort */ }
    }
}
