/*
 * Keeps supplier records and what the shop owes them, with the same list, save and deactivate
 * rules as customers. Ledger lists only purchases not fully paid, shown as total minus paid: a
 * debit for a purchase and a credit for a RETURN. It skips rows whose note starts with [VOID] and
 * adds payments as credits, so a 20000 purchase with 5000 paid shows a 15000 debit. Pay lowers the
 * balance and can take the cash from the open shift's drawer in the same transaction.
 */
using Dapper;
using ElraVan.Core.Data;

namespace ElraVan.Core.Services;

public static class Suppliers
{
    /// <summary>Active suppliers; q matches name or phone.</summary>
    public static List<Supplier> List(string? q = null) => Db.Query<Supplier>(
        "SELECT * FROM suppliers WHERE active=1 AND (@q IS NULL OR name LIKE @q OR phone LIKE @q) ORDER BY name",
        new { q = string.IsNullOrWhiteSpace(q) ? null : "%" + Fmt.NormalizeDigits(q.Trim()) + "%" });

    public static Supplier? Get(long id) => Db.One<Supplier>("SELECT * FROM suppliers WHERE id=@id", new { id });

    /// <summary>Creates or updates; the balance is never written here. Sets s.Id and returns it.</summary>
    public static long Save(Supplier s)
    {
        if (string.IsNullOrWhiteSpace(s.Name)) throw new BusinessException("err.required");
        s.Name = s.Name.Trim();
        // Id 0 inserts with a creation time; otherwise the row is updated. The balance is in
        // neither statement.
        if (s.Id == 0)
        {
            s.CreatedAt = Clock.Now();
            s.Id = Db.Scalar<long>("INSERT INTO suppliers(name,phone,address,notes,active,created_at) VALUES(@Name,@Phone,@Address,@Notes,@Active,@CreatedAt) RETURNING id", s);
            Audit.Write("supplier.create", s.Name);
        }
        else
        {
            Db.Exec("UPDATE suppliers SET name=@Name, phone=@Phone, address=@Address, notes=@Notes, active=@Active WHERE id=@Id", s);
            Audit.Write("supplier.update", s.Name);
        }
        return s.Id;
    }

    public static void Deactivate(long id)
    {
        var s = Get(id) ?? throw new BusinessException("err.not_found");
        // Any nonzero balance, above or below zero, blocks deactivation.
        if (s.Balance != 0) throw new BusinessException("err.has_balance", Fmt.Money(s.Balance));
        Db.Exec("UPDATE suppliers SET active=0 WHERE id=@id", new { id });
        Audit.Write("supplier.deactivate", s.Name);
    }

    /// <summary>Unpaid purchases (debit), unpaid returns and payments (credit), oldest first with a running balance.</summary>
    public static IEnumerable<LedgerLine> Ledger(long supplierId) => Customers.Running(Db.Query<LedgerLine>("""
        SELECT created_at AS date, CASE type WHEN 'RETURN' THEN 'RETURN' ELSE 'PURCHASE' END AS kind, purchase_no AS ref,
               CASE type WHEN 'RETURN' THEN 0 ELSE total-paid END AS debit, CASE type WHEN 'RETURN' THEN total-paid ELSE 0 END AS credit, note
        FROM purchases WHERE supplier_id=@supplierId AND total<>paid AND (note IS NULL OR note NOT LIKE '[VOID]%')
        UNION ALL
        SELECT created_at, 'PAYMENT', '#' || id, 0, amount, note FROM supplier_payments WHERE supplier_id=@supplierId
        ORDER BY 1
        """, new { supplierId }));

    /// <summary>A payment lowers what the shop owes; fromDrawer takes the cash out of the open shift.</summary>
    public static void Pay(long supplierId, long amount, bool fromDrawer, string note)
    {
        if (amount <= 0) throw new BusinessException("err.amount");
        // The payment row, the balance change, the drawer entry and the audit line are kept or
        // dropped together.
        Db.Tx((c, tx) =>
        {
            var name = c.ExecuteScalar<string?>("SELECT name FROM suppliers WHERE id=@supplierId", new { supplierId }, tx) ?? throw new BusinessException("err.not_found");
            // Read even when fromDrawer is false, so the payment records the open shift when there
            // is one.
            long? shiftId = Shifts.OpenId(c, tx);
            if (fromDrawer && shiftId is null) throw new BusinessException("err.no_shift");
            long id = c.ExecuteScalar<long>("INSERT INTO supplier_payments(supplier_id,amount,from_drawer,shift_id,user_id,note,created_at) VALUES(@supplierId,@amount,@fromDrawer,@shiftId,@u,@note,@t) RETURNING id",
                new { supplierId, amount, fromDrawer, shiftId, u = Session.UserId, note, t = Clock.Now() }, tx);
            // The balance can go below zero, meaning the shop has paid ahead.
            c.Execute("UPDATE suppliers SET balance=balance-@amount WHERE id=@supplierId", new { amount, supplierId }, tx);
            // The negative amount takes cash out of the drawer, so paying 4000 lowers the shift's
            // expected cash by 4000.
            if (fromDrawer) Shifts.AddCash(c, tx, shiftId!.Value, "SUPPLIER_PAYMENT", -amount, "SUPPLIER_PAYMENT", id, name);
            Audit.Write(c, tx, "supplier.payment", $"{name}: {Fmt.Money(amount)}");
        });
    }
}
