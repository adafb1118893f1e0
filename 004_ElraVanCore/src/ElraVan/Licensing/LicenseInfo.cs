/*
 * Maps the licence's JSON fields to properties under short JSON names, set once at creation.
 */
using System.Text.Json.Serialization;

namespace ElraVan.Licensing;

/// <summary>The signed payload of a licence. Dates are "yyyy-MM-dd"; no expiry means perpetual.</summary>
public class LicenseInfo
{
    [JsonPropertyName("id")] public string LicenseId { get; init; } = "";
    [JsonPropertyName("licensee")] public string Licensee { get; init; } = "";
    [JsonPropertyName("phone")] public string Phone { get; init; } = "";
    [JsonPropertyName("edition")] public string Edition { get; init; } = "";
    [JsonPropertyName("machine")] public string MachineCode { get; init; } = "";
    [JsonPropertyName("issued")] public string IssuedAt { get; init; } = "";
    [JsonPropertyName("expires")] public string? ExpiresAt { get; init; }
    /// <summary>0 means unlimited.</summary>
    [JsonPropertyName("maxUsers")] public int MaxUsers { get; init; }

    /// <summary>
    /// A null, empty or whitespace-only expiry all count as perpetual.
    /// </summary>
    public bool IsPerpetual => string.IsNullOrWhiteSpace(ExpiresAt);
}
