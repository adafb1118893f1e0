/*
 * The current user is Web's async-flow value when set, else the process-wide one; UserId is 0 with
 * no user.
 */
using ElraVan.Core.Data;

namespace ElraVan.Core.Services;

public static class Session
{
    private static User? _user;
    public static User? User { get => Web.Value ?? _user; set => _user = value; }

    public static readonly System.Threading.AsyncLocal<User?> Web = new();
    public static long UserId => User?.Id ?? 0;

    public static bool Can(string perm) => User != null && User.Has(perm);
}
