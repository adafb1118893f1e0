using ElraVan.Core.Data;

namespace ElraVan.Core.Services;

/// <summary>Result of understanding a scanned barcode — which product, at what price and quantity.</summary>
public class ScanResult
{
    /// <summary>
    /// Must be set when the result is built; null! only suppresses the nullable warning.
    /// </summary>
    public Product Product { get; set; } = null!;
    public string Barcode { get; set; } = null!;
    /// <summary>The line price — from an embedded scale price; null to use the product's price.</summary>
    public long? Price { get; set; }
    /// <summary>Base-unit quantity to add — from an embedded scale amount; otherwise a unit's coefficient (default 1000 = one piece/kg).</summary>
    public long Qty { get; set; } = 1000;
    /// <summary>The unit label associated with this barcode (packaging or base unit).</summary>
    public string? UnitLabel { get; set; }
    /// <summary>Whether the barcode was embedded by a scale.</summary>
    public bool FromScale { get; set; }
    /// <summary>Weight/amount embedded by the scale, when applicable.</summary>
    public long? ScaleAmount { get; set; }
}
