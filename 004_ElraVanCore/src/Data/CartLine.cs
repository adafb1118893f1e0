/*
 * Holds one editable sale line and derives its gross, clamped total and display texts from
 * quantity, unit or pack price and discount. Setting Qty, UnitPrice, Discount or PackPrice calls
 * Changed, which announces every derived property so bound views refresh together. Plain
 * auto-properties such as PackFactor raise nothing when set.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ElraVan.Core.Data;

/// <summary>Mutable cart line that raises change notifications when quantity, price or discount change.</summary>
public class CartLine : INotifyPropertyChanged
{
    private long _qty;
    private long _price;
    private long _discount;

    public long ProductId { get; set; }
    public string Name { get; set; }
    public string? Barcode { get; set; }
    public bool IsWeighted { get; set; }
    public double UnitCost { get; set; }
    public bool PriceOverridden { get; set; }
    public long OriginalPrice { get; set; }

    public long Qty
    {
        get => _qty;
        set
        {
            _qty = value;
            // Raised on every assignment, even when the new value equals the old one.
            Changed();
        }
    }

    public long UnitPrice
    {
        get => _price;
        set
        {
            _price = value;
            Changed();
        }
    }

    public long Discount
    {
        get => _discount;
        set
        {
            _discount = value;
            Changed();
        }
    }

    /// <summary>Quantity per pack; zero when the line is not sold by pack.</summary>
    public long PackFactor { get; set; }

    /// <summary>Price per pack; used instead of UnitPrice when PackFactor is positive.</summary>
    private long _packPrice;
    public long PackPrice
    {
        get => _packPrice;
        set { _packPrice = value; Changed(); }
    }

    /// <summary>Subtotal before discount.</summary>
    public long Gross => PackFactor > 0
        ? (long)Math.Round((decimal)PackPrice * Qty / PackFactor, MidpointRounding.AwayFromZero)
        : Fmt.LineTotal(UnitPrice, Qty);
    /// <summary>
    /// The clamp keeps Total from going below zero: Gross 500 with Discount 700 gives 0. In pack
    /// mode Gross divides in decimal and rounds half away from zero, so PackPrice 5, Qty 1 and
    /// PackFactor 2 give 2.5, which becomes 3.
    /// </summary>
    public long Total => Math.Max(0, Gross - Discount);

    /// <summary>
    /// Pack lines show the quantity rescaled by 1000/PackFactor with integer truncation and are
    /// never formatted as weighted; for example, Qty 6 with PackFactor 12 gives 500.
    /// </summary>
    public string QtyText => PackFactor > 0 ? Fmt.Qty(Qty * 1000 / PackFactor, false) : Fmt.Qty(Qty, IsWeighted);
    public string PriceText => Fmt.Money(PackFactor > 0 ? PackPrice : UnitPrice);
    public string TotalText => Fmt.Money(Total);
    public string DiscountText => Discount > 0 ? "-" + Fmt.Money(Discount) : "";

    public event PropertyChangedEventHandler? PropertyChanged;

    private void Changed()
    {
        // The name list is fixed, so any one change notifies all nine properties, whichever field
        // moved.
        foreach (var p in new[] { nameof(Qty), nameof(UnitPrice), nameof(Discount), nameof(Total), nameof(QtyText), nameof(PriceText), nameof(TotalText), nameof(DiscountText), nameof(Gross) })
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
    }
}
