using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using ElraVan.Core.Data;
using ElraVan.Core.Services;
using ElraVan.Web;

namespace ElraVan.Tests;

/// <summary>The web till over HTTP on 127.0.0.1, started as the App starts it.</summary>
public class WebPosTests : IDisposable
{
    readonly int port = FreePort();
    readonly long milk;

    public WebPosTests()
    {
        TestDb.Fresh();
        Settings.Set("market_name", "Elra Market");
        milk = Products.Save(new Product { Name = "Milk", Price = 1500 }, [new ProductBarcode { Barcode = "111" }], 10_000);
        Products.Save(new Product { Name = "Bread" }, [new ProductBarcode { Barcode = "222" }], 10_000);
        foreach (var (name, role, perms) in new[] { ("cash", Roles.Cashier, "POS,CREDIT_SALE"), ("acc", Roles.Accountant, "REPORTS"), ("nocredit", Roles.Cashier, "POS") })
            Auth.Save(new User { Username = name, FullName = name, Role = role, Permissions = perms }, "pass1");
        WebPos.Start(port);
    }

    public void Dispose() => WebPos.Stop();

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    (HttpClient http, CookieContainer jar) Device()
    {
        var jar = new CookieContainer();
        return (new HttpClient(new HttpClientHandler { CookieContainer = jar }) { BaseAddress = new($"http://127.0.0.1:{port}") }, jar);
    }

    static async Task<JsonElement> Post(HttpClient h, string url, object body, HttpStatusCode status = HttpStatusCode.OK)
    {
        var r = await h.PostAsJsonAsync(url, body);
        Assert.Equal(status, r.StatusCode);
        return await r.Content.ReadFromJsonAsync<JsonElement>();
    }

    static async Task<string> Key(HttpClient h, string url, object body, HttpStatusCode status = HttpStatusCode.BadRequest) =>
        (await Post(h, url, body, status)).GetProperty("key").GetString()!;

    async Task<HttpClient> SignedIn(string user = "cash")
    {
        var (h, _) = Device();
        await Post(h, "/api/login", new { user, password = "pass1" });
        await Post(h, "/api/shift", new { cash = 0 });
        return h;
    }

    object Milk(long qty, string method, long tendered = 0, long? customerId = null) =>
        new { lines = new[] { new { id = milk, code = "111", qty } }, method, tendered, customerId };

    [Fact]
    public async Task A_device_signs_in_opens_its_shift_and_sells_for_cash()
    {
        var (h, jar) = Device();
        Assert.Equal(HttpStatusCode.Unauthorized, (await h.GetAsync("/api/state")).StatusCode);
        Assert.Equal("login.failed", await Key(h, "/api/login", new { user = "cash", password = "nope" }, HttpStatusCode.Unauthorized));
        Assert.Equal("err.no_permission", await Key(h, "/api/login", new { user = "acc", password = "pass1" }, HttpStatusCode.Forbidden));
        var state = await Post(h, "/api/login", new { user = "cash", password = "pass1" });
        Assert.Equal(JsonValueKind.Null, state.GetProperty("shift").ValueKind);
        Assert.NotEqual(JsonValueKind.Null, (await Post(h, "/api/shift", new { cash = 5000 })).GetProperty("shift").ValueKind);
        var till = jar.GetCookies(h.BaseAddress!)["till"]!.Value;
        Assert.Equal(till, Db.Scalar<string>("SELECT terminal FROM shifts WHERE status='OPEN'"));

        var hit = (await h.GetFromJsonAsync<JsonElement>("/api/scan?q=111")).GetProperty("hit");
        Assert.Equal(milk, hit.GetProperty("id").GetInt64());
        var list = (await h.GetFromJsonAsync<JsonElement>("/api/scan?q=Mil")).GetProperty("list");
        Assert.Equal("Milk", list[0].GetProperty("name").GetString());

        Assert.Equal("err.tendered_short", await Key(h, "/api/pay", Milk(2000, "CASH", 2999)));
        var id = (await Post(h, "/api/pay", Milk(2000, "CASH", 5000))).GetProperty("id").GetInt64();
        var s = Db.One<(long total, long tendered, long change, string user, string terminal)>(
            "SELECT s.total, s.tendered, s.change_amount, u.username, sh.terminal FROM sales s JOIN users u ON u.id=s.user_id JOIN shifts sh ON sh.id=s.shift_id WHERE s.id=@id", new { id });
        Assert.Equal((3000L, 5000L, 2000L, "cash", till), s);

        var receipt = await h.GetStringAsync($"/receipt/{id}");
        Assert.Contains("Elra Market", receipt);
        Assert.Contains("Milk", receipt);
        Assert.Contains("3,000", receipt);

        // Another device is another till: it has no shift of its own yet.
        var (other, _) = Device();
        Assert.Equal(JsonValueKind.Null, (await Post(other, "/api/login", new { user = "cash", password = "pass1" })).GetProperty("shift").ValueKind);
    }

    [Fact]
    public async Task Card_and_credit_sales_follow_the_till_rules()
    {
        var h = await SignedIn();
        var card = (await Post(h, "/api/pay", Milk(1000, "CARD"))).GetProperty("id").GetInt64();
        Assert.Equal(1500, Sales.Get(card)!.CardAmount);

        var cust = Customers.Save(new Customer { Name = "Ali", CreditLimit = 4000 });
        Assert.Equal("err.no_permission", await Key(await SignedIn("nocredit"), "/api/pay", Milk(2000, "CREDIT", customerId: cust)));
        await Post(h, "/api/pay", Milk(2000, "CREDIT", customerId: cust));
        Assert.Equal(3000, Customers.Get(cust)!.Balance);
        Assert.Equal("err.credit_limit", await Key(h, "/api/pay", Milk(1000, "CREDIT", customerId: cust)));

        var bread = (await h.GetFromJsonAsync<JsonElement>("/api/scan?q=222")).GetProperty("hit").GetProperty("id").GetInt64();
        Assert.Equal("err.no_price", await Key(h, "/api/cart", new[] { new { id = bread, code = "222", qty = 1000 } }));
        Settings.Set("allow_negative_stock", false);
        Assert.Equal("err.no_stock", await Key(h, "/api/pay", Milk(8000, "CARD")));
    }

    [Fact]
    public async Task Reports_its_state_links_and_a_taken_port()
    {
        Assert.True(WebPos.Running);
        Assert.Equal(port, WebPos.Port);
        Assert.Null(WebPos.LastError);
        int before = WebPos.Connected;
        WebPos.Translate = (k, a) => $"[{k}]";
        try { Assert.Contains("[login.sign_in]", await Device().http.GetStringAsync("/")); }
        finally { WebPos.Translate = null; }
        Assert.Equal(before + 1, WebPos.Connected);
        Assert.All(WebPos.Links(port), l => Assert.Matches(@"^http://\d+\.\d+\.\d+\.\d+:" + port + "$", l.Url));
        Assert.DoesNotContain(WebPos.Links(port), l => l.Url.StartsWith("http://127."));

        WebPos.Stop();
        Assert.False(WebPos.Running);
        var taken = new TcpListener(IPAddress.Loopback, port);
        taken.Start();
        try { WebPos.Start(port); } finally { taken.Stop(); }
        Assert.False(WebPos.Running);
        Assert.Equal("port", WebPos.LastError);
        WebPos.Start(port);
        Assert.True(WebPos.Running);
        Assert.Null(WebPos.LastError);
    }
}
