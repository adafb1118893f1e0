/*
 * Writes timestamped lines, using local time, to one log file per day under AppPaths.Logs.
 */
namespace ElraVan.Core;

/// <summary>Appends dated lines to a daily file in Logs; never throws.</summary>
public static class Log
{
    static readonly object Gate = new();

    public static void Info(string message) => Write("INFO", message);
    public static void Error(string context, Exception ex) => Write("ERROR", context + ": " + ex);

    static void Write(string level, string message)
    {
        try
        {
            // The lock keeps lines from different threads of this process from interleaving. Any
            // failure is swallowed, so logging never breaks its caller.
            lock (Gate)
            {
                Directory.CreateDirectory(AppPaths.Logs);
                File.AppendAllText(Path.Combine(AppPaths.Logs, $"{DateTime.Now:yyyy-MM-dd}.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}{Environment.NewLine}");
            }
        }
        catch { }
    }
}
