/*
 * Owner-only corrections that undo sales, purchases, payments and expenses. Each public method
 * first checks the session role, then reverses stock, balances and drawer cash before marking or
 * deleting the record and writing an audit entry. Voided invoices keep their row but get a
 * "[VOID]" note prefix, which is also the check against voiding twice. ReverseDrawer deletes cash
 * moves that are still in the open shift and posts opposite moves into the open shift for those in
 * closed shifts.
 */
using ElraVan.Core.Data;
using Dapper;

namespace ElraVan.Core.Services;

public static class OwnerTools
{
    private static void RequireOwner()
    {
        // With no logged-in user the role is null, so this also throws.
        if (Session.User?.Role != "OWNER") throw new BusinessException("err.owner_only");
    }

    /// <summary>إلغاء فاتورة بيع كاملة — يرجع المخزون ويلغي الأثر المالي.</summary>
    public static string VoidSale(long saleId, string reason)
    {
        RequireOwner();
        var s = Sales.Get(saleId) ?? throw new BusinessException("err.not_found");
        if ((s.Note ?? "").StartsWith("[VOID]")) throw new BusinessException("err.already_void");
        // Only quantities not yet returned are sent back, each marked for restocking.
        var lines = Sales.Items(saleId)
            .Where(i => i.Qty - i.ReturnedQty > 0)
            .Select(i => (i.Id, Qty: i.Qty - i.ReturnedQty, Restock: true)).ToList();
        string? ret = null;
        if (lines.Count > 0)
        {
            // A sale with a customer and a credit part is refunded to the account; all others are
            // refunded as cash.
            string refund = s.CustomerId.HasValue && s.CreditAmount > 0 ? "CREDIT" : "CASH";
            ret = Sales.Return(saleId, lines, refund, "VOID: " + reason);
        }
        Db.Exec("UPDATE sales SET note=@n WHERE id=@saleId", new { n = ("[VOID] " + reason + " " + s.Note).Trim(), saleId });
        Audit.Write("owner.void_sale", s.InvoiceNo + ": " + reason);
        // A fully returned sale produces no return document, so its invoice number is returned
        // instead.
        return ret ?? s.InvoiceNo;
    }

    /// <summary>إلغاء فاتورة مشتريات — يسحب الداخل من المخزون ويعكس الحسابات.</summary>
    public static void VoidPurchase(long purchaseId, string reason)
    {
        RequireOwner();
        Db.Tx((c, tx) =>
        {
            var p = c.QueryFirstOrDefault<Purchase>("SELECT * FROM purchases WHERE id=@purchaseId", new { purchaseId }, tx) ?? throw new BusinessException("err.not_found");
            if ((p.Note ?? "").StartsWith("[VOID]")) throw new BusinessException("err.already_void");
            var items = c.Query<PurchaseItem>("SELECT * FROM purchase_items WHERE purchase_id=@purchaseId", new { purchaseId }, tx).ToList();
            bool asPurchase = p.Type == "PURCHASE";
            // Received quantities are taken out again and quantities returned to the supplier are
            // put back, without counting as purchased.
            foreach (var it in items)
                Inventory.Apply(c, tx, it.ProductId, asPurchase ? -it.Qty : it.Qty,
                    "ADJUST", it.UnitCost, "PURCHASE", purchaseId, p.PurchaseNo + " VOID", countsPurchased: false);
            if (p.SupplierId is not null)
            {
                // Only the unpaid part is undone: a purchase of 1000 with 400 paid lowers the
                // supplier balance by 600.
                long delta = asPurchase ? -(p.Total - p.Paid) : (p.Total - p.Paid);
                c.Execute("UPDATE suppliers SET balance=balance+@delta WHERE id=@sid", new { delta, sid = p.SupplierId }, tx);
            }
            // Drawer moves for this purchase are summed and reversed as one move in the currently
            // open shift, so -400 becomes a CASH_IN of 400.
            long drawer = c.Query<long>("SELECT amount FROM cash_moves WHERE ref_type='PURCHASE' AND ref_id=@purchaseId", new { purchaseId }, tx).Sum();
            if (drawer != 0)
            {
                long? sh = Shifts.OpenId(c, tx);
                if (sh is null) throw new BusinessException("err.no_shift");
                // الحركة الأصلية كانت بإشارة مختلفة — نعكسها
                Shifts.AddCash(c, tx, sh.Value, drawer < 0 ? "CASH_IN" : "CASH_OUT", -drawer, "PURCHASE_VOID", purchaseId, p.PurchaseNo);
            }
            c.Execute("UPDATE purchases SET note=@n WHERE id=@purchaseId", new { n = ("[VOID] " + reason + " " + p.Note).Trim(), purchaseId }, tx);
            Audit.Write(c, tx, "owner.void_purchase", p.PurchaseNo + ": " + reason);
        });
    }

