/*
 * Names the outcomes of a license check; Valid is zero, the enum default.
 */
namespace ElraVan.Licensing;

public enum LicenseStatus
{
    Valid,
    Missing,
    Corrupt,
    BadSignature,
    WrongMachine,
    Expired,
    ClockTampered,
}
