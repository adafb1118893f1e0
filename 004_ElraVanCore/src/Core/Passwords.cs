/*
 * Hashes new passwords with a fresh random salt and checks a password against a stored string by
 * rederiving the hash with that string's own salt and iteration count.
 */
using System.Security.Cryptography;

namespace ElraVan.Core;

/// <summary>Salted PBKDF2 (SHA-256), stored as "pbkdf2$iterations$salt$hash".</summary>
public static class Passwords
{
    const int Iterations = 100_000, SaltSize = 16, HashSize = 32;

    public static string Hash(string password)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        return $"pbkdf2${Iterations}${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
    }

    public static bool Verify(string password, string hash)
    {
        var p = (hash ?? "").Split('$');
        // A wrong shape, a prefix other than "pbkdf2" or a non-positive count fails without
        // throwing.
        if (p.Length != 4 || p[0] != "pbkdf2" || !int.TryParse(p[1], out var it) || it <= 0) return false;
        try
        {
            var salt = Convert.FromBase64String(p[2]);
            var want = Convert.FromBase64String(p[3]);
            // The stored iteration count and hash length are used, so strings made with other
            // settings still verify. A null password is treated as "".
            var got = Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, it, HashAlgorithmName.SHA256, want.Length);
            // The comparison takes the same time wherever the bytes differ.
            return CryptographicOperations.FixedTimeEquals(got, want);
        }
        catch (FormatException) { return false; }
    }
}