    public static void DeleteCustomerPayment(long id)
    {
        RequireOwner();
        Db.Tx((c, tx) =>
        {
            dynamic p = c.QueryFirstOrDefault("SELECT * FROM customer_payments WHERE id=@id", new { id }, tx) ?? throw new BusinessException("err.not_found");
            // The amount is added back to the customer's balance before the drawer move and the
            // payment row are undone.
            long amount = p.amount, cid = p.customer_id;
            c.Execute("UPDATE customers SET balance=balance+@amount WHERE id=@cid", new { amount, cid }, tx);
            ReverseDrawer(c, tx, "CUSTOMER_PAYMENT", id);
            c.Execute("DELETE FROM customer_payments WHERE id=@id", new { id }, tx);
            Audit.Write(c, tx, "owner.delete_customer_payment", $"#{id}: {Fmt.Money(amount)}");
        });
    }

    public static void DeleteSupplierPayment(long id)
    {
        RequireOwner();
        Db.Tx((c, tx) =>
        {
            dynamic p = c.QueryFirstOrDefault("SELECT * FROM supplier_payments WHERE id=@id", new { id }, tx) ?? throw new BusinessException("err.not_found");
            // Same order as customer payments, applied to the supplier balance.
            long amount = p.amount, sid = p.supplier_id;
            c.Execute("UPDATE suppliers SET balance=balance+@amount WHERE id=@sid", new { amount, sid }, tx);
            ReverseDrawer(c, tx, "SUPPLIER_PAYMENT", id);
            c.Execute("DELETE FROM supplier_payments WHERE id=@id", new { id }, tx);
            Audit.Write(c, tx, "owner.delete_supplier_payment", $"#{id}: {Fmt.Money(amount)}");
        });
    }

    public static void DeleteExpense(long id)
    {
        RequireOwner();
        Db.Tx((c, tx) =>
        {
            var e = c.QueryFirstOrDefault<Expense>("SELECT * FROM expenses WHERE id=@id", new { id }, tx);
            // A missing expense is skipped silently; unlike Expenses.Delete, an expense from a
            // closed shift is still reversed through a correcting move.
            if (e is null) return;
            ReverseDrawer(c, tx, "EXPENSE", id);
            c.Execute("DELETE FROM expenses WHERE id=@id", new { id }, tx);
            Audit.Write(c, tx, "owner.delete_expense", e.Category + ": " + Fmt.Money(e.Amount));
        });
    }

    /// <summary>الحركة مكتوبة بنفس الإشارة الأصلية — الحركة المعاكسة تعيد الدرج لمكانه.</summary>
    private static void ReverseDrawer(System.Data.Common.DbConnection c, System.Data.Common.DbTransaction tx, string refType, long id)
    {
        var moves = c.Query<(long shift_id, long amount)>(
            "SELECT shift_id, amount FROM cash_moves WHERE ref_type=@refType AND ref_id=@id", new { refType, id }, tx).ToList();
        // Records with no drawer moves need no open shift.
        if (moves.Count == 0) return;
        long? open = Shifts.OpenId(c, tx);
        foreach (var (shift, amount) in moves)
        {
            if (open == shift)
                c.Execute("DELETE FROM cash_moves WHERE ref_type=@refType AND ref_id=@id AND shift_id=@shift", new { refType, id, shift }, tx);
            else
            {
                // A correction for a closed shift needs an open shift to post into; an amount of
                // -300 in a closed shift becomes a CASH_IN of 300 in the open one.
                if (open is null) throw new BusinessException("err.no_shift");
                Shifts.AddCash(c, tx, open.Value, amount < 0 ? "CASH_IN" : "CASH_OUT", -amount, refType + "_VOID", id, "@owner.correction");
            }
        }
    }
}
