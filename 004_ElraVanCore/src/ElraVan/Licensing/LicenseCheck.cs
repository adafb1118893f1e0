namespace ElraVan.Licensing;

/// <summary>The outcome of LicenseCodec.Check. Info is set only for a valid licence; DaysLeft is null
/// when it never expires.</summary>
public class LicenseCheck
{
    public LicenseStatus Status { get; init; }
    public LicenseInfo? Info { get; init; }
    public int? DaysLeft { get; init; }
    public bool IsValid => Status == LicenseStatus.Valid;
}
