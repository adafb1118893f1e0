using System.Diagnostics;
using System.IO;
using System.Windows;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App;

/// <summary>Updates from an ElraVan-Setup*.exe put in Downloads or the Updates folder.</summary>
public static class Updater
{
    static Version Current => typeof(App).Assembly.GetName().Version ?? new Version(1, 0, 0, 0);
    /// <summary>Major.Minor.Build of the running program, without a "v".</summary>
    public static string CurrentText => $"{Current.Major}.{Current.Minor}.{Current.Build}";

    static IEnumerable<string> Folders =>
    [
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"),
        Path.Combine(AppPaths.Root, "Updates"),
    ];

    /// <summary>The version of an ElraVan Setup, or null for any other file.</summary>
    static Version? SetupVersion(string file)
    {
        try
        {
            var v = FileVersionInfo.GetVersionInfo(file);
            return $"{v.ProductName} {v.FileDescription}".Contains("ElraVan", StringComparison.OrdinalIgnoreCase)
                ? new Version(v.FileMajorPart, v.FileMinorPart, v.FileBuildPart, v.FilePrivatePart) : null;
        }
        catch { return null; }
    }

    /// <summary>The newest Setup that is newer than this program, if there is one.</summary>
    public static (string src, Version version)? FindNewer()
    {
        (string src, Version version)? best = null;
        foreach (var dir in Folders.Where(Directory.Exists))
            foreach (var file in Directory.EnumerateFiles(dir, "ElraVan-Setup*.exe"))
                if (SetupVersion(file) is { } v && v > Current && (best == null || v > best.Value.version))
                    best = (file, v);
        return best;
    }

    /// <summary>
    /// After the user agrees: a backup (on the computer that holds the database), the open cart
    /// parked, the Setup started, and this program shut down so the Setup can replace it.
    /// </summary>
    public static void Install(string installerPath, Window? owner)
    {
        if (SetupVersion(installerPath) is not { } v) { Ui.Error(Loc.T("upd.bad_file")); return; }
        var text = $"{v.Major}.{v.Minor}.{v.Build}";
        if (!(v > Current ? Ui.Confirm(Loc.T("upd.confirm", CurrentText, text)) : Ui.Confirm(Loc.T("upd.not_newer", text, CurrentText), true))) return;
        if (!Db.IsRemote && !Ui.Run(() => BackupService.CreateBackup("pre-update"))) return;
        (owner as Views.MainWindow)?.ExitForUpdate();
        try { Process.Start(new ProcessStartInfo(installerPath) { UseShellExecute = true }); }
        catch (Exception ex) { Log.Error("update", ex); Ui.Error(ex.Message); return; }
        Application.Current.Shutdown();
    }
}
