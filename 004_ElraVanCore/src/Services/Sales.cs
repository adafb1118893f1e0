/*
 * Sells a cart and processes returns against a sale, each as one transaction: validation happens
 * first, then rows are written to sales, sale items, returns, stock, the shift's cash moves,
 * customer balances and the audit log. Both flows need an open shift for the current terminal (for
 * returns, only cash refunds need one) and take a sequential document number from the shared
 * counter inside the same transaction, so a rollback leaves no half-written sale or return. The
 * rest are thin lookups, a date-ranged search, a print counter and held carts stored as JSON.
 */
using System.Data;
using System.Text.Json;
using Dapper;
using ElraVan.Core.Data;
using static ElraVan.Core.Data.Db;

namespace ElraVan.Core.Services;

public static class Sales
{
    /// <param name="invoiceDiscount">Per-invoice discount.</param>
    /// <param name="pay">Must balance: cash+card+credit == total.</param>
    public static Sale Complete(IList<CartLine> lines, long invoiceDiscount, PaymentInfo pay, string? note = null)
    {
        if (lines == null || lines.Count == 0) throw new BusinessException("err.cart_empty");
        // The invoice discount is taken off the sum of line totals and clamped at zero, so a
        // discount of 1500 on a subtotal of 1000 gives a total of 0.
        var subtotal = lines.Sum(l => l.Total);
        var total = Math.Max(0, subtotal - invoiceDiscount);
        // Cash, card and credit must add up to the total exactly; this check runs before any
        // database work.
        if (pay.Cash + pay.Card + pay.Credit != total) throw new BusinessException("err.payment_mismatch");
        if (pay.Credit > 0 && pay.CustomerId == null) throw new BusinessException("err.credit_needs_customer");

        return Get(Tx((c, tx) =>
        {
            // Throws if no shift is open for this terminal, which rolls back the transaction
            // before any row is written.
            var shiftId = Shifts.RequireOpen(c, tx);
            // The prefix is "S" plus the two-digit year, so counter value 42 becomes that prefix
            // followed by "-000042".
            var no = NextNumber(c, tx, "sale", "S" + DateTime.Now.ToString("yy"));
            double cost = 0;

            // Cost total is written as 0 here and filled in after the loop, once every product's
            // cost has been read.
            var id = c.ExecuteScalar<long>(
                "INSERT INTO sales(invoice_no,shift_id,user_id,customer_id,subtotal,discount,total,cost_total,cash_amount,card_amount,credit_amount,tendered,change_amount,payment_method,note,created_at)\n" +
                "VALUES(@no,@shiftId,@u,@cust,@subtotal,@invoiceDiscount,@total,0,@cash,@card,@credit,@tendered,@change,@method,@note,@t) RETURNING id",
                new { no, shiftId, u = Session.UserId, cust = pay.CustomerId,
                      subtotal, invoiceDiscount, total, cash = pay.Cash, card = pay.Card, credit = pay.Credit,
                      tendered = pay.Tendered, change = pay.Change, method = pay.Method, note, t = Clock.Now() }, tx);

            foreach (var l in lines)
            {
                var p = c.QueryFirst<Product>("SELECT * FROM products WHERE id=@ProductId", l, tx);
                // Quantities are divided by 1000, so a product costing 400 sold at qty 2500 adds
                // 1000 to the cost.
                cost += p.Cost * l.Qty / 1000.0;
                c.Execute("INSERT INTO sale_items(sale_id,product_id,name,barcode,qty,unit_price,discount,total,unit_cost,is_weighted)\n" +
                          "VALUES(@id,@ProductId,@Name,@Barcode,@Qty,@UnitPrice,@Discount,@Total,@cost,@IsWeighted)",
                    new { id, l.ProductId, l.Name, l.Barcode, l.Qty, l.UnitPrice, l.Discount, l.Total, cost = p.Cost, l.IsWeighted }, tx);
                // The negated quantity is passed, so a sale takes stock out; the sale id and
                // invoice number travel along as the reference.
                Inventory.Apply(c, tx, l.ProductId, -l.Qty, "SALE", p.Cost, "SALE", id, no);
                if (l.PriceOverridden)
                    Audit.Write(c, tx, "pos.price_override", $"{no} {l.Name}: {p.Price} → {l.UnitPrice}");
                if (l.Discount > 0)
                    Audit.Write(c, tx, "pos.line_discount", $"{no} {l.Name}: {l.Discount}");
            }
            // Records the accumulated cost total, computed from each product's current cost at the
            // time of sale.
            c.Execute("UPDATE sales SET cost_total=@costTotal WHERE id=@id", new { costTotal = cost, id }, tx);

            if (invoiceDiscount > 0) Audit.Write(c, tx, "pos.discount", $"{no}: {invoiceDiscount}");
            // Only the cash part is added to the shift's cash moves; card and credit never touch
            // the drawer total.
            if (pay.Cash != 0) Shifts.AddCash(c, tx, shiftId, "SALE", pay.Cash, "SALE", id, no);
            // Credit is booked as an increase of the customer's balance; the check before the
            // transaction makes sure a customer is set.
            if (pay.Credit > 0)
                c.Execute("UPDATE customers SET balance=balance+@amt WHERE id=@cid", new { amt = pay.Credit, cid = pay.CustomerId }, tx);

            return id;
        }))!;
    }

