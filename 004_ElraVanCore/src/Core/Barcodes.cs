namespace ElraVan.Core;

public static class Barcodes
{
    /// <summary>In-store EAN-13: prefix 20 (outside the scale prefixes 21–28), n zero-padded, check digit.</summary>
    public static string InternalEan13(long n)
    {
        var body = "20" + n.ToString("D10");
        int sum = 0;
        for (int i = 0; i < 12; i++) sum += (body[i] - '0') * (i % 2 == 0 ? 1 : 3);
        return body + (10 - sum % 10) % 10;
    }
}
