using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.Tests;

/// <summary>A new database at AppPaths.Database, as the program opens it on first start, with an owner signed in.</summary>
public static class TestDb
{
    public static User Fresh()
    {
        Session.User = null;
        // A till test leaves Db in remote mode, which the program itself never leaves.
        typeof(Db).GetField("_rHost", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, null);
        Db.CloseAll();
        AppPaths.Init();
        foreach (var f in new[] { "", "-wal", "-shm" })
            if (File.Exists(AppPaths.Database + f)) File.Delete(AppPaths.Database + f);
        Db.Init(AppPaths.Database);
        Settings.Reload();
        Shifts.Terminal = "T1";
        Auth.CreateOwner("owner", "Owner", "secret1");
        return Session.User = Auth.Login("owner", "secret1")!;
    }
}
