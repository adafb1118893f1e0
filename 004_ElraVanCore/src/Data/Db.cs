using Dapper;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace ElraVan.Core.Data;

public static class Db
{
    public const int SchemaVersion = 2;
    private static string _cs = "";

    public static string ConnectionString(string path) => new SqliteConnectionStringBuilder
    {
        DataSource = path,
        Mode = SqliteOpenMode.ReadWriteCreate,
        Pooling = true
    }.ToString();

    public static void Init(string path)
    {
        DefaultTypeMap.MatchNamesWithUnderscores = true;   // Dapper/SQLite: snake_case columns -> PascalCase props
        _cs = ConnectionString(path);
        // Back up before migrating, otherwise the backup is taken after the user_version bump and the pre-upgrade copy is useless.
        bool existed = File.Exists(path);
        using var c = OpenLocal();
        int v = c.ExecuteScalar<int>("PRAGMA user_version");
        // v > 0 skips a brand-new database that has no schema yet.
        if (existed && v > 0 && v < SchemaVersion) Services.BackupService.CreateBackup("pre-upgrade");
        // Downgrade guard: if the DB was created by a newer ElraVan, running an older binary against it
        // would silently succeed and then fail at random when a missing column is first referenced.
        if (v > SchemaVersion) throw new InvalidOperationException($"Database was created by a newer version of ElraVan.");
        Schema.Migrate(c, v);
    }

    // ---- remote (tablet) mode: same Open()/Query/Exec API, backed by the desktop --------
    static string? _rHost, _rKey, _rTerm; static int _rPort;
    public static bool IsRemote => _rHost != null;
    public static string? RemoteHost => _rHost;

    public static void InitRemote(string host, int port, string key, string terminal)
    {
        DefaultTypeMap.MatchNamesWithUnderscores = true;
        _rHost = host; _rPort = port; _rKey = key; _rTerm = terminal;
        try { using var c = Open(); c.ExecuteScalar<long>("SELECT 1"); }   // check key / reachability up-front
        catch { _rHost = null; throw; }
    }

    public static DbConnection Open()
    {
        if (_rHost != null) { var r = new RemoteDbConnection(_rHost, _rPort, _rKey, _rTerm); r.Open(); return r; }
        return OpenLocal();
    }

    public static DbConnection OpenLocal()
    {
        DbConnection c = new SqliteConnection(_cs);
        c.Open();
        c.Execute("PRAGMA foreign_keys=ON; PRAGMA journal_mode=WAL; PRAGMA synchronous=FULL; PRAGMA busy_timeout=8000;");
        return c;
    }

    /// <summary>Called after a restore so new connections open the freshly copied database file.</summary>
    public static void CloseAll() => SqliteConnection.ClearAllPools();

    /// <summary>Runs inside a transaction; rolls back on exception. The work gets the transaction so
    /// its commands run on the same open connection and transaction.</summary>
    public static T Tx<T>(Func<DbConnection, DbTransaction, T> work)
    {
        using var c = Open();
        using var tx = c.BeginTransaction();
        // Commit is inside the try, so a failing commit also rolls back and rethrows.
        try { var r = work(c, tx); tx.Commit(); return r; }
        catch { tx.Rollback(); throw; }
    }

    public static void Tx(Action<DbConnection, DbTransaction> work) =>
        Tx((c, t) => { work(c, t); return 0; });

    public static List<T> Query<T>(string sql, object? p = null)
    {
        using var c = Open();
        return c.Query<T>(sql, p).ToList();
    }

    public static T? One<T>(string sql, object? p = null)
    {
        using var c = Open();
        return c.QueryFirstOrDefault<T>(sql, p);
    }

    public static T Scalar<T>(string sql, object? p = null)
    {
        using var c = Open();
        return c.ExecuteScalar<T>(sql, p)!;
    }

    public static int Exec(string sql, object? p = null)
    {
        using var c = Open();
        return c.Execute(sql, p);
    }

    /// <summary>Atomic counter. Works on the caller's connection and transaction (no nested transaction).</summary>
    public static string NextNumber(DbConnection c, DbTransaction? tx, string counter, string prefix)
    {
        // The counter row is created on first use, so the first number issued is 1.
        c.Execute("INSERT INTO counters(name,value) VALUES(@counter,0) ON CONFLICT(name) DO NOTHING", new { counter }, tx);
        // Runs in the caller's transaction, so a rolled-back sale or return also rolls back its
        // number.
        long v = c.ExecuteScalar<long>("UPDATE counters SET value=value+1 WHERE name=@counter RETURNING value", new { counter }, tx);
        // Example: prefix "X" and value 42 give "X-000042". Past six digits the number simply
        // grows longer.
        return $"{prefix}-{v:D6}";
    }
}
