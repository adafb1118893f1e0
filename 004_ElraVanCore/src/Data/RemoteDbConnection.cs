/*
 * Lets a till talk to the main computer through ADO.NET. RemoteDbConnection opens a TCP stream and
 * does a version-and-key handshake. RemoteDbCommand and RemoteDbTransaction turn each Execute,
 * Begin, Commit or Rollback into one request on that stream, and Wire holds the operation codes
 * and tagged value format that both ends share. Every request goes through Request, which writes
 * the operation, flushes, reads a status byte and leaves the shared reader at the answer. Each
 * answer must be read whole before the next request is written, and Call turns a dropped link into
 * a closed connection and a BusinessException.
 */
using System.Data;
using System.Data.Common;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using ElraVan.Core.Services;

namespace ElraVan.Core.Data;

/// <summary>
/// A till's connection to the main computer: every command's SQL and parameters go over TCP to
/// NetServer, which runs them on the host's database. Business rules stay in the services here.
/// </summary>
public sealed class RemoteDbConnection(string host, int port, string? key, string? terminal) : DbConnection
{
    /// <summary>
    /// Null while closed; Close clears these together with the current transaction.
    /// </summary>
    TcpClient? _tcp;
    BinaryReader? _r;
    BinaryWriter? _w;
    ConnectionState _state = ConnectionState.Closed;

    [System.Diagnostics.CodeAnalysis.AllowNull]
    public override string ConnectionString { get; set; } = $"{host}:{port}";
    public override string Database => "main";
    public override string DataSource => host;
    /// <summary>
    /// Reports the local protocol version, not anything received from the host.
    /// </summary>
    public override string ServerVersion => Wire.Version.ToString();
    public override ConnectionState State => _state;
    internal RemoteDbTransaction? Transaction { get; set; }

    public override void Open()
    {
        if (_state == ConnectionState.Open) return;
        try
        {
            _tcp = new TcpClient { NoDelay = true };
            // The connect task is waited on for at most five seconds; a timeout or a refusal lands
            // in the catch below.
            if (!_tcp.ConnectAsync(host, port).Wait(TimeSpan.FromSeconds(5))) throw new TimeoutException(host + ":" + port);
            var s = new BufferedStream(_tcp.GetStream());
            _r = new BinaryReader(s); _w = new BinaryWriter(s);
            // The handshake order is fixed: protocol version, then key, then terminal, with null
            // sent as an empty string. Flush pushes them through the buffered stream.
            _w.Write(Wire.Version); _w.Write(key ?? ""); _w.Write(terminal ?? ""); _w.Flush();
        }
        catch (Exception ex)
        {
            Close();
            // A failed Wait wraps the real error in an AggregateException, so its inner message is
            // shown when there is one.
            throw new BusinessException("err.net_connect", host, (ex as AggregateException)?.InnerException?.Message ?? ex.Message);
        }
        // Read through Call, so a link dropped before the answer closes the connection and gives
        // err.net_lost rather than err.net_connect.
        byte answer = Call(() => _r!.ReadByte());
        // Only BadKey and BadVersion abort; any other answer byte leaves the connection open.
        if (answer == Wire.BadKey) { Close(); throw new BusinessException("err.net_key"); }
        if (answer == Wire.BadVersion) { Close(); throw new BusinessException("err.net_version"); }
        _state = ConnectionState.Open;
    }

    public override void Close()
    {
        // Clearing Transaction means a later Rollback on that transaction returns without sending
        // anything.
        _tcp?.Dispose();
        _tcp = null; _r = null; _w = null; Transaction = null;
        _state = ConnectionState.Closed;
    }

    public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
    {
        // Sent before the transaction object exists, so a failed Begin never yields a transaction.
        Request(Wire.Begin, null);
        return Transaction = new RemoteDbTransaction(this, isolationLevel);
    }

    protected override DbCommand CreateDbCommand() => new RemoteDbCommand { Connection = this };

    protected override void Dispose(bool disposing)
    {
        if (disposing) Close();
        base.Dispose(disposing);
    }

