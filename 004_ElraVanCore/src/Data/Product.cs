/*
 * Plain records for catalogue items, their extra barcodes, expiry batches and stock movements,
 * each adding formatting and status helpers over its stored values.
 */
using System;
namespace ElraVan.Core.Data;

public class Category
{
    public long Id { get; set; }
    public string Name { get; set; }
    public override string ToString() => Name;
}

public class Product
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string? Sku { get; set; }
    public long? CategoryId { get; set; }
    public string? CategoryName { get; set; }
    public string UnitName { get; set; } = "";
    public bool IsWeighted { get; set; }
    public long Price { get; set; }
    public double Cost { get; set; }
    public long Stock { get; set; }
    public long MinStock { get; set; }
    public bool TrackExpiry { get; set; }
    public string? ScaleCode { get; set; }
    public bool Active { get; set; } = true;
    public string? Notes { get; set; }
    public string CreatedAt { get; set; }
    public string UpdatedAt { get; set; }

    /// <summary>
    /// Barcode, NearestExpiry and HasImage have no column in the products table.
    /// </summary>
    public string? Barcode { get; set; }
    public string? NearestExpiry { get; set; }
    public bool HasImage { get; set; }

    public string StockText => Fmt.Qty(Stock, IsWeighted);
    public string PriceText => Fmt.Money(Price);
    public string CostText => Fmt.Money(Cost);
    /// <summary>
    /// A MinStock of zero or less turns the low-stock check off, while IsOut still flags zero or
    /// negative stock.
    /// </summary>
    public bool IsLow => MinStock > 0 && Stock <= MinStock;
    public bool IsOut => Stock <= 0;
    /// <summary>
    /// For example, Price 1000 and Cost 750 give 25.0. A zero or negative price yields 0 instead of
    /// dividing.
    /// </summary>
    public double MarginPct => Price > 0 ? (Price - Cost) * 100.0 / Price : 0;
}

public class ProductBarcode
{
    public long Id { get; set; }
    public long ProductId { get; set; }
    public string Barcode { get; set; }
    public string UnitLabel { get; set; } = "";
    /// <summary>
    /// Defaults to 1000, the same default as the product_barcodes.factor column.
    /// </summary>
    public long Factor { get; set; } = 1000;
    public long? Price { get; set; }
    public string FactorText => Fmt.Qty(Factor, false);
    /// <summary>
    /// A null Price leaves the text empty.
    /// </summary>
    public string PriceText => Price is long p ? Fmt.Money(p) : "";
}

public class Batch
{
    public long Id { get; set; }
    public long ProductId { get; set; }
    public string? ProductName { get; set; }
    public string? BatchNo { get; set; }
    public string ExpiryDate { get; set; }
    public long Qty { get; set; }
    public bool IsWeighted { get; set; }
    public string CreatedAt { get; set; }

    public string QtyText => Fmt.Qty(Qty, IsWeighted);
    /// <summary>
    /// Counts whole days from today to the expiry date's midnight. Today gives 0, and a past date
    /// gives a negative number.
    /// </summary>
    public int DaysLeft => (int)(Clock.Parse(ExpiryDate).Date - DateTime.Today).TotalDays;
}

public class StockMove
{
    public long Id { get; set; }
    public long ProductId { get; set; }
    public string? ProductName { get; set; }
    public string Type { get; set; }
    public long Qty { get; set; }
    public double UnitCost { get; set; }
    public long StockAfter { get; set; }
    public string? RefType { get; set; }
    public long? RefId { get; set; }
    public string? Reason { get; set; }
    public string? Username { get; set; }
    public bool IsWeighted { get; set; }
    public string CreatedAt { get; set; }
    /// <summary>
    /// Only positive quantities get an explicit plus sign; zero and negatives go to Fmt.Qty
    /// unchanged.
    /// </summary>
    public string QtyText => (Qty > 0 ? "+" : "") + Fmt.Qty(Qty, IsWeighted);
    public string StockAfterText => Fmt.Qty(StockAfter, IsWeighted);
}
