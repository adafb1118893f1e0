/*
 * Keeps command parameters in a plain list and exposes them through the DbParameterCollection
 * contract, so callers can add, find, replace and remove them by position or by name. Every
 * name-based member goes through IndexOf(string). That method compares names case-insensitively
 * after stripping a leading '@', '$' or ':', so "@Id" and ":id" match the same parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace ElraVan.Core.Data;

public sealed class RemoteParameterCollection : DbParameterCollection
{
    private readonly List<DbParameter> _l = new();
    public override int Count => _l.Count;
    public override object SyncRoot => _l;
    /// <summary>
    /// Values that are not a DbParameter fail the cast with InvalidCastException. Returns the new
    /// item's index, for example 0 after the first add.
    /// </summary>
    public override int Add(object value) { _l.Add((DbParameter)value); return _l.Count - 1; }
    public override void AddRange(Array values) { foreach (var v in values) Add(v!); }
    public override void Clear() => _l.Clear();
    public override bool Contains(object value) => _l.Contains((DbParameter)value);
    public override bool Contains(string value) => IndexOf(value) >= 0;
    public override void CopyTo(Array array, int index) => ((ICollection)_l).CopyTo(array, index);
    public override IEnumerator GetEnumerator() => _l.GetEnumerator();
    protected override DbParameter GetParameter(int index) => _l[index];
    protected override DbParameter GetParameter(string name) => _l[IndexOf(name)];
    public override int IndexOf(object value) => _l.IndexOf((DbParameter)value);

    // Normalize the bare name: strip any '@', '$' or ':' prefix.
    private static string N(string? n) => (n ?? "").TrimStart('@', '$', ':');
    /// <summary>
    /// Returns the first match or -1. The name-based getter, setter and RemoveAt pass that -1
    /// straight to the list, so an unknown name throws ArgumentOutOfRangeException.
    /// </summary>
    public override int IndexOf(string name)
        => _l.FindIndex(p => string.Equals(N(p.ParameterName), N(name), StringComparison.OrdinalIgnoreCase));

    public override void Insert(int index, object value) => _l.Insert(index, (DbParameter)value);
    public override void Remove(object value) => _l.Remove((DbParameter)value);
    public override void RemoveAt(int index) => _l.RemoveAt(index);
    public override void RemoveAt(string name) => _l.RemoveAt(IndexOf(name));
    protected override void SetParameter(int index, DbParameter value) => _l[index] = value;
    protected override void SetParameter(string name, DbParameter value) => _l[IndexOf(name)] = value;
}