    /// <summary>
    /// Reloads the stored row with username and customer name, which is what Complete returns.
    /// </summary>
    public static Sale? Get(long id) => One<Sale>(
        "SELECT s.*, u.username, cu.name AS customer_name FROM sales s LEFT JOIN users u ON u.id=s.user_id\n" +
        "LEFT JOIN customers cu ON cu.id=s.customer_id WHERE s.id=@id", new { id });

    /// <summary>
    /// Trims the number and matches it case-insensitively.
    /// </summary>
    public static Sale? GetByNo(string no) => One<Sale>(
        "SELECT s.*, u.username, cu.name AS customer_name FROM sales s LEFT JOIN users u ON u.id=s.user_id\n" +
        "LEFT JOIN customers cu ON cu.id=s.customer_id WHERE s.invoice_no=@no COLLATE NOCASE", new { no = no?.Trim() });

    public static List<SaleItem> Items(long saleId) =>
        Query<SaleItem>("SELECT * FROM sale_items WHERE sale_id=@saleId ORDER BY id", new { saleId });

    /// <summary>
    /// Dates are widened to whole days, a blank query disables the text filter, and the text is
    /// matched as a substring of invoice number or customer name; results are newest first and
    /// capped at 5000 rows.
    /// </summary>
    public static List<Sale> Search(DateTime from, DateTime to, string? q = null, long? customerId = null) => Query<Sale>(
        "SELECT s.*, u.username, cu.name AS customer_name, (SELECT COUNT(*) FROM sale_items i WHERE i.sale_id=s.id) AS item_count\n" +
        "            FROM sales s LEFT JOIN users u ON u.id=s.user_id LEFT JOIN customers cu ON cu.id=s.customer_id\n" +
        "            WHERE s.created_at BETWEEN @a AND @b AND (@q IS NULL OR s.invoice_no LIKE @q OR cu.name LIKE @q)\n" +
        "            AND (@customerId IS NULL OR s.customer_id=@customerId) ORDER BY s.id DESC LIMIT 5000",
        new { a = Clock.DayStart(from), b = Clock.DayEnd(to), q = string.IsNullOrWhiteSpace(q) ? null : "%" + q.Trim() + "%", customerId });

    public static void MarkPrinted(long saleId) => Exec("UPDATE sales SET print_count=print_count+1 WHERE id=@saleId", new { saleId });

