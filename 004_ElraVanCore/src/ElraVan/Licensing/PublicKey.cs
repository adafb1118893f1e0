// The embedded verification key.
namespace ElraVan.Licensing;

internal static class PublicKey
{
    /// <summary>
    /// Being a const, this string is compiled into each place that reads it.
    /// </summary>
    public const string Value = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEu7tYUjPPIJllR9adr9EiRhfg02zt5PDGGI8WZ7eoGJX1iaZZlHOABrID9bN+Yw8FqWdJgCOexM8sRxKYEoYZxQ==";
}
