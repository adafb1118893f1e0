using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using ElraVan.Core;

namespace ElraVan.App;

/// <summary>This computer's place on the shop network, kept in Data/network.json.</summary>
public class NetConfig
{
    /// <summary>"single", "host" (serves the tills) or "client" (a till of the host).</summary>
    public string Role { get; set; } = "single";
    public string Host { get; set; } = "";
    public int Port { get; set; } = 47800;
    /// <summary>The pairing key a till must present to the host.</summary>
    public string Key { get; set; } = "";
    public string Terminal { get; set; } = "";

    static string FilePath => Path.Combine(AppPaths.Data, "network.json");

    /// <summary>The saved settings; defaults when none are saved or the file cannot be read.</summary>
    public static NetConfig Load()
    {
        try
        {
            if (File.Exists(FilePath)) return JsonSerializer.Deserialize<NetConfig>(File.ReadAllText(FilePath)) ?? new();
        }
        catch (Exception ex) { Log.Error("network config", ex); }
        return new();
    }

    public void Save()
    {
        Directory.CreateDirectory(AppPaths.Data);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>A short random key in capitals, without look-alike characters (0/O, 1/I).</summary>
    public static string NewKey() => RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 8);

    /// <summary>This PC's IPv4 addresses on its working network adapters.</summary>
    public static IEnumerable<string> LocalAddresses() =>
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(a => a.Address.ToString())
            .Distinct();
}
