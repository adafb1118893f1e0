/*
 * Manages per-terminal cash shifts: opening one, finding the open one, recording signed cash
 * moves, summarising and closing. A shift belongs to the terminal name, which a per-request async
 * value can override so each tablet keeps its own drawer; shifts with no terminal match every
 * terminal. Every cash event is a row in cash_moves with a signed amount, so the expected drawer
 * balance is opening cash plus the sum of all moves for the shift. Sales and returns call
 * RequireOpen, OpenId and AddCash with their own connection and transaction so cash rows commit or
 * roll back with the document.
 */
using System.Data.Common;
using Dapper;
using ElraVan.Core.Data;
using static ElraVan.Core.Data.Db;

namespace ElraVan.Core.Services;

public static class Shifts
{
    /// <summary>
    /// The async-local value wins when set, so concurrent web requests see their own terminal while
    /// desktop code falls back to the machine name.
    /// </summary>
    public static string Terminal { get => WebTerminal.Value ?? _terminal; set => _terminal = value; }
    private static string _terminal = Environment.MachineName;
    /// <summary>In web mode each request overrides the machine name so every tablet gets its own drawer.</summary>
    public static readonly System.Threading.AsyncLocal<string?> WebTerminal = new();

    /// <summary>
    /// Picks the newest open shift for this terminal, or an untagged one.
    /// </summary>
    public static Shift? Current() =>
        One<Shift>("SELECT s.*, u.username FROM shifts s LEFT JOIN users u ON u.id=s.user_id " +
                   "WHERE s.status='OPEN' AND (s.terminal=@T OR s.terminal IS NULL) ORDER BY s.id DESC LIMIT 1", new { T = Terminal });

    public static Shift Open(long openingCash, string? note = null)
    {
        // The open-shift check runs before the transaction starts, not inside it.
        if (Current() != null) throw new BusinessException("err.shift_open");
        Tx((c, tx) =>
        {
            var id = c.ExecuteScalar<long>(
                "INSERT INTO shifts(user_id,opened_at,opening_cash,note,status,terminal) VALUES(@u,@t,@openingCash,@note,'OPEN',@T) RETURNING id",
                new { u = Session.UserId, t = Clock.Now(), openingCash, note, T = Terminal }, tx);
            Audit.Write(c, tx, "shift.open", $"#{id} {Fmt.Money(openingCash)}");
        });
        // Reloads through Current so the returned shift includes the joined username.
        return Current()!;
    }

    public static long RequireOpen(DbConnection c, DbTransaction? tx)
    {
        // Un-tagged shifts (terminal NULL) match every terminal.
        var id = c.ExecuteScalar<long?>("SELECT id FROM shifts WHERE status='OPEN' AND (terminal=@T OR terminal IS NULL) ORDER BY id DESC LIMIT 1",
            new { T = Terminal }, tx);
        return id ?? throw new BusinessException("err.no_shift");
    }

    /// <summary>
    /// Same query as RequireOpen but returns null instead of throwing, for callers where a shift is
    /// optional.
    /// </summary>
    public static long? OpenId(DbConnection c, DbTransaction? tx) =>
        c.ExecuteScalar<long?>("SELECT id FROM shifts WHERE status='OPEN' AND (terminal=@T OR terminal IS NULL) ORDER BY id DESC LIMIT 1",
            new { T = Terminal }, tx);

    /// <summary>
    /// Amount is signed: sales and cash-ins are positive, refunds and cash-outs negative.
    /// </summary>
    public static void AddCash(DbConnection c, DbTransaction? tx, long shiftId, string type, long amount,
                               string? refType, long? refId, string? note) =>
        c.Execute("INSERT INTO cash_moves(shift_id,type,amount,ref_type,ref_id,note,user_id,created_at) VALUES(@shiftId,@type,@amount,@refType,@refId,@note,@u,@t)",
            new { shiftId, type, amount, refType, refId, note, u = Session.UserId, t = Clock.Now() }, tx);

    public static void CashInOut(long amount, string note) => Tx((c, tx) =>
    {
        var s = RequireOpen(c, tx);
        // The sign of the amount picks the move type, so 0 counts as a cash-in.
        AddCash(c, tx, s, amount >= 0 ? "CASH_IN" : "CASH_OUT", amount, null, null, note);
        Audit.Write(c, tx, amount >= 0 ? "cash.in" : "cash.out", Fmt.Money(amount) + " " + note);
    });

