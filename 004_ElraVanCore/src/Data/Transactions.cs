/*
 * Record classes for sales and their lines, purchases and their lines, held carts, ledger lines,
 * expenses and audit entries. Most mirror the columns of the matching tables and add formatted
 * text helpers. Some properties have no column in their table, among them Sale.Username,
 * Sale.CustomerName, Sale.ItemCount and PurchaseItem.IsWeighted.
 */
using System.Runtime.CompilerServices;

namespace ElraVan.Core.Data;

public class Sale
{
    public long Id { get; set; }
    public string InvoiceNo { get; set; }
    public long? ShiftId { get; set; }
    public long UserId { get; set; }
    public string? Username { get; set; }
    public long? CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public long Subtotal { get; set; }
    public long Discount { get; set; }
    public long Total { get; set; }
    /// <summary>
    /// CostTotal is a double to match the REAL cost_total column, while the money amounts are
    /// longs.
    /// </summary>
    public double CostTotal { get; set; }
    public long CashAmount { get; set; }
    public long CardAmount { get; set; }
    public long CreditAmount { get; set; }
    public long Tendered { get; set; }
    public long ChangeAmount { get; set; }
    public string PaymentMethod { get; set; }
    /// <summary>
    /// ReturnedText stays empty unless ReturnedTotal is positive.
    /// </summary>
    public long ReturnedTotal { get; set; }
    public string? Note { get; set; }
    public long PrintCount { get; set; }
    public string CreatedAt { get; set; }
    public long ItemCount { get; set; }
    public string TotalText => Fmt.Money(Total);
    public string ReturnedText => ReturnedTotal > 0 ? Fmt.Money(ReturnedTotal) : "";
}

public class SaleItem
{
    public long Id { get; set; }
    public long SaleId { get; set; }
    public long ProductId { get; set; }
    public string Name { get; set; }
    public string? Barcode { get; set; }
    /// <summary>
    /// Qty and ReturnedQty share one integer scale and are passed with IsWeighted to Fmt.Qty.
    /// </summary>
    public long Qty { get; set; }
    public long UnitPrice { get; set; }
    public long Discount { get; set; }
    public long Total { get; set; }
    public double UnitCost { get; set; }
    public bool IsWeighted { get; set; }
    public long ReturnedQty { get; set; }
    public string QtyText => Fmt.Qty(Qty, IsWeighted);
    public string ReturnedQtyText => ReturnedQty > 0 ? Fmt.Qty(ReturnedQty, IsWeighted) : "";
    /// <summary>
    /// Quantity still open for return; for example, Qty 5000 with ReturnedQty 2000 leaves 3000.
    /// </summary>
    public long Returnable => Qty - ReturnedQty;
}

public class Purchase
{
    public long Id { get; set; }
    public string PurchaseNo { get; set; }
    public string Type { get; set; }
    public long? SupplierId { get; set; }
    public string? SupplierName { get; set; }
    public string? SupplierInvoice { get; set; }
    public long UserId { get; set; }
    public string? Username { get; set; }
    public long Subtotal { get; set; }
    public long Discount { get; set; }
    public long Total { get; set; }
    public long Paid { get; set; }
    public string? Note { get; set; }
    public string CreatedAt { get; set; }
    public string TotalText => Fmt.Money(Total);
    public string PaidText => Fmt.Money(Paid);
    /// <summary>
    /// The amount owed is computed as Total minus Paid, so Total 10000 and Paid 4000 show 6000. An
    /// overpayment passes a negative value to Fmt.Money.
    /// </summary>
    public string DueText => Fmt.Money(Total - Paid);
}

public class PurchaseItem
{
    public long Id { get; set; }
    public long PurchaseId { get; set; }
    public long ProductId { get; set; }
    public string Name { get; set; }
    public long Qty { get; set; }
    public double UnitCost { get; set; }
    public long Total { get; set; }
    public string? BatchNo { get; set; }
    public string? ExpiryDate { get; set; }
    public bool IsWeighted { get; set; }
    public string QtyText => Fmt.Qty(Qty, IsWeighted);
}

public class HeldCart
{
    public long Id { get; set; }
    public string? Label { get; set; }
    public long? UserId { get; set; }
    public long? CustomerId { get; set; }
    /// <summary>
    /// Maps to held_carts.data, a NOT NULL text column.
    /// </summary>
    public string Data { get; set; }
    public string CreatedAt { get; set; }
}

public class LedgerLine
{
    public string Date { get; set; }
    public string Kind { get; set; }
    public string Ref { get; set; }
    public long Debit { get; set; }
    public long Credit { get; set; }
    /// <summary>
    /// Only DebitText and CreditText hide zero values; RunningText always formats, including zero.
    /// </summary>
    public long Running { get; set; }
    public string? Note { get; set; }
    public string DebitText => Debit != 0 ? Fmt.Money(Debit) : "";
    public string CreditText => Credit != 0 ? Fmt.Money(Credit) : "";
    public string RunningText => Fmt.Money(Running);
}

public class Expense
{
    public long Id { get; set; }
    public string Category { get; set; }
    public long Amount { get; set; }
    /// <summary>
    /// Maps to the integer from_drawer column, which defaults to 0, meaning false.
    /// </summary>
    public bool FromDrawer { get; set; }
    public long? ShiftId { get; set; }
    public string? Username { get; set; }
    public string? Note { get; set; }
    public string CreatedAt { get; set; }
    public string AmountText => Fmt.Money(Amount);
}

public class AuditEntry
{
    public long Id { get; set; }
    public string? Username { get; set; }
    public string Action { get; set; }
    /// <summary>
    /// audit_log stores username in its own text column beside user_id, so this value is read from
    /// the log row itself.
    /// </summary>
    public string? Details { get; set; }
    public string CreatedAt { get; set; }
}