    /// <param name="items">(saleItemId, qty, restock). Items without a positive qty are skipped.</param>
    public static string Return(long saleId, IList<(long saleItemId, long qty, bool restock)> items, string refundMethod, string? note)
    {
        // Lines with zero or negative qty are dropped before the empty check, so an all-zero
        // selection counts as nothing selected.
        items = items.Where(i => i.qty > 0).ToList();
        if (items.Count == 0) throw new BusinessException("err.nothing_selected");
        return Tx((c, tx) =>
        {
            // QueryFirst throws if the sale id does not exist.
            var sale = c.QueryFirst<Sale>("SELECT * FROM sales WHERE id=@saleId", new { saleId }, tx);
            if (refundMethod == "CREDIT" && sale.CustomerId == null) throw new BusinessException("err.credit_needs_customer");
            // If the bill had an invoice-level discount, returns are refunded pro-rata so we never pay out more than was received.
            var payRatio = sale.Subtotal > 0 ? (double)sale.Total / sale.Subtotal : 1.0;
            var no = NextNumber(c, tx, "return", "R" + DateTime.Now.ToString("yy"));
            long? shiftId = Shifts.OpenId(c, tx);
            // Non-cash refunds may run with no open shift, in which case the return's shift id is
            // stored as null.
            if (refundMethod == "CASH" && shiftId == null) throw new BusinessException("err.no_shift");   // don't journal to a closed shift
            var rid = c.ExecuteScalar<long>(
                "INSERT INTO returns(return_no,sale_id,shift_id,user_id,total,refund_method,note,created_at) VALUES(@no,@saleId,@shiftId,@u,0,@refundMethod,@note,@t) RETURNING id",
                new { no, saleId, shiftId, u = Session.UserId, refundMethod, note, t = Clock.Now() }, tx);

            long total = 0; double costBack = 0;
            foreach (var (siid, qty, restock) in items)
            {
                // Filtering by sale id as well stops an item from another sale being returned
                // under this one.
                var si = c.QueryFirst<SaleItem>("SELECT * FROM sale_items WHERE id=@siid AND sale_id=@saleId", new { siid, saleId }, tx);
                // The requested qty may not exceed what is still unreturned on that line.
                if (qty > si.Qty - si.ReturnedQty) throw new BusinessException("err.return_qty", si.Name);
                // With subtotal 10000 and total 9000 the ratio is 0.9; returning 1000 of a
                // 2000-qty line totalling 2000 refunds round(2000 × 0.9 × 1000 / 2000) = 900.
                var amt = (long)Math.Round(si.Total * payRatio * qty / si.Qty);
                total += amt;
                c.Execute("UPDATE sale_items SET returned_qty=returned_qty+@qty WHERE id=@siid", new { qty, siid }, tx);
                c.Execute("INSERT INTO return_items(return_id,sale_item_id,product_id,qty,amount,condition) VALUES(@rid,@siid,@pid,@qty,@amount,@cond)",
                    new { rid, siid, pid = si.ProductId, qty, amount = amt, cond = restock ? "RESTOCK" : "DAMAGED" }, tx);
                // Only restocked items go back into inventory and count toward cost returned;
                // damaged ones are recorded on the return but not restocked.
                if (restock)
                {
                    Inventory.Apply(c, tx, si.ProductId, qty, "RETURN", si.UnitCost, "RETURN", rid, no);
                    costBack += si.UnitCost * qty / 1000.0;
                }
            }
            c.Execute("UPDATE returns SET total=@total, cost_back=@costBack WHERE id=@rid", new { total, costBack, rid }, tx);
            c.Execute("UPDATE sales SET returned_total=returned_total+@total WHERE id=@saleId", new { total, saleId }, tx);

            // A cash refund is a negative cash move on the open shift; any other method lowers the
            // sale customer's balance by the refunded total.
            if (refundMethod == "CASH") Shifts.AddCash(c, tx, shiftId!.Value, "REFUND", -total, "RETURN", rid, no);
            else c.Execute("UPDATE customers SET balance=balance-@total WHERE id=@cid", new { total, cid = sale.CustomerId }, tx);
            Audit.Write(c, tx, "sale.return", $"{no} ← {sale.InvoiceNo}: {Fmt.Money(total)} ({refundMethod})");
            return no;
        });
    }

    /// <summary>
    /// The JSON is stored as given; nothing here reads or checks its contents.
    /// </summary>
    public static void Hold(string label, long? customerId, string json) =>
        Exec("INSERT INTO held_carts(label,user_id,customer_id,data,created_at) VALUES(@label,@u,@customerId,@json,@t)",
            new { label, u = Session.UserId, customerId, json, t = Clock.Now() });

    public static List<HeldCart> HeldCarts() => Query<HeldCart>("SELECT * FROM held_carts ORDER BY id DESC");
    public static void DeleteHeld(long id) => Exec("DELETE FROM held_carts WHERE id=@id", new { id });
}
