using System.Security.Cryptography;
using System.Text;
using ElraVan.Licensing;

namespace ElraVan.Tests;

public class LicensingTests
{
    const string Code = "ABCDE-FGHJK-LMNPQ-RSTUV";

    [Fact]
    public void Check_rejects_no_key_non_licence_text_and_a_foreign_signature()
    {
        Assert.Equal(LicenseStatus.Missing, LicenseCodec.Check(null, Code, null).Status);
        Assert.Equal(LicenseStatus.Missing, LicenseCodec.Check("  \r\n", Code).Status);
        Assert.Equal(LicenseStatus.Corrupt, LicenseCodec.Check("not a licence", Code).Status);

        var payload = Encoding.UTF8.GetBytes($$"""{"id":"L-1","licensee":"Shop","machine":"{{Code}}","issued":"2025-01-01","maxUsers":0}""");
        var text = Convert.ToBase64String(payload) + "." + Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
        var check = LicenseCodec.Check(text, Code);
        Assert.Equal(LicenseStatus.BadSignature, check.Status);
        Assert.False(check.IsValid);
        Assert.Null(check.Info);
    }

    [Fact]
    public void Trial_runs_seven_days_from_the_first_start_and_ends_on_tampering()
    {
        var dir = Path.Combine(Path.GetTempPath(), "elravan-trial-" + Guid.NewGuid().ToString("N"));
        var start = new DateTime(2025, 3, 1, 10, 0, 0);

        var first = Trial.Get(Code, dir, start);
        Assert.True(first.Active);
        Assert.Equal(7, first.DaysLeft);
        var later = Trial.Get(Code, dir, start.AddDays(3));
        Assert.True(later.Active);
        Assert.Equal(4, later.DaysLeft);

        Assert.False(Trial.Get("ZZZZZ-FGHJK-LMNPQ-RSTUV", dir, start.AddDays(1)).Active);
        Assert.False(Trial.Get(Code, dir, start.AddMinutes(-1)).Active);

        var file = Directory.GetFiles(dir).Single();
        File.WriteAllText(file, File.ReadAllText(file).Replace("2025-03-01", "2025-03-03"));
        Assert.False(Trial.Get(Code, dir, start.AddDays(3)).Active);
        Directory.Delete(dir, true);
    }
}
