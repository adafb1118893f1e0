/*
 * Saves purchase invoices and returns to suppliers, and lists them with their lines. Save checks
 * totals first, then in one transaction numbers the document, writes the header and lines, moves
 * stock, adjusts the supplier balance, posts drawer cash if it was paid from there, and writes an
 * audit entry. Purchases add stock at a cost reduced by the invoice discount; returns remove stock
 * at the entered cost.
 */
using ElraVan.Core.Data;
using Dapper;

namespace ElraVan.Core.Services;

public static class Purchases
{
    public class Line
    {
        public long ProductId { get; set; }
        public string Name { get; set; }
        public bool IsWeighted { get; set; }
        public long Qty { get; set; }
        public double UnitCost { get; set; } // per piece / kg
        public long NewPrice { get; set; } // 0 = keep
        public string? Expiry { get; set; }
        public string? BatchNo { get; set; }
        /// <summary>
        /// Divides by 1000, so UnitCost 2500 with Qty 1500 gives 3750.
        /// </summary>
        public long Total => (long)Math.Round(UnitCost * Qty / 1000.0);
    }

    public static string Save(string type /*PURCHASE|RETURN*/, long? supplierId, string? supplierInvoice,
        IList<Line> lines, long discount, long paid, bool paidFromDrawer, string? note)
    {
        if (lines.Count == 0) throw new BusinessException("err.cart_empty");
        long subtotal = lines.Sum(l => l.Total);
        // A discount above the subtotal gives a total of 0, and overpayment is capped to the
        // total.
        long total = Math.Max(0, subtotal - discount);
        if (paid > total) paid = total;
        // Any unpaid amount must be owed to a supplier, so a purchase with no supplier must be
        // fully paid.
        if (supplierId is null && paid < total) throw new BusinessException("err.supplier_required");

        return Db.Tx((c, tx) =>
        {
            // Returns and purchases draw from separate sequences, prefixed PR and P.
            string no = Db.NextNumber(c, tx, type == "RETURN" ? "preturn" : "purchase", type == "RETURN" ? "PR" : "P");
            long? shiftId = Shifts.OpenId(c, tx);
            // Checked inside the transaction, so a missing shift aborts before the header is
            // written.
            if (paid > 0 && paidFromDrawer && shiftId is null)
                throw new BusinessException("err.no_shift");

            long id = c.ExecuteScalar<long>(@"INSERT INTO purchases(purchase_no,type,supplier_id,supplier_invoice,user_id,subtotal,discount,total,paid,note,created_at)
                VALUES(@no,@type,@supplierId,@supplierInvoice,@u,@subtotal,@discount,@total,@paid,@note,@t) RETURNING id",
                new { no, type, supplierId, supplierInvoice, u = Session.UserId, subtotal, discount, total, paid, note, t = Clock.Now() }, tx);

            // تكلفة الشراء تُوزّع على الوحدات لو في خصم على الفاتورة
            double factor = subtotal > 0 ? (double)total / subtotal : 1.0;

            foreach (var l in lines)
            {
                c.Execute(@"INSERT INTO purchase_items(purchase_id,product_id,name,qty,unit_cost,total,batch_no,expiry_date)
                    VALUES(@id,@ProductId,@Name,@Qty,@UnitCost,@Total,@BatchNo,@Expiry)",
                    new { id, l.ProductId, l.Name, l.Qty, l.UnitCost, l.Total, l.BatchNo,
                          Expiry = string.IsNullOrWhiteSpace(l.Expiry) ? null : l.Expiry }, tx);
                if (type == "PURCHASE")
                {
                    Inventory.Apply(c, tx, l.ProductId, l.Qty, "PURCHASE", l.UnitCost * factor, "PURCHASE", id, no, l.Expiry, l.BatchNo, countsPurchased: true);
                    // A NewPrice above zero also sets the product's selling price; returns never
                    // change prices.
                    if (l.NewPrice > 0)
                        c.Execute("UPDATE products SET price=@NewPrice WHERE id=@ProductId", l, tx);
                }
                else
                {
                    Inventory.Apply(c, tx, l.ProductId, -l.Qty, "PURCHASE_RETURN", l.UnitCost, "PURCHASE", id, no, countsPurchased: false);
                }
            }

            if (supplierId is not null)
            {
                long due = total - paid;
                // Purchases raise the supplier balance by the unpaid part, and returns lower it by
                // the same amount.
                long delta = type == "PURCHASE" ? due : -due;
                c.Execute("UPDATE suppliers SET balance=balance+@delta WHERE id=@supplierId", new { delta, supplierId }, tx);
            }
            if (paid > 0 && paidFromDrawer)
            {
                // The drawer loses the paid amount on a purchase and gains it on a return.
                Shifts.AddCash(c, tx, shiftId!.Value,
                    type == "PURCHASE" ? "SUPPLIER_PAYMENT" : "CASH_IN",
                    type == "PURCHASE" ? -paid : paid, "PURCHASE", id, no);
            }
            Audit.Write(c, tx, type == "PURCHASE" ? "purchase.create" : "purchase.return", no + ": " + Fmt.Money(total));
            return no;
        });
    }

    public static List<Purchase> List(DateTime from, DateTime to, long? supplierId = null) => Db.Query<Purchase>(
        @"SELECT p.*, s.name AS supplier_name, u.username FROM purchases p LEFT JOIN suppliers s ON s.id=p.supplier_id LEFT JOIN users u ON u.id=p.user_id
            WHERE p.created_at BETWEEN @a AND @b AND (@supplierId IS NULL OR p.supplier_id=@supplierId) ORDER BY p.id DESC",
        new { a = Clock.DayStart(from), b = Clock.DayEnd(to), supplierId });

    /// <summary>
    /// The inner join adds each line's is_weighted flag and drops lines whose product row no longer
    /// exists.
    /// </summary>
    public static List<PurchaseItem> Items(long purchaseId) => Db.Query<PurchaseItem>(
        "SELECT i.*, p.is_weighted FROM purchase_items i JOIN products p ON p.id=i.product_id WHERE purchase_id=@purchaseId", new { purchaseId });
}
