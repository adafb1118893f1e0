/*
 * Makes, checks, lists, restores and prunes copies of the local SQLite database, and also copies
 * backups into a Google Drive folder. CreateBackup copies the live file with SQLite's online
 * backup API and keeps the result only if Verify accepts it. Restore, AutoBackupIfDue and
 * BackupToGoogleDrive all build on CreateBackup. The schedules live in Settings: a day stamp for
 * the daily backup and a timestamp for the cloud one. CreateBackup, Restore and the two schedulers
 * refuse or skip when Db.IsRemote is set.
 */
using System.Data.Common;
using Dapper;
using Microsoft.Data.Sqlite;
using ElraVan.Core.Data;

namespace ElraVan.Core.Services;

public static class BackupService
{
    /// <summary>
    /// Extension of every backup file; the GDrive constants are Settings keys for the cloud
    /// schedule.
    /// </summary>
    public const string Ext = ".sdb";
    public const string GDriveEnabled = "gdrive_enabled";
    public const string GDriveFolder = "gdrive_folder";
    public const string GDriveHours = "gdrive_hours";
    public const string GDriveLast = "gdrive_last";

    public static string CreateBackup(string tag = "manual", string? targetFolder = null)
    {
        if (Db.IsRemote) throw new BusinessException("err.backup_on_host");
        var dir = targetFolder ?? AppPaths.Backups;
        Directory.CreateDirectory(dir);
        // The file name carries the tag and time, e.g. tag "auto" gives
        // ElraVan-auto-yyyyMMdd-HHmmss.sdb.
        var file = Path.Combine(dir, $"ElraVan-{tag}-{DateTime.Now:yyyyMMdd-HHmmss}{Ext}");
        // Pooling=False on the destination means no handle to the new file is kept after the
        // block.
        using (var src = new SqliteConnection(Db.ConnectionString(AppPaths.Database)))
        using (var dst = new SqliteConnection(Db.ConnectionString(file) + ";Pooling=False"))
        {
            src.Open();
            dst.Open();
            src.BackupDatabase(dst);
            // Switching the copy to DELETE journal mode leaves one self-contained file with no
            // -wal side file.
            dst.Execute("PRAGMA journal_mode=DELETE");
        }
        // Drops pooled connections so no handle stays open on either file before it is verified or
        // deleted.
        SqliteConnection.ClearAllPools();
        if (!Verify(file, out var why))
        {
            // A copy that fails the check is removed, so it never appears as a restorable backup.
            try { File.Delete(file); } catch { }
            throw new BusinessException("err.backup_verify", why);
        }
        Log.Info("Backup created: " + file);
        return file;
    }

    /// <summary>
    /// A file passes only if it opens read-only, passes the integrity check, has the settings,
    /// products and sales tables, and has a user_version no higher than Db.SchemaVersion. Any
    /// exception counts as a failure, with its message returned.
    /// </summary>
    public static bool Verify(string file, out string message)
    {
        message = "";
        try
        {
            // Opening read-only and unpooled means a check can't change the file or keep it open.
            var b = new SqliteConnectionStringBuilder
            { DataSource = file, Mode = SqliteOpenMode.ReadOnly, Pooling = false };
            using var c = new SqliteConnection(b.ToString());
            c.Open();
            var integrity = c.ExecuteScalar<string>("PRAGMA integrity_check");
            if (integrity != "ok") { message = integrity!; return false; }
            var tables = c.ExecuteScalar<long>(
                "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name IN ('settings','products','sales')");
            // Fewer than 3 of the named tables means some other SQLite file.
            if (tables < 3) { message = "not a ElraVan database"; return false; }
            var version = c.ExecuteScalar<int>("PRAGMA user_version");
            // A file whose user_version is above Db.SchemaVersion is refused, e.g. 12 when the
            // schema version is 11.
            if (version > Db.SchemaVersion) { message = "newer version"; return false; }
            return true;
        }
        catch (Exception ex)
        {
            message = ex.Message;
            return false;
        }
        finally
        {
            SqliteConnection.ClearAllPools();
        }
    }

    public static List<BackupFile> List()
    {
        if (!Directory.Exists(AppPaths.Backups)) return new();
        // Newest first by creation time, while Created reports the last write time.
        return new DirectoryInfo(AppPaths.Backups).GetFiles("*" + Ext)
            .OrderByDescending(f => f.CreationTime)
            .Select(f => new BackupFile { Path = f.FullName, Created = f.LastWriteTime, Size = f.Length })
            .ToList();
    }