    /// <summary>
    /// Opening cash plus the signed sum of every move; COALESCE makes a shift with no moves equal
    /// its opening cash.
    /// </summary>
    public static long Expected(long shiftId) => Scalar<long>(
        "SELECT s.opening_cash + COALESCE((SELECT SUM(amount) FROM cash_moves WHERE shift_id=s.id),0) " +
        "FROM shifts s WHERE s.id=@shiftId", new { shiftId });

    public static List<CashMove> Moves(long shiftId) => Query<CashMove>(
        "SELECT m.*, u.username FROM cash_moves m LEFT JOIN users u ON u.id=m.user_id WHERE m.shift_id=@shiftId ORDER BY m.id DESC", new { shiftId });

    public class ShiftSummary
    {
        public long Opening, CashSales, CardSales, CreditSales, Refunds, CashIn, CashOut, Expenses;
        public long CustomerPayments, SupplierPayments;
        public long Expected;
        public long SalesCount, SalesTotal;
    }

    public static ShiftSummary Summary(long shiftId)
    {
        using var c = Db.Open();
        var o = new ShiftSummary();
        o.Opening = c.ExecuteScalar<long>("SELECT opening_cash FROM shifts WHERE id=@shiftId", new { shiftId });
        // Sums cash moves per type; types with no rows are absent and read as 0 through G.
        var sums = c.Query<(string type, long amt)>(
            "SELECT type, SUM(amount) FROM cash_moves WHERE shift_id=@shiftId GROUP BY type", new { shiftId })
            .ToDictionary(x => x.type, x => x.amt);
        long G(string k) => sums.TryGetValue(k, out var v) ? v : 0;
        o.CashSales = G("SALE"); o.Refunds = G("REFUND"); o.CashIn = G("CASH_IN"); o.CashOut = G("CASH_OUT");
        o.Expenses = G("EXPENSE"); o.CustomerPayments = G("CUSTOMER_PAYMENT"); o.SupplierPayments = G("SUPPLIER_PAYMENT");
        // Card and credit totals come from the sales table because only cash is recorded as a cash
        // move.
        var counts = c.QueryFirst<(long cnt, long total, long card, long credit)>(
            "SELECT COUNT(*), COALESCE(SUM(total),0), COALESCE(SUM(card_amount),0), COALESCE(SUM(credit_amount),0) FROM sales WHERE shift_id=@shiftId", new { shiftId });
        o.SalesCount = counts.cnt; o.SalesTotal = counts.total;
        o.CardSales = counts.card; o.CreditSales = counts.credit;
        // Adds every move type, including any not copied into a named field, so it matches
        // Expected and Close.
        o.Expected = o.Opening + sums.Values.Sum();
        return o;
    }

    /// <summary>
    /// Expected cash is recomputed inside the transaction; the status condition leaves an already
    /// closed shift unchanged, and a null note keeps the existing note.
    /// </summary>
    public static void Close(long shiftId, long counted, string? note) => Tx((c, tx) =>
    {
        var expected = c.ExecuteScalar<long>(
            "SELECT s.opening_cash + COALESCE((SELECT SUM(amount) FROM cash_moves WHERE shift_id=s.id),0) FROM shifts s WHERE s.id=@shiftId",
            new { shiftId }, tx);
        c.Execute("UPDATE shifts SET status='CLOSED', closed_at=@t, expected_cash=@expected, counted_cash=@counted, " +
                  "difference=@diff, note=COALESCE(@note,note), closed_by=@u WHERE id=@shiftId AND status='OPEN'",
            new { t = Clock.Now(), expected, counted, diff = counted - expected, note, u = Session.UserId, shiftId }, tx);
        Audit.Write(c, tx, "shift.close", $"#{shiftId} expected={expected} counted={counted} diff={counted - expected}");
    });

    /// <summary>
    /// Filters on the opening time, widened to whole days, newest first.
    /// </summary>
    public static List<Shift> History(DateTime from, DateTime to) => Query<Shift>(
        "SELECT s.*, u.username FROM shifts s LEFT JOIN users u ON u.id=s.user_id WHERE s.opened_at BETWEEN @a AND @b ORDER BY s.id DESC",
        new { a = Clock.DayStart(from), b = Clock.DayEnd(to) });
}
