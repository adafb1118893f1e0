namespace ElraVan.Core;

/// <summary>
/// The installed layout is Root\App\ElraVan.exe beside Root\Data, Backups, Reports and Logs. When the
/// program's folder is not named App, the program's folder itself is the root.
/// </summary>
public static class AppPaths
{
    public static string Root { get; } = FindRoot();
    public static string Data => Path.Combine(Root, "Data");
    public static string Database => Path.Combine(Data, "ElraVan.db");
    public static string Backups => Path.Combine(Root, "Backups");
    public static string Reports => Path.Combine(Root, "Reports");
    public static string Logs => Path.Combine(Root, "Logs");
    public static string LicenseFile => Path.Combine(Data, "license.lic");

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        return dir.Name.Equals("App", StringComparison.OrdinalIgnoreCase) && dir.Parent != null ? dir.Parent.FullName : dir.FullName;
    }

    public static void Init()
    {
        foreach (var d in new[] { Data, Backups, Reports, Logs }) Directory.CreateDirectory(d);
    }
}
