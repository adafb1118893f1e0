using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ElraVan.Core;

namespace ElraVan.Licensing;

/// <summary>
/// A licence is base64(payload).base64(signature): the UTF-8 JSON payload signed with ECDSA P-256/SHA-256
/// (r||s) by the vendor, verified against PublicKey.Value.
/// </summary>
public static class LicenseCodec
{
    /// <summary>
    /// Checked in order: blank, unreadable, signature, machine, clock (lastSeen is the latest time this
    /// copy ran), expiry. An expiry day is still valid.
    /// </summary>
    public static LicenseCheck Check(string? licenseText, string machineCode, DateTime? lastSeen = null)
    {
        var text = (licenseText ?? "").Trim();
        if (text.Length == 0) return new() { Status = LicenseStatus.Missing };

        byte[] payload, signature;
        LicenseInfo? info;
        DateTime? expires;
        try
        {
            var parts = text.Split('.');
            if (parts.Length != 2) return new() { Status = LicenseStatus.Corrupt };
            payload = Convert.FromBase64String(parts[0]);
            signature = Convert.FromBase64String(parts[1]);
            info = JsonSerializer.Deserialize<LicenseInfo>(payload);
            if (info == null) return new() { Status = LicenseStatus.Corrupt };
            expires = info.IsPerpetual ? null : Clock.Parse(info.ExpiresAt!).Date;
        }
        catch (Exception e) when (e is FormatException or JsonException)
        {
            return new() { Status = LicenseStatus.Corrupt };
        }

        using (var ecdsa = ECDsa.Create())
        {
            ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey.Value), out _);
            if (!ecdsa.VerifyData(payload, signature, HashAlgorithmName.SHA256))
                return new() { Status = LicenseStatus.BadSignature };
        }

        if (MachineId.Normalize(info.MachineCode) != MachineId.Normalize(machineCode))
            return new() { Status = LicenseStatus.WrongMachine };
        var now = DateTime.Now;
        if (lastSeen > now) return new() { Status = LicenseStatus.ClockTampered };
        if (now.Date > expires) return new() { Status = LicenseStatus.Expired };
        return new() { Status = LicenseStatus.Valid, Info = info, DaysLeft = (expires - now.Date)?.Days };
    }
}