    /// <summary>Sends one request and returns the reader positioned at its answer; a server error is rethrown here.</summary>
    internal BinaryReader Request(byte op, RemoteDbCommand? cmd)
    {
        // Checked outside Call, so using a closed connection throws InvalidOperationException
        // without closing anything.
        if (_w == null) throw new InvalidOperationException("The connection is not open.");
        return Call(() =>
        {
            _w.Write(op);
            if (cmd != null)
            {
                // A command goes as its text, the parameter count, then each name followed by a
                // tagged value from Wire.WriteValue; a null text or name is sent as an empty
                // string.
                _w.Write(cmd.CommandText ?? "");
                _w.Write(cmd.Parameters.Count);
                foreach (DbParameter p in cmd.Parameters) { _w.Write(p.ParameterName ?? ""); Wire.WriteValue(_w, p.Value); }
            }
            _w.Flush();
            // A Failed status is followed by the error text. RemoteSqlException is not an I/O
            // error, so Call lets it pass and the connection stays open. Any other status leaves
            // the reader at the start of the answer.
            if (_r!.ReadByte() == Wire.Failed) throw new RemoteSqlException(_r.ReadString());
            return _r;
        });
    }

    /// <summary>A dropped network becomes err.net_lost; the connection is then unusable.</summary>
    T Call<T>(Func<T> io)
    {
        try { return io(); }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
        {
            Close();
            throw new BusinessException("err.net_lost", ex.Message);
        }
    }
}

/// <summary>An SQL error reported by the main computer.</summary>
public sealed class RemoteSqlException(string message) : DbException(message);

/// <summary>
/// Sends only Commit or Rollback over its connection, and can end once.
/// </summary>
public sealed class RemoteDbTransaction(RemoteDbConnection connection, IsolationLevel level) : DbTransaction
{
    bool _done;
    public override IsolationLevel IsolationLevel => level;
    protected override DbConnection DbConnection => connection;

    public override void Commit() { End(Wire.Commit); }
    public override void Rollback() { End(Wire.Rollback); }

    void End(byte op)
    {
        // _done is set before sending, so even a request that fails cannot be followed by a second
        // Commit or Rollback.
        if (_done) throw new InvalidOperationException("The transaction has already ended.");
        _done = true;
        // Detached first, so the connection stops reporting this transaction even if the request
        // below throws.
        connection.Transaction = null;
        // A dropped connection took its transaction with it (the host rolls it back), so there is nothing to roll back here.
        if (op == Wire.Rollback && connection.State != ConnectionState.Open) return;
        // A Commit on a closed connection reaches Request and throws InvalidOperationException
        // there.
        connection.Request(op, null);
    }

    protected override void Dispose(bool disposing)
    {
        // Like SQLite: a transaction left open is rolled back when it is disposed.
        if (disposing && !_done && connection.State == ConnectionState.Open) Rollback();
        base.Dispose(disposing);
    }
}

public sealed class RemoteDbCommand : DbCommand
{
    readonly RemoteParameterCollection _params = new();

    [System.Diagnostics.CodeAnalysis.AllowNull]
    public override string CommandText { get; set; } = "";
    public override int CommandTimeout { get; set; } = 30;
    public override CommandType CommandType { get; set; } = CommandType.Text;
    public override bool DesignTimeVisible { get; set; }
    public override UpdateRowSource UpdatedRowSource { get; set; }
    protected override DbConnection? DbConnection { get; set; }
    protected override DbParameterCollection DbParameterCollection => _params;
    protected override DbTransaction? DbTransaction { get; set; }

    /// <summary>
    /// Resolved on every execute; a command with no connection, or with another kind of
    /// DbConnection, throws here.
    /// </summary>
    RemoteDbConnection Remote => DbConnection as RemoteDbConnection ?? throw new InvalidOperationException("The command has no remote connection.");

    /// <summary>Results arrive whole, so there is nothing running to cancel.</summary>
    public override void Cancel() { }
    /// <summary>The host prepares each statement when it runs it.</summary>
    public override void Prepare() { }
    /// <summary>
    /// Only the parameter's name and value ever reach the wire.
    /// </summary>
    protected override DbParameter CreateDbParameter() => new SqliteParameter();

