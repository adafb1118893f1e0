/*
 * Checks that the owner account present after TestDb.Fresh signs in with its role, and that a
 * wrong password or an unknown user yields null.
 */
using ElraVan.Core.Services;

namespace ElraVan.Tests;

public class AuthTests
{
    [Fact]
    public void Owner_signs_in_and_a_wrong_password_fails()
    {
        TestDb.Fresh();
        Assert.True(Auth.HasUsers());
        Assert.Equal("OWNER", Auth.Login("owner", "secret1")?.Role);
        Assert.Null(Auth.Login("owner", "wrong"));
        Assert.Null(Auth.Login("nobody", "secret1"));
    }
}
