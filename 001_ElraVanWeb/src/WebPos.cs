/*
 * Runs a small Kestrel web server that serves a browser till page and a JSON API for signing in,
 * opening a shift, scanning, pricing a cart, taking payment and showing receipts. Start builds the
 * app, maps its routes and starts it while holding Gate, and records in LastError why a start
 * failed. Stop takes the same lock to tear the app down. A middleware runs before every route: it
 * tags the device with a "till" cookie, records it in Seen, sets the terminal and the signed-in
 * user for the request, and turns thrown errors into JSON replies. Both /api/cart and /api/pay
 * rebuild the lines through Cart, so the bill that is shown and the bill that is charged come from
 * the same pricing.
 */
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace ElraVan.Web;

/// <summary>
/// The web till: tablets and phones on the shop's network open a link and sell. Each device keeps
/// its own terminal name (cookie "till") and every request runs as its signed-in user.
/// </summary>
public static class WebPos
{
    /// <summary>
    /// The running app, or null when stopped. Running tests this field.
    /// </summary>
    static WebApplication? _app;
    static readonly object Gate = new();
    /// <summary>
    /// Maps a till cookie to the UTC time of its last request. Entries are never removed, so
    /// Connected filters by age instead.
    /// </summary>
    static readonly ConcurrentDictionary<string, DateTime> Seen = new();
    /// <summary>Sign-in token (cookie "sid") → user id; kept across restarts of the server.</summary>
    static readonly ConcurrentDictionary<string, long> Tokens = new();

    /// <summary>Texts for a key and its arguments; while unset, the key itself is the text.</summary>
    public static Func<string, object[]?, string>? Translate { get; set; }
    public static bool Running => _app != null;
    /// <summary>
    /// Set before the start is attempted, so it keeps the requested port even when the start
    /// failed.
    /// </summary>
    public static int Port { get; private set; }
    /// <summary>"port" when the port is taken, another message when the start failed otherwise, null when fine.</summary>
    public static string? LastError { get; private set; }
    /// <summary>Tills (distinct devices) seen in the last five minutes.</summary>
    public static int Connected => Seen.Count(x => DateTime.UtcNow - x.Value < TimeSpan.FromMinutes(5));

    /// <summary>
    /// Falls back to the key itself when Translate is unset or returns null.
    /// </summary>
    static string T(string key, params object?[] args) => Translate?.Invoke(key, args!) ?? key;