    /// <summary>
    /// The answer to a non-query is a 32-bit count.
    /// </summary>
    public override int ExecuteNonQuery() => Remote.Request(Wire.NonQuery, this).ReadInt32();

    public override object? ExecuteScalar() => Wire.ReadValue(Remote.Request(Wire.Scalar, this));

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
        var r = Remote.Request(Wire.Reader, this);
        // The answer holds a table count, then for each table a column count, the column names, a
        // row count and that many rows of tagged values.
        var tables = new DataTable[r.ReadInt32()];
        for (int t = 0; t < tables.Length; t++)
        {
            var table = tables[t] = new DataTable();
            var names = new string[r.ReadInt32()];
            for (int i = 0; i < names.Length; i++) names[i] = r.ReadString();
            var rows = new List<object?[]>();
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                var row = new object?[names.Length];
                for (int i = 0; i < row.Length; i++) row[i] = Wire.ReadValue(r);
                rows.Add(row);
            }
            // A column takes the type its values share; INTEGER mixed with REAL reads as REAL.
            for (int i = 0; i < names.Length; i++)
            {
                // Nulls are ignored when choosing a type. Values 5 and 7 give long, 5 and 2.5 give
                // double, and 5 and "x" give object. A column with no non-null value also falls to
                // object.
                var types = rows.Select(x => x[i]).Where(v => v != null).Select(v => v!.GetType()).Distinct().ToList();
                var type = types.Count == 1 ? types[0] : types.Count == 2 && types.Contains(typeof(long)) && types.Contains(typeof(double)) ? typeof(double) : typeof(object);
                table.Columns.Add(new DataColumn(names[i], type));
            }
            // DataTable needs DBNull rather than null for a missing value.
            foreach (var row in rows) table.Rows.Add(row.Select(v => v ?? DBNull.Value).ToArray());
        }
        // One reader over every table, so NextResult steps from one result set to the next.
        return new DataTableReader(tables);
    }
}

/// <summary>The till protocol: both ends of it.</summary>
internal static class Wire
{
    public const int Version = 1;
    /// <summary>
    /// Status bytes: the handshake answer and the first byte of every reply. Ok is never compared;
    /// any byte but Failed counts as success.
    /// </summary>
    public const byte Ok = 0, BadKey = 1, BadVersion = 2, Failed = 3;
    public const byte NonQuery = 1, Scalar = 2, Reader = 3, Begin = 4, Commit = 5, Rollback = 6;

    public static void WriteValue(BinaryWriter w, object? v)
    {
        switch (v)
        {
            // Each value is a tag byte and a payload: 0 for null, 1 for a 64-bit integer, 2 for a
            // double, 3 for a string, 4 for length-prefixed bytes.
            case null or DBNull: w.Write((byte)0); break;
            // A bool goes as integer 1 or 0, so it reads back as a long.
            case bool b: w.Write((byte)1); w.Write(b ? 1L : 0L); break;
            case byte or sbyte or short or ushort or int or uint or long: w.Write((byte)1); w.Write(Convert.ToInt64(v)); break;
            // decimal and ulong are converted to double too, so they read back as double.
            case float or double or decimal or ulong: w.Write((byte)2); w.Write(Convert.ToDouble(v)); break;
            case byte[] bytes: w.Write((byte)4); w.Write(bytes.Length); w.Write(bytes); break;
            // A DateTime becomes text to the second, so a time of 14:05:09.750 loses its .750.
            case DateTime d: w.Write((byte)3); w.Write(d.ToString("yyyy-MM-dd HH:mm:ss")); break;
            default: w.Write((byte)3); w.Write(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? ""); break;
        }
    }

    /// <summary>
    /// Mirrors WriteValue, but never returns DBNull; an unknown tag throws InvalidDataException.
    /// </summary>
    public static object? ReadValue(BinaryReader r) => r.ReadByte() switch
    {
        0 => null,
        1 => r.ReadInt64(),
        2 => r.ReadDouble(),
        3 => r.ReadString(),
        4 => r.ReadBytes(r.ReadInt32()),
        var t => throw new InvalidDataException("value type " + t)
    };
}
