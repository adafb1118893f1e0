/*
 * Records, lists and deletes shop expenses; each write runs in one database transaction that also
 * writes an audit entry. An expense paid from the drawer is tied to the open shift and posted as a
 * negative cash move that references the expense id. Delete later finds that cash move by the same
 * reference and removes it.
 */
using ElraVan.Core.Data;
using Dapper;

namespace ElraVan.Core.Services;

public static class Expenses
{
    public static readonly string[] DefaultCategories = { "rent", "salaries", "electricity", "generator", "water", "internet", "transport", "maintenance", "cleaning", "other" };

    public static void Add(string category, long amount, bool fromDrawer, string? note)
    {
        if (amount <= 0) throw new BusinessException("err.amount");
        Db.Tx((c, tx) =>
        {
            // The open shift id is stored on every expense, even one not paid from the drawer.
            long? shiftId = Shifts.OpenId(c, tx);
            if (fromDrawer && shiftId is null) throw new BusinessException("err.no_shift");
            long id = c.ExecuteScalar<long>(
                @"INSERT INTO expenses(category,amount,from_drawer,shift_id,user_id,note,created_at) VALUES(@category,@amount,@fromDrawer,@shift,@u,@note,@t) RETURNING id",
                new { category, amount, fromDrawer, shift = shiftId, u = Session.UserId, note, t = Clock.Now() }, tx);
            if (fromDrawer)
                Shifts.AddCash(c, tx, shiftId!.Value, "EXPENSE", -amount, "EXPENSE", id, ("@exp." + category + " " + note).Trim());
            Audit.Write(c, tx, "expense.add", category + ": " + Fmt.Money(amount));
        });
    }

    /// <summary>
    /// Both ends widen to whole days, so from and to are inclusive dates.
    /// </summary>
    public static List<Expense> List(DateTime from, DateTime to) => Db.Query<Expense>(
        "SELECT e.*, u.username FROM expenses e LEFT JOIN users u ON u.id=e.user_id WHERE e.created_at BETWEEN @a AND @b ORDER BY e.id DESC",
        new { a = Clock.DayStart(from), b = Clock.DayEnd(to) });

    public static void Delete(long id)
    {
        var e = Db.One<Expense>("SELECT * FROM expenses WHERE id=@id", new { id });
        // An unknown id is ignored without error.
        if (e is null) return;
        Db.Tx((c, tx) =>
        {
            // لا يُرجَع للوردية إلا لو الحركة وقعت عليها
            if (e.FromDrawer)
            {
                // The cash move can only be removed while its shift is still the open one;
                // otherwise the delete is refused.
                if (Shifts.OpenId(c, tx) != e.ShiftId)
                    throw new BusinessException("err.expense_closed_shift");
                c.Execute("DELETE FROM cash_moves WHERE ref_type='EXPENSE' AND ref_id=@id", new { id }, tx);
            }
            c.Execute("DELETE FROM expenses WHERE id=@id", new { id }, tx);
            Audit.Write(c, tx, "expense.delete", e.Category + ": " + Fmt.Money(e.Amount));
        });
    }
}