    // Takes a safety backup of the current database first;
    // if replacing the file fails, the safety copy is put back.
    public static void Restore(string file)
    {
        if (Db.IsRemote) throw new BusinessException("err.backup_on_host");
        if (!Verify(file, out var why)) throw new BusinessException("err.backup_invalid", why);
        // The safety copy is taken while the current database is still open and valid.
        var safety = CreateBackup("pre-restore");
        Db.CloseAll();
        var target = AppPaths.Database;
        try
        {
            // Stale -wal and -shm files of the old database would otherwise be read against the
            // copied file.
            foreach (var s in new[] { "-wal", "-shm" })
                if (File.Exists(target + s)) File.Delete(target + s);
            File.Copy(file, target, true);
            Log.Info($"Restored {file} (safety copy: {safety})");
        }
        catch
        {
            // Puts the safety copy back, then rethrows the original error.
            File.Copy(safety, target, true);
            throw;
        }
    }

    // Once a day: an automatic backup, a copy to the extra folder if one is set, then pruning.
    public static void AutoBackupIfDue()
    {
        if (Db.IsRemote) return;
        if (!Settings.GetBool(Settings.AutoBackup, true)) return;
        var today = Clock.Day(DateTime.Today);
        // Clock.Day gives one stamp per day, so at most one automatic backup runs per calendar
        // day.
        if (Settings.Get(Settings.LastAutoBackup) == today) return;
        var file = CreateBackup("auto");
        // The stamp is written only after CreateBackup succeeds; a failed backup throws first, so
        // the next call tries again.
        Settings.Set(Settings.LastAutoBackup, today);
        var folder = Settings.Get(Settings.ExtraBackupFolder);
        if (!string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder))
        {
            // A failed extra copy is only logged; pruning still goes ahead.
            try { File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true); }
            catch (Exception ex) { Log.Error("extra backup", ex); }
        }
        Prune();
    }

    // Looks for the Google Drive folder in its usual places on Windows.
    public static string? DetectGoogleDrive()
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var candidates = new List<string>();
        foreach (var drive in DriveInfo.GetDrives())
            try { if (drive.IsReady) { candidates.Add(Path.Combine(drive.RootDirectory.FullName, "My Drive")); candidates.Add(Path.Combine(drive.RootDirectory.FullName, "ملفاتي")); } } catch { }
        candidates.Add(Path.Combine(home, "My Drive"));
        candidates.Add(Path.Combine(home, "Google Drive", "My Drive"));
        candidates.Add(Path.Combine(home, "Google Drive"));
        return candidates.FirstOrDefault(Directory.Exists);
    }

    // Backup folder in Google Drive: the configured folder or the detected one, plus the market name.
    public static string? GoogleDriveTarget()
    {
        var root = Settings.Get(GDriveFolder);
        if (string.IsNullOrWhiteSpace(root) || !Directory.Exists(root))
            root = DetectGoogleDrive();
        if (root == null) return null;
        var name = Settings.Get(Settings.MarketName, "Market")!;
        // Characters that are invalid in file names are dropped; a name made only of them falls
        // back to Market.
        var safe = string.Concat(name.Split(Path.GetInvalidFileNameChars())).Trim();
        return Path.Combine(root, "ElraVan Backups", string.IsNullOrEmpty(safe) ? "Market" : safe);
    }

    public static string BackupToGoogleDrive()
    {
        var folder = GoogleDriveTarget()
            ?? throw new BusinessException("err.gdrive_missing");
        Directory.CreateDirectory(folder);
        var file = CreateBackup("cloud", folder);
        Settings.Set(GDriveLast, Clock.Now());
        // At least 5 cloud copies are kept, so a BackupKeep of 3 still keeps 5.
        var keep = Math.Max((int)Settings.GetLong(Settings.BackupKeep, 30), 5);
        // Names carry yyyyMMdd-HHmmss after a fixed prefix, so descending name order puts the
        // newest first, and Skip leaves the kept files out of the deletion.
        foreach (var f in Directory.GetFiles(folder, "ElraVan-cloud-*" + Ext)
                     .OrderByDescending(f => f).Skip(keep))
        {
            try { File.Delete(f); } catch { }
        }
        return file;
    }

    public static void CloudBackupIfDue(bool force = false)
    {
        if (Db.IsRemote) return;
        if (!Settings.GetBool(GDriveEnabled)) return;
        // The interval is in hours and is never below 1.
        var hours = Math.Max(Settings.GetLong(GDriveHours, 2), 1);
        // force skips the interval check; a missing or unparsable last time also lets the backup
        // run.
        if (!force && DateTime.TryParse(Settings.Get(GDriveLast), out var last)
            && (DateTime.Now - last).TotalHours < hours)
            return;
        // Failures are logged, never thrown, so a scheduled call can't break its caller.
        try { BackupToGoogleDrive(); }
        catch (Exception ex) { Log.Error("google drive backup", ex); }
    }

    public static void Prune()
    {
        var keep = (int)Settings.GetLong(Settings.BackupKeep, 30);
        // Skip(keep) relies on List's newest-first order, so the oldest files beyond keep are the
        // ones deleted.
        foreach (var old in List().Where(b => b.Kind == "auto").Skip(keep))
            try { File.Delete(old.Path); } catch { }
        foreach (var old in List().Where(b => b.Kind == "safety").Skip(10))
            try { File.Delete(old.Path); } catch { }
    }
}
