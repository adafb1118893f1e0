/*
 * Manages accounts in the users table: login, checking another user's credentials for a
 * permission, and creating or editing users under owner-protection rules. Passwords are kept only
 * as Passwords.Hash output and checked with Passwords.Verify. Save validates before any write, in
 * this order: required fields, a unique username, the owner rules, then password length. Each
 * write is recorded through Audit. Session.User decides who may create or edit owners, and
 * FirstOwner, the owner with the lowest id, can't be renamed, demoted or deactivated.
 */
using ElraVan.Core.Data;

namespace ElraVan.Core.Services;

public static class Auth
{
    /// <summary>
    /// Save uses this so the very first owner can be created while no one is signed in.
    /// </summary>
    public static bool HasUsers() => Db.Scalar<long>("SELECT COUNT(*) FROM users") > 0;

    public static List<User> Users() =>
        Db.Query<User>("SELECT * FROM users ORDER BY active DESC, role, username");

    // Active users, owners first, then managers, accountants and the rest.
    public static List<User> ActiveUsers() =>
        Db.Query<User>("""
            SELECT * FROM users WHERE active=1
            ORDER BY CASE role WHEN 'OWNER' THEN 0 WHEN 'MANAGER' THEN 1 WHEN 'ACCOUNTANT' THEN 2 ELSE 3 END, username
            """);

    public static User? Login(string username, string password)
    {
        // The username is trimmed and inactive users are never found, so they can't log in;
        // last_login is written only after the password verifies.
        var u = Db.One<User>("SELECT * FROM users WHERE username=@username AND active=1", new { username = username?.Trim() });
        if (u == null || !Passwords.Verify(password, u.PasswordHash)) return null;
        Db.Exec("UPDATE users SET last_login=@t WHERE id=@id", new { t = Clock.Now(), id = u.Id });
        return u;
    }

    // Manager authorization: valid credentials of a user holding the given permission.
    public static User? Authorize(string username, string password, string perm)
    {
        // Same lookup as Login, but last_login is left untouched, and the call also fails when the
        // user lacks perm.
        var u = Db.One<User>("SELECT * FROM users WHERE username=@username AND active=1", new { username = username?.Trim() });
        if (u == null || !Passwords.Verify(password, u.PasswordHash) || !u.Has(perm)) return null;
        return u;
    }

    // The first owner account that was created.
    public static string? FirstOwner() =>
        Db.Scalar<string?>("SELECT username FROM users WHERE role='OWNER' ORDER BY id LIMIT 1");

    // Creates or updates a user; a non-empty newPassword sets the password.
    public static long Save(User u, string? newPassword)
    {
        if (string.IsNullOrWhiteSpace(u.Username) || string.IsNullOrWhiteSpace(u.FullName))
            throw new BusinessException("err.required");
        // Excluding the row's own id lets an edit keep its username; a new user has Id 0, so every
        // existing row counts.
        if (Db.Scalar<long>("SELECT COUNT(*) FROM users WHERE username=@Username AND id<>@Id", u) > 0)
            throw new BusinessException("err.username_taken");

        // Only an owner can create another owner
        if (u.Id == 0 && u.Role == "OWNER" && HasUsers() && Session.User?.Role != "OWNER")
            throw new BusinessException("err.owner_only");

        // Id 0 means a new user; any other Id updates the existing row.
        if (u.Id == 0)
        {
            // Passwords need at least 4 characters, so "abc" is rejected.
            if (string.IsNullOrEmpty(newPassword) || newPassword.Length < 4)
                throw new BusinessException("err.password_short");
            u.PasswordHash = Passwords.Hash(newPassword);
            u.CreatedAt = Clock.Now();
            // RETURNING id hands back the new key, which Save also returns.
            u.Id = Db.Scalar<long>("""
                INSERT INTO users(username,full_name,password_hash,role,permissions,active,created_at)
                VALUES(@Username,@FullName,@PasswordHash,@Role,@Permissions,@Active,@CreatedAt) RETURNING id
                """, u);
            Audit.Write("user.create", u.Username);
        }
        else
        {
            var old = Db.One<User>("SELECT * FROM users WHERE id=@Id", u)!;

            // Only an owner can edit an owner, and the first owner can't be demoted or deactivated.
            if (old.Role == "OWNER" && Session.User?.Role != "OWNER") throw new BusinessException("err.owner_locked");
            // FirstOwner is the OWNER with the lowest id, and that account must stay an active
            // owner.
            if (old.Role == "OWNER" && old.Username == FirstOwner() && (u.Role != "OWNER" || !u.Active))
                throw new BusinessException("err.owner_locked");

            // The first owner's username and full name can't be changed
            if (old.Username == FirstOwner() && (u.Username != old.Username || u.FullName != old.FullName))
                throw new BusinessException("err.owner_name_fixed");

            // Promoting someone to owner needs an owner signed in.
            if (u.Role == "OWNER" && old.Role != "OWNER" && Session.User?.Role != "OWNER")
                throw new BusinessException("err.owner_only");

            // The last active owner can't be demoted or deactivated.
            if (old.Role == "OWNER" && (u.Role != "OWNER" || !u.Active)
                && Db.Scalar<long>("SELECT COUNT(*) FROM users WHERE role='OWNER' AND active=1 AND id<>@Id", u) == 0)
                throw new BusinessException("err.last_owner");
            // An empty password here means keep the current one, so only a non-empty password that
            // is too short is refused.
            if (!string.IsNullOrEmpty(newPassword) && newPassword.Length < 4) throw new BusinessException("err.password_short");

            // password_hash is left out here and written separately below, only when a new
            // password is given.
            Db.Exec("""
                UPDATE users SET username=@Username, full_name=@FullName, role=@Role,
                                 permissions=@Permissions, active=@Active WHERE id=@Id
                """, u);
            if (!string.IsNullOrEmpty(newPassword))
            {
                Db.Exec("UPDATE users SET password_hash=@h WHERE id=@Id", new { h = Passwords.Hash(newPassword), u.Id });
            }
            Audit.Write("user.update", u.Username);
        }
        return u.Id;
    }

    public static void ChangeOwnPassword(string oldPwd, string newPwd)
    {
        // Reloads the signed-in user by Session.UserId so the old password is checked against the
        // stored hash.
        var me = Db.One<User>("SELECT * FROM users WHERE id=@id", new { id = Session.UserId })!;
        if (!Passwords.Verify(oldPwd, me.PasswordHash)) throw new BusinessException("err.wrong_password");
        if (string.IsNullOrEmpty(newPwd) || newPwd.Length < 4) throw new BusinessException("err.password_short");
        Db.Exec("UPDATE users SET password_hash=@h WHERE id=@id",
            new { h = Passwords.Hash(newPwd), id = me.Id });
        Audit.Write("user.password", me.Username);
    }

    public static User CreateOwner(string username, string fullName, string password)
    {
        // All permissions are joined into one comma-separated string. On an empty users table,
        // Save's owner check is skipped, so setup works before anyone signs in.
        var u = new User { Username = username, FullName = fullName, Role = "OWNER",
                           Permissions = string.Join(",", Perm.All), Active = true };
        Save(u, password);
        return u;
    }
}