    /// <summary>Serves the till on every network adapter at port; a running server is stopped first.</summary>
    public static void Start(int port)
    {
        // Gate is a reentrant monitor, so the Stop call inside can take it again on the same
        // thread. That makes stop-then-start one atomic step.
        lock (Gate)
        {
            Stop();
            Port = port;
            var b = WebApplication.CreateSlimBuilder();
            b.Logging.ClearProviders();
            // Kestrel listens on every address at this port, not only on localhost, so devices on
            // the network can reach it.
            b.WebHost.ConfigureKestrel(o => o.ListenAnyIP(port));
            var app = b.Build();
            // Routes must be mapped before StartAsync.
            Map(app);
            // _app is assigned only after a successful start, so a failed start leaves Running
            // false.
            try { app.StartAsync().GetAwaiter().GetResult(); _app = app; LastError = null; }
            catch (Exception ex)
            {
                // Kestrel may report a taken port directly or wrap it, so both the exception and
                // its inner exception are checked. Callers test LastError for "port".
                LastError = ex is AddressInUseException || ex.InnerException is AddressInUseException ? "port" : ex.Message;
                Log.Error("web.start", ex);
                // The failed app was never stored in _app, so it is disposed here or it would be
                // lost.
                app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }
    }

    public static void Stop()
    {
        lock (Gate)
        {
            var app = _app;
            // _app is cleared before stopping, so Running turns false at once and a repeated Stop
            // returns early.
            _app = null;
            if (app == null) return;
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }

    /// <summary>One address per network adapter that is up (not loopback), Wi-Fi first.</summary>
    public static List<(string Url, string Name, bool Wifi)> Links(int port) =>
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => (n, ip: n.GetIPProperties().UnicastAddresses.Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(a))))
            .Where(x => x.ip != null)
            .Select(x => ($"http://{x.ip}:{port}", x.n.Name, x.n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
            .OrderByDescending(x => x.Item3).ToList();

    record LoginIn(string User, string Password);
    record LineIn(long Id, string? Code, long Qty);
    record PayIn(LineIn[] Lines, string Method, long Tendered, long? CustomerId);
    record ShiftIn(long Cash);

    /// <summary>
    /// Paths reachable without a web sign-in. They are compared exactly, so "/api/login/" with a
    /// trailing slash is not open.
    /// </summary>
    static readonly string[] Open = ["/", "/api/login", "/logo.png", "/font.ttf"];

    static void Map(WebApplication app)
    {
        app.Use(async (ctx, next) =>
        {
            var till = ctx.Request.Cookies["till"];
            if (string.IsNullOrEmpty(till))
            {
                // A new device gets "WEB-" plus six hex characters from three random bytes, for
                // example "WEB-1A2B3C". The ten-year cookie keeps that terminal name stable on the
                // device.
                till = "WEB-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(3));
                ctx.Response.Cookies.Append("till", till, new CookieOptions { Expires = DateTimeOffset.UtcNow.AddYears(10), HttpOnly = true });
            }
            Seen[till] = DateTime.UtcNow;
            // Set for each request before the route runs, so shift and sale code sees this
            // device's terminal name.
            Shifts.WebTerminal.Value = till;
            // The user is reloaded on every request, so a user marked inactive stops matching and
            // the next request gets 401.
            Session.Web.Value = ctx.Request.Cookies["sid"] is { } sid && Tokens.TryGetValue(sid, out var uid)
                ? Db.One<User>("SELECT * FROM users WHERE id=@uid AND active=1", new { uid }) : null;
            try
            {
                // Without a web sign-in, Session.User would fall back to the desktop's user.
                if (Session.Web.Value == null && !Open.Contains(ctx.Request.Path.Value)) { await Fail(ctx, 401, "login.hint"); return; }
                // A BusinessException becomes a 400 reply carrying its key and arguments. Anything
                // else is logged and answered with a generic 500.
                await next(ctx);
            }
            catch (BusinessException e) { await Fail(ctx, 400, e.Key, e.Args); }
            catch (Exception e) { Log.Error("web", e); await Fail(ctx, 500, "err.unexpected"); }
        });

        app.MapGet("/", () => Results.Content(Page(), "text/html; charset=utf-8"));
        // The logo is kept as a base64 setting. An empty setting gives 404.
        app.MapGet("/logo.png", () => Settings.Get("market_logo", "") is { Length: > 0 } b64
            ? Results.Bytes(Convert.FromBase64String(b64), "image/png") : Results.NotFound());
        // Serves the first .ttf found in Assets/Fonts, looking under AppPaths.Root before the base
        // directory.
        app.MapGet("/font.ttf", () => new[] { AppPaths.Root, AppContext.BaseDirectory }.Select(d => Path.Combine(d, "Assets", "Fonts"))
            .Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "*.ttf")).FirstOrDefault() is { } f
            ? Results.File(f, "font/ttf") : Results.NotFound());

        app.MapPost("/api/login", (LoginIn i, HttpContext ctx) =>
        {
            // A failed attempt is audited with the typed user name. A valid user without the Pos
            // permission gets 403 and no token.
            var u = Auth.Login(i.User, i.Password);
            if (u == null) { Audit.Write("login.failed", i.User); return Err(401, "login.failed"); }
            if (!u.Has(Perm.Pos)) return Err(403, "err.no_permission");
            // 24 random bytes give a 48-character hex token.
            var sid = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            Tokens[sid] = u.Id;
            // No Expires is set, so this is a browser-session cookie. SameSite Strict keeps it off
            // cross-site requests.
            ctx.Response.Cookies.Append("sid", sid, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Strict });
            // /api/login is an open path, so the middleware left Session.Web null. State below
            // reads the user from it in this same request.
            Session.Web.Value = u;
            Audit.Write("login", u.Username + " @" + Shifts.Terminal);
            return State();
        });
        // A missing cookie looks up an empty key, which no login creates, so logout then just
        // answers OK.
        app.MapPost("/api/logout", (HttpContext ctx) => { Tokens.TryRemove(ctx.Request.Cookies["sid"] ?? "", out _); return Results.Ok(); });
        app.MapGet("/api/state", State);
        // Opens a shift with the starting cash for this request's terminal, then returns the
        // refreshed state.
        app.MapPost("/api/shift", (ShiftIn i) => { Shifts.Open(i.Cash); return State(); });
        // A code that scans returns one hit with its scanned quantity. Otherwise the text searches
        // by name, capped at 20 results.
        app.MapGet("/api/scan", (string q) => Products.Scan(q) is { } r
            ? Results.Ok(new { hit = new { id = r.Product.Id, code = r.Barcode, qty = r.Qty, weighted = r.Product.IsWeighted } })
            : Results.Ok(new { list = Products.Search(q, limit: 20).Select(p => new { p.Id, p.Name, price = Fmt.Money(p.Price), weighted = p.IsWeighted }) }));
        app.MapPost("/api/cart", (LineIn[] lines) => View(Cart(lines)));
        app.MapGet("/api/customers", (string? q) =>
            Customers.List(q).Take(20).Select(c => new { c.Id, text = T("pay.customer", c.Name, Fmt.Money(c.Balance)) }));
        app.MapPost("/api/pay", (PayIn i) =>
        {
            // The total comes from the server-priced lines, never from the request.
            var cart = Cart(i.Lines);
            long total = cart.Sum(l => l.Total);
            var pay = new PaymentInfo();
            // "CARD" and "CREDIT" are matched exactly. Any other method is taken as cash.
            if (i.Method == "CARD") pay.Card = total;
            else if (i.Method == "CREDIT")
            {
                if (!Session.Can(Perm.CreditSale)) throw new BusinessException("err.no_permission");
                // Needs the id of an existing customer. Example: a limit of 100000, a balance of
                // 90000 and a bill of 15000 give 105000, which is over the limit and throws.
                var c = (i.CustomerId is long id ? Customers.Get(id) : null) ?? throw new BusinessException("err.credit_needs_customer");
                // As at the desktop till, a limit of 0 or less is not checked.
                if (c.CreditLimit > 0 && c.Balance + total > c.CreditLimit)
                    throw new BusinessException("err.credit_limit", c.Name, Fmt.Money(c.CreditLimit));
                pay.Credit = total; pay.CustomerId = c.Id;
            }
            else
            {
                // Example: a total of 7500 with 10000 tendered records a change of 2500.
                if (i.Tendered < total) throw new BusinessException("err.tendered_short");
                pay.Cash = total; pay.Tendered = i.Tendered; pay.Change = i.Tendered - total;
            }
            var s = Sales.Complete(cart, 0, pay);
            // The change is mentioned only when there is some.
            return Results.Ok(new { s.Id, text = pay.Change > 0 ? T("pos.sale_done_change", s.InvoiceNo, Fmt.MoneyC(pay.Change)) : T("pos.sale_done", s.InvoiceNo) });
        });
        // This path is not in Open, so viewing a receipt needs a web sign-in. An unknown id gives
        // 404.
        app.MapGet("/receipt/{id:long}", (long id) => Sales.Get(id) is { } s
            ? Results.Content(Receipt.Html(s, Sales.Items(id)), "text/html; charset=utf-8") : Results.NotFound());
    }

    /// <summary>
    /// Relies on Session.Web being set. The middleware guarantees that for non-open paths, and
    /// login sets it itself. shift is null when no shift is open.
    /// </summary>
    static IResult State()
    {
        var u = Session.Web.Value!;
        var sh = Shifts.Current();
        return Results.Ok(new { user = u.FullName, till = Shifts.Terminal, credit = u.Has(Perm.CreditSale),
            shift = sh == null ? null : T("shift.open_since", sh.OpenedAt, sh.Username ?? "") });
    }

    /// <summary>
    /// Prices each line from the catalogue as the desktop till does: a pack barcode sells its units at
    /// the pack price, a scale label keeps its amount; the browser sends only product, code and quantity.
    /// </summary>
    static List<CartLine> Cart(LineIn[] lines)
    {
        // Lines with a quantity of zero or less are dropped without error.
        var cart = lines.Where(l => l.Qty > 0).Select(l =>
        {
            // The scanned code is used only when it resolves to the same product id. Otherwise the
            // active product by id is sold as a plain single unit (Qty 1000). An inactive or
            // unknown product throws.
            var r = (string.IsNullOrEmpty(l.Code) ? null : Products.Scan(l.Code)) is { } s && s.Product.Id == l.Id ? s
                : Products.Get(l.Id) is { Active: true } p0 ? new ScanResult { Product = p0, Barcode = p0.Barcode!, Qty = 1000 }
                : throw new BusinessException("err.not_found");
            var p = r.Product;
            // Throws only when both the line price and the catalogue price are zero or less, so a
            // code carrying its own positive price can sell a product priced at 0.
            if ((r.Price ?? p.Price) <= 0 && p.Price <= 0) throw new BusinessException("err.no_price", p.Name);
            // A pack is a code whose quantity is not 1000, that is not a scale label, and whose
            // product is not weighted.
            bool pack = r.Qty != 1000 && !r.FromScale && !p.IsWeighted;
            // Example: a pack code priced 2700 with Qty 6000 gives UnitPrice 2700 × 1000 / 6000 =
            // 450 and PackFactor 6000.
            long packPrice = pack ? r.Price ?? Fmt.LineTotal(p.Price, r.Qty) : 0;
            return new CartLine
            {
                ProductId = p.Id, Name = p.Name + (string.IsNullOrEmpty(r.UnitLabel) ? "" : $" ({r.UnitLabel})"), Barcode = r.Barcode,
                IsWeighted = p.IsWeighted, UnitPrice = pack ? (long)Math.Round(packPrice * 1000d / r.Qty) : r.Price ?? p.Price,
                OriginalPrice = p.Price, PackFactor = pack ? r.Qty : 0, PackPrice = packPrice, Qty = l.Qty, UnitCost = p.Cost,
            };
        }).ToList();
        // Units already on the bill count against stock, as at the desktop till.
        if (!Settings.GetBool("allow_negative_stock", true))
            foreach (var g in cart.GroupBy(l => l.ProductId))
                if (Products.Get(g.Key) is { } p && p.Stock - g.Sum(l => l.Qty) < 0)
                    throw new BusinessException("err.no_stock", p.Name, Fmt.Qty(p.Stock, p.IsWeighted));
        return cart;
    }

    /// <summary>
    /// sum is the raw number for the page to compute with. total is the formatted text.
    /// </summary>
    static IResult View(List<CartLine> cart) => Results.Ok(new
    {
        lines = cart.Select(l => new { l.Name, price = l.PriceText, total = l.TotalText }),
        sum = cart.Sum(l => l.Total), total = Fmt.MoneyC(cart.Sum(l => l.Total)),
    });

    /// <summary>
    /// For route handlers, which return an IResult.
    /// </summary>
    static IResult Err(int status, string key, params object?[] args) =>
        Results.Json(new { key, error = T(key, args) }, statusCode: status);

    /// <summary>
    /// For the middleware, which writes the reply directly because no route result runs there.
    /// </summary>
    static Task Fail(HttpContext ctx, int status, string key, params object?[] args)
    {
        ctx.Response.StatusCode = status;
        return ctx.Response.WriteAsJsonAsync(new { key, error = T(key, args) });
    }

    /// <summary>The till page in the shop's language, with the texts the keys in it name.</summary>
    static string Page()
    {
        // The embedded page is read again on every request to "/".
        using var s = typeof(WebPos).Assembly.GetManifestResourceStream("till.html")!;
        var html = new StreamReader(s).ReadToEnd();
        var lang = Settings.Get("language", "ku");
        // Collects quoted keys with the listed prefixes, for example 'pay.card'. Each is
        // translated with literal "{0}", "{1}" and "{2}" arguments so the placeholders survive
        // into the page.
        var texts = Regex.Matches(html, @"['""]((?:login|pos|pay|shift|err|nav|btn)\.[a-z_]+)['""]").Select(m => m.Groups[1].Value).Distinct()
            .ToDictionary(k => k, k => T(k, "{0}", "{1}", "{2}")); // placeholders stay for the page to fill
        // Only "en" is laid out left-to-right. Every other language, including the default "ku",
        // gets rtl.
        return html.Replace("{{lang}}", lang).Replace("{{dir}}", lang == "en" ? "ltr" : "rtl")
            .Replace("{{texts}}", JsonSerializer.Serialize(texts));
    }
}
