/*
 * Wraps one backup file for display, deriving name, size and date text, and a kind from markers in
 * its file name.
 */
namespace ElraVan.Core.Services;

public class BackupFile
{
    public string Path { get; set; }
    public string Name => System.IO.Path.GetFileName(Path);
    public DateTime Created { get; set; }
    public long Size { get; set; }
    /// <summary>
    /// Exactly 1048576 bytes still shows as 1024 KB.
    /// </summary>
    public string SizeText => Size > 1024 * 1024 ? $"{Size / 1024.0 / 1024:0.0} MB" : $"{Size / 1024.0:0} KB";
    public string CreatedText => Created.ToString("yyyy-MM-dd HH:mm");
    public string Kind => Name.Contains("-auto-") ? "auto" : Name.Contains("-pre-") ? "safety" : "manual";
}
