/*
 * Writes rows to audit_log stamped with the session user's id, username and Clock.Now, and reads
 * them back by date range; the transaction overload commits or rolls back with the caller's work.
 */
using System.Data.Common;
using Dapper;
using ElraVan.Core.Data;

namespace ElraVan.Core.Services;

public static class Audit
{
    public static void Write(string action, string? details = null)
    {
        Db.Exec("INSERT INTO audit_log(user_id,username,action,details,created_at) VALUES(@u,@n,@action,@details,@t)",
            new { u = Session.User?.Id, n = Session.User?.Username, action, details, t = Clock.Now() });
    }

    public static void Write(DbConnection c, DbTransaction tx, string action, string? details = null)
    {
        c.Execute("INSERT INTO audit_log(user_id,username,action,details,created_at) VALUES(@u,@n,@action,@details,@t)",
            new { u = Session.User?.Id, n = Session.User?.Username, action, details, t = Clock.Now() }, tx);
    }

    /// <summary>
    /// Dates widen to whole days through Clock.DayStart and DayEnd. A blank q skips text matching;
    /// otherwise q matches as a substring of action, details or username. Rows come newest id
    /// first, at most 2000.
    /// </summary>
    public static List<AuditEntry> List(DateTime from, DateTime to, string? q = null) =>
        Db.Query<AuditEntry>("""
            SELECT * FROM audit_log
            WHERE created_at BETWEEN @a AND @b
              AND (@q IS NULL OR action LIKE @q OR details LIKE @q OR username LIKE @q)
            ORDER BY id DESC LIMIT 2000
            """,
            new { a = Clock.DayStart(from), b = Clock.DayEnd(to), q = string.IsNullOrWhiteSpace(q) ? null : "%" + q + "%" });
}
