/*
 * Keeps customer records and their accounts. List, Get, Save and Deactivate manage the rows.
 * ReceivePayment lowers a customer's balance and, for cash, records the money in the open shift's
 * drawer, all in one transaction. Ledger rebuilds the account history from credit sales, credit
 * refunds and payments, and Running adds the running balance that Suppliers.Ledger reuses.
 */
using Dapper;
using ElraVan.Core.Data;

namespace ElraVan.Core.Services;

public static class Customers
{
    /// <summary>Active customers; q matches name or phone; debtorsOnly keeps balances above zero.</summary>
    public static List<Customer> List(string? q, bool debtorsOnly = false) => Db.Query<Customer>(
        "SELECT * FROM customers WHERE active=1 AND (@q IS NULL OR name LIKE @q OR phone LIKE @q) AND (@debtorsOnly=0 OR balance>0) ORDER BY name",
        new { q = string.IsNullOrWhiteSpace(q) ? null : "%" + Fmt.NormalizeDigits(q.Trim()) + "%", debtorsOnly });

    public static Customer? Get(long id) => Db.One<Customer>("SELECT * FROM customers WHERE id=@id", new { id });

    /// <summary>Creates or updates; the balance is never written here. Sets c.Id and returns it.</summary>
    public static long Save(Customer c)
    {
        if (string.IsNullOrWhiteSpace(c.Name)) throw new BusinessException("err.required");
        c.Name = c.Name.Trim();
        // Id 0 means a new customer. The balance is in neither statement, so saving never changes
        // what a customer owes.
        if (c.Id == 0)
        {
            c.CreatedAt = Clock.Now();
            c.Id = Db.Scalar<long>("INSERT INTO customers(name,phone,address,credit_limit,notes,active,created_at) VALUES(@Name,@Phone,@Address,@CreditLimit,@Notes,@Active,@CreatedAt) RETURNING id", c);
            Audit.Write("customer.create", c.Name);
        }
        else
        {
            Db.Exec("UPDATE customers SET name=@Name, phone=@Phone, address=@Address, credit_limit=@CreditLimit, notes=@Notes, active=@Active WHERE id=@Id", c);
            Audit.Write("customer.update", c.Name);
        }
        return c.Id;
    }

    public static void Deactivate(long id)
    {
        var c = Get(id) ?? throw new BusinessException("err.not_found");
        // Any nonzero balance blocks this, including a balance below zero, where the customer has
        // paid ahead.
        if (c.Balance != 0) throw new BusinessException("err.has_balance", Fmt.Money(c.Balance));
        Db.Exec("UPDATE customers SET active=0 WHERE id=@id", new { id });
        Audit.Write("customer.deactivate", c.Name);
    }

    /// <summary>Credit sales (debit), refunds to the account and payments (credit), oldest first with a running balance.</summary>
    public static IEnumerable<LedgerLine> Ledger(long customerId) => Running(Db.Query<LedgerLine>("""
        SELECT created_at AS date, 'SALE' AS kind, invoice_no AS ref, credit_amount AS debit, 0 AS credit, note FROM sales WHERE customer_id=@customerId AND credit_amount>0
        UNION ALL
        SELECT r.created_at, 'RETURN', r.return_no, 0, r.total, r.note FROM returns r JOIN sales s ON s.id=r.sale_id WHERE s.customer_id=@customerId AND r.refund_method='CREDIT'
        UNION ALL
        SELECT created_at, 'PAYMENT', '#' || id, 0, amount, note FROM customer_payments WHERE customer_id=@customerId
        ORDER BY 1
        """, new { customerId }));

    /// <summary>method is CASH or CARD; cash goes into the open shift's drawer.</summary>
    public static void ReceivePayment(long customerId, long amount, string method, string note)
    {
        if (amount <= 0) throw new BusinessException("err.amount");
        // Any method other than CARD is stored as CASH.
        method = method == "CARD" ? "CARD" : "CASH";
        // The payment row, the balance change, the drawer entry and the audit line are kept or
        // dropped together.
        Db.Tx((c, tx) =>
        {
            var name = c.ExecuteScalar<string?>("SELECT name FROM customers WHERE id=@customerId", new { customerId }, tx) ?? throw new BusinessException("err.not_found");
            // Looked up for card payments too, so they record the open shift when there is one and
            // null otherwise.
            long? shiftId = Shifts.OpenId(c, tx);
            if (method == "CASH" && shiftId is null) throw new BusinessException("err.no_shift");
            long id = c.ExecuteScalar<long>("INSERT INTO customer_payments(customer_id,amount,method,shift_id,user_id,note,created_at) VALUES(@customerId,@amount,@method,@shiftId,@u,@note,@t) RETURNING id",
                new { customerId, amount, method, shiftId, u = Session.UserId, note, t = Clock.Now() }, tx);
            // The balance may go below zero, meaning the customer has paid ahead.
            c.Execute("UPDATE customers SET balance=balance-@amount WHERE id=@customerId", new { amount, customerId }, tx);
            // A positive amount brings cash into the drawer; the payment id and customer name tie
            // the drawer entry to this row.
            if (method == "CASH") Shifts.AddCash(c, tx, shiftId!.Value, "CUSTOMER_PAYMENT", amount, "CUSTOMER_PAYMENT", id, name);
            Audit.Write(c, tx, "customer.payment", $"{name}: {Fmt.Money(amount)} ({method})");
        });
    }

    internal static List<LedgerLine> Running(List<LedgerLine> lines)
    {
        long run = 0;
        // Each line's Running is the previous total plus debit minus credit, so a 12000 sale then
        // a 5000 payment give 12000 and 7000. The list is changed in place and returned.
        foreach (var l in lines) l.Running = run += l.Debit - l.Credit;
        return lines;
    }
}
