/*
 * Stores a login account and decides whether it holds a given permission.
 */
using System;
namespace ElraVan.Core.Data;

public class User
{
    public long Id { get; set; }
    public string Username { get; set; }
    public string FullName { get; set; }
    public string PasswordHash { get; set; }
    public string Role { get; set; }
    public string Permissions { get; set; } = "";   // comma-separated Perm keys; ignored for OWNER
    /// <summary>
    /// OWNER passes every check, and a null Permissions counts as empty. Entries are matched
    /// exactly, case-sensitive and untrimmed, so "POS, CASH" matches POS but not CASH.
    /// </summary>
    public bool Has(string perm) => Role == Roles.Owner || (Permissions ?? "").Split(',').Contains(perm);
    public bool Active { get; set; } = true;
    public string CreatedAt { get; set; }
    public string? LastLogin { get; set; }
}
