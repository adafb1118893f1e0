/*
 * Accepts TCP connections from tills and serves each on its own task with its own database
 * connection. A connection starts with a handshake of version, key and terminal name, answered
 * with one status byte. It then loops over requests, each led by an op byte: begin, commit or
 * rollback, or SQL with named parameters. Every request gets Ok plus a payload or Failed plus a
 * message, flushed at once. At most one transaction per connection is open at a time.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;

namespace ElraVan.Core.Data;

/// <summary>
/// The main computer's side of the till protocol: each till connection runs its SQL on its own
/// connection to this computer's database, inside BEGIN/COMMIT/ROLLBACK when the till asks.
/// </summary>
public static class NetServer
{
    static TcpListener? _listener;
    /// <summary>
    /// Terminal names compare case-insensitively.
    /// </summary>
    static readonly ConcurrentDictionary<string, DateTime> Seen = new(StringComparer.OrdinalIgnoreCase);

    public static bool Running => _listener != null;

    /// <summary>Tills (distinct terminal names) heard from in the last five minutes.</summary>
    public static int Clients => Seen.Count(x => DateTime.UtcNow - x.Value < TimeSpan.FromMinutes(5));

    /// <summary>Binds the port on every network adapter; throws when the port is taken.</summary>
    public static void Start(int port, string key)
    {
        var l = new TcpListener(IPAddress.Any, port);
        // Throws a SocketException when the port is taken, before _listener is set, so Running
        // stays false.
        l.Start();
        _listener = l;
        // The accept loop ends when the listener is disposed. Other socket errors skip one accept
        // and go on.
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try { client = await l.AcceptTcpClientAsync(); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { continue; }
                // Each till runs on its own task, so a slow till never holds up new connections.
                _ = Task.Run(() => Serve(client, key));
            }
        });
    }

    static void Serve(TcpClient client, string key)
    {
        using var _ = client;
        client.NoDelay = true;
        try
        {
            // Writes are buffered until Flush, so every reply below must be flushed to reach the
            // till.
            var s = new BufferedStream(client.GetStream());
            var r = new BinaryReader(s);
            var w = new BinaryWriter(s);
            int version = r.ReadInt32();
            string theirKey = r.ReadString(), terminal = r.ReadString();
            // The version is checked before the key, so a till with an old protocol gets
            // BadVersion even with a wrong key.
            byte answer = version != Wire.Version ? Wire.BadVersion : theirKey != key ? Wire.BadKey : Wire.Ok;
            w.Write(answer); w.Flush();
            if (answer != Wire.Ok) return;

            using var c = (SqliteConnection)Db.OpenLocal();
            SqliteTransaction? tx = null;
            try
            {
                while (true)
                {
                    byte op;
                    // A clean end of stream between requests is a normal disconnect.
                    try { op = r.ReadByte(); }
                    catch (EndOfStreamException) { return; }
                    // Refreshed on every request, not only at the handshake.
                    Seen[terminal] = DateTime.UtcNow;
                    string sql = "";
                    var args = new List<(string Name, object? Value)>();
                    if (op is Wire.NonQuery or Wire.Scalar or Wire.Reader)
                    {
                        sql = r.ReadString();
                        // The SQL and parameters are read before execution, so the stream stays
                        // aligned even when the statement then fails.
                        for (int n = r.ReadInt32(); n > 0; n--) args.Add((r.ReadString(), Wire.ReadValue(r)));
                    }
                    try
                    {
                        switch (op)
                        {
                            case Wire.Begin:
                                // A second Begin while one is open is refused by the SQLite driver
                                // with InvalidOperationException and is reported as Failed.
                                tx = c.BeginTransaction();
                                w.Write(Wire.Ok);
                                break;
                            case Wire.Commit or Wire.Rollback:
                                // Commit or Rollback with no open transaction still answers Ok.
                                if (op == Wire.Commit) tx?.Commit(); else tx?.Rollback();
                                tx?.Dispose(); tx = null;
                                w.Write(Wire.Ok);
                                break;
                            case Wire.NonQuery or Wire.Scalar or Wire.Reader:
                                using (var cmd = c.CreateCommand())
                                {
                                    cmd.CommandText = sql;
                                    // With tx null, the statement runs in autocommit.
                                    cmd.Transaction = tx;
                                    // Null values are sent to SQLite as DBNull.
                                    foreach (var (name, value) in args) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
                                    // NonQuery answers Ok plus the affected-row count. Scalar
                                    // answers Ok plus one value.
                                    if (op == Wire.NonQuery) { int n = cmd.ExecuteNonQuery(); w.Write(Wire.Ok); w.Write(n); }
                                    else if (op == Wire.Scalar) { var v = cmd.ExecuteScalar(); w.Write(Wire.Ok); Wire.WriteValue(w, v); }
                                    else WriteRows(cmd, w);
                                }
                                break;
                            default:
                                // An unknown op carries no payload and gets a Failed reply.
                                throw new InvalidDataException("unknown request " + op);
                        }
                    }
                    catch (Exception ex) when (ex is SqliteException or InvalidOperationException or InvalidDataException)
                    {
                        // The connection and any open transaction stay usable after a Failed
                        // reply.
                        w.Write(Wire.Failed); w.Write(ex.Message);
                    }
                    w.Flush();
                }
            }
            finally { tx?.Dispose(); }
        }
        catch (Exception ex) when (ex is IOException or SocketException or EndOfStreamException)
        {
            // The till went away; its open transaction was rolled back with the connection.
        }
    }

    /// <summary>Every result set is read whole before the answer is sent, so an error mid-way still reports cleanly.</summary>
    static void WriteRows(SqliteCommand cmd, BinaryWriter w)
    {
        // Collects every result set first, so a failure part-way leaves nothing written and the
        // caller can still report Failed.
        var sets = new List<(string[] Names, List<object?[]> Rows)>();
        using (var rd = cmd.ExecuteReader())
        {
            do
            {
                var names = Enumerable.Range(0, rd.FieldCount).Select(rd.GetName).ToArray();
                var rows = new List<object?[]>();
                while (rd.Read())
                {
                    var row = new object?[rd.FieldCount];
                    // A database NULL becomes null.
                    for (int i = 0; i < row.Length; i++) row[i] = rd.IsDBNull(i) ? null : rd.GetValue(i);
                    rows.Add(row);
                }
                sets.Add((names, rows));
            } while (rd.NextResult());
        }
        // Reply layout: Ok, the number of sets, then for each set its column count, column names,
        // row count and every value row by row.
        w.Write(Wire.Ok);
        w.Write(sets.Count);
        foreach (var (names, rows) in sets)
        {
            w.Write(names.Length);
            foreach (var n in names) w.Write(n);
            w.Write(rows.Count);
            foreach (var row in rows) foreach (var v in row) Wire.WriteValue(w, v);
        }
    }
}
