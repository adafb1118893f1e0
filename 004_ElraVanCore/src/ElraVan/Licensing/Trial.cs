using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace ElraVan.Licensing;

/// <summary>
/// The free trial: 7 days from the first start on this machine. The start is kept in the data folder
/// as "start|seal", the seal binding it to the machine code, so an edited or copied record, or a clock
/// set before the start, ends the trial.
/// </summary>
public static class Trial
{
    const int Days = 7;
    const string FileName = "trial.dat", Format = "yyyy-MM-dd HH:mm:ss";

    public class State
    {
        public bool Active { get; init; }
        /// <summary>Whole days left, counting a started day; 0 once ended.</summary>
        public int DaysLeft { get; init; }
    }

    public static State Get(string machineCode, string dataFolder) => Get(machineCode, dataFolder, DateTime.Now);

    internal static State Get(string machineCode, string dataFolder, DateTime now)
    {
        var path = Path.Combine(dataFolder, FileName);
        if (!File.Exists(path))
        {
            Directory.CreateDirectory(dataFolder);
            var stamp = now.ToString(Format, CultureInfo.InvariantCulture);
            File.WriteAllText(path, stamp + "|" + Seal(machineCode, stamp));
        }
        var p = File.ReadAllText(path).Trim().Split('|');
        if (p.Length != 2 || p[1] != Seal(machineCode, p[0])
            || !DateTime.TryParseExact(p[0], Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var start)
            || now < start)
            return new State();
        var left = (int)Math.Ceiling((start.AddDays(Days) - now).TotalDays);
        return new State { Active = left > 0, DaysLeft = Math.Max(left, 0) };
    }

    static string Seal(string machineCode, string stamp) => Convert.ToHexString(
        SHA256.HashData(Encoding.UTF8.GetBytes("ELRAVAN-TRIAL|" + MachineId.Normalize(machineCode) + "|" + stamp)));
}
