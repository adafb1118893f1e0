/*
 * Builds report tables and dashboard figures from sales, returns, expenses, products, batches,
 * shifts and balances, mostly through SQL queries run with Dapper. Build maps a kind string to one
 * private builder. Each builder declares columns with Col, then fills Rows, and some also fill
 * Totals or Summary. Cost and profit columns are added only when the session has VIEW_COST, and
 * each row list appends its cells in the same conditional order so that cells stay aligned with
 * columns. Dated queries pass D and E bounds so that BETWEEN covers whole days.
 */
using Dapper;
using ElraVan.Core.Data;

namespace ElraVan.Core.Services;

/// <summary>Report datasets. Each returns a ReportTable consumed by UI and exporters.</summary>
public static class Reports
{
    /// <summary>Builds the report of the given kind for a period.</summary>
    public static ReportTable Build(string kind, DateTime from, DateTime to) => kind switch
    {
        "sales_summary" => SalesSummary(from, to),
        "sales_daily" => SalesDaily(from, to),
        "top_products" => TopProducts(from, to, false),
        "profit_products" => TopProducts(from, to, true),
        "sales_by_category" => ByCategory(from, to),
        "sales_by_cashier" => ByCashier(from, to),
        "stock" => Stock(false),
        "low_stock" => Stock(true),
        "expiry" => Expiry(),
        "customer_debts" => CustomerDebts(),
        "supplier_balances" => SupplierBalances(),
        "shifts" => ShiftsReport(from, to),
        "expenses" => ExpensesReport(from, to),
        "returns" => ReturnsReport(from, to),
        "stock_moves" => MovesReport(from, to),
        _ => throw new ArgumentException(kind)
    };

    /// <summary>
    /// Holds the same fifteen strings that Build's switch handles, so a new kind has to be added in
    /// both places.
    /// </summary>
    public static readonly string[] Kinds = ["sales_summary", "sales_daily", "top_products", "profit_products", "sales_by_category", "sales_by_cashier", "stock", "low_stock", "expiry", "customer_debts", "supplier_balances", "shifts", "expenses", "returns", "stock_moves"];

    /// <summary>
    /// Both helpers return object so they can go straight into anonymous Dapper parameter objects.
    /// D widens a date to its day start and E to its day end, so a range with from equal to to
    /// still spans that whole day.
    /// </summary>
    private static object D(DateTime d) => Clock.DayStart(d);
    private static object E(DateTime d) => Clock.DayEnd(d);

    // ---------- Totals ----------

    /// <summary>Gross/net sales, returns, expenses and profit for a period.</summary>
    public class Totals
    {
        /// <summary>
        /// Dapper fills these fields by matching the column aliases in GetTotals. Returns, CostBack
        /// and Expenses are assigned afterwards from separate queries.
        /// </summary>
        public long Count;
        public long Gross, Discount, Net, Returns, Cash, Card, Credit, Expenses;
        public double Cost, CostBack;
        public long NetAfterReturns => Net - Returns;
        /// <summary>
        /// Subtracts cost and refunded revenue from net sales, then adds back the cost of goods
        /// that were returned. For example, Net 1000, Cost 600, Returns 100 and CostBack 60 give
        /// 360, and expenses of 50 leave a NetProfit of 310.
        /// </summary>
        public double GrossProfit => Net - Cost - Returns + CostBack;
        public double NetProfit => GrossProfit - Expenses;
    }

    public static Totals GetTotals(DateTime from, DateTime to)
    {
        using var c = Db.Open();
        var p = new { a = D(from), b = E(to) };
        // Every sum is wrapped in COALESCE, so an empty period yields a single row of zeros
        // instead of nulls, which keeps the mapping into long fields valid.
        var t = c.QueryFirst<Totals>(@"SELECT COUNT(*) AS count, COALESCE(SUM(subtotal),0) AS gross, COALESCE(SUM(discount),0) AS discount, COALESCE(SUM(total),0) AS net,
            COALESCE(SUM(cost_total),0) AS cost, COALESCE(SUM(cash_amount),0) AS cash, COALESCE(SUM(card_amount),0) AS card, COALESCE(SUM(credit_amount),0) AS credit
            FROM sales WHERE created_at BETWEEN @a AND @b", p);
        // The tuple is mapped by column position, so the SELECT order must match (Returns,
        // CostBack).
        var r = c.QueryFirst<(long, double)>("SELECT COALESCE(SUM(total),0), COALESCE(SUM(cost_back),0) FROM returns WHERE created_at BETWEEN @a AND @b", p);
        t.Returns = r.Item1; t.CostBack = r.Item2;
        t.Expenses = c.ExecuteScalar<long>("SELECT COALESCE(SUM(amount),0) FROM expenses WHERE created_at BETWEEN @a AND @b", p);
        return t;
    }

    /// <summary>
    /// Produces a two-column key/value table built from GetTotals.
    /// </summary>
    private static ReportTable SalesSummary(DateTime from, DateTime to)
    {
        var t = GetTotals(from, to);
        var r = new ReportTable { TitleKey = "rep.sales_summary", From = from, To = to }
            .Col("col.item").Col("col.value", true);
        // Widens every value to double and rounds it, which only changes the fractional cost-based
        // figures. Labels are stored bare here and prefixed later.
        void Q(string k, double v) => r.Rows.Add(new object[] { k, Math.Round(v) });
        Q("sum.invoices", t.Count);
        Q("sum.gross", t.Gross);
        Q("sum.discounts", t.Discount);
        Q("sum.net_sales", t.Net);
        Q("sum.returns", t.Returns);
        Q("sum.net_after_returns", t.NetAfterReturns);
        Q("sum.cash", t.Cash);
        Q("sum.card", t.Card);
        Q("sum.credit", t.Credit);
        if (Session.Can("VIEW_COST"))
        {
            // Shows cost net of returned goods, the same difference that GrossProfit uses.
            Q("sum.cost", t.Cost - t.CostBack);
            Q("sum.gross_profit", t.GrossProfit);
            Q("sum.expenses", t.Expenses);
            Q("sum.net_profit", t.NetProfit);
        }
        // Prefixes "@" to every label only after all rows exist, so the cost rows that were added
        // conditionally get the prefix too.
        r.Rows.ForEach(x => x[0] = "@" + x[0]?.ToString());
        return r;
    }

    private static ReportTable SalesDaily(DateTime from, DateTime to)
    {
        bool cost = Session.Can("VIEW_COST");
        var r = new ReportTable { TitleKey = "rep.sales_daily", From = from, To = to }
            .Col("col.date").Col("col.invoices", true).Col("col.sales", true).Col("col.discount", true)
            .Col("col.returns", true).Col("col.net", true);
        if (cost) r.Col("col.profit", true);

        // Groups rows by the first ten characters of created_at, which is the day part of the
        // stored timestamp text. The returns query uses the same key so the two sets can be joined
        // in memory.
        var rows = Db.Query<(string D, long Cnt, long Net, long Disc, double Cost)>(
            @"SELECT substr(created_at,1,10), COUNT(*), SUM(total), SUM(discount), SUM(cost_total) FROM sales
            WHERE created_at BETWEEN @a AND @b GROUP BY 1 ORDER BY 1", new { a = D(from), b = E(to) });
        var rets = Db.Query<(string D, long Net, double Cost)>(
            "SELECT substr(created_at,1,10), SUM(total), SUM(cost_back) FROM returns WHERE created_at BETWEEN @a AND @b GROUP BY 1", new { a = D(from), b = E(to) })
            .ToDictionary(x => x.D);
        // Running totals for the footer row: invoice count, net, discount, returns, net after
        // returns and profit.
        long tc = 0, tn = 0, td = 0, tr = 0, nar = 0; double tp = 0;
        // Only days that have sales produce rows, so the return figures are looked up just for
        // those days.
        foreach (var row in rows)
        {
            // On a day without returns, TryGetValue leaves ret as the default tuple, so its Net
            // and Cost read as zero.
            rets.TryGetValue(row.D, out var ret);
            // For example, net 500, cost 300, returns 50 and returned cost 30 give a profit of
            // 180.
            double profit = row.Net - row.Cost - ret.Net + ret.Cost;
            var list = new List<object> { row.D, row.Cnt, row.Net, row.Disc, ret.Net, row.Net - ret.Net };
            if (cost) list.Add(Math.Round(profit));
            r.Rows.Add(list.ToArray());
            tc += row.Cnt; tn += row.Net; td += row.Disc; tr += ret.Net; nar += row.Net - ret.Net; tp += profit;
        }
        // Laid out in column order, with the profit cell appended only under the same permission
        // that added its column.
        var t = new List<object> { "@col.total", tc, tn, td, tr, nar };
        if (cost) t.Add(Math.Round(tp));
        r.Totals = t.ToArray();
        return r;
    }

    private static ReportTable TopProducts(DateTime from, DateTime to, bool byProfit)
    {
        bool cost = Session.Can("VIEW_COST");
        var r = new ReportTable { TitleKey = byProfit ? "rep.profit_products" : "rep.top_products", From = from, To = to }
            .Col("col.product").Col("col.qty", true).Col("col.sales", true);
        if (cost) r.Col("col.cost", true).Col("col.profit", true).Col("col.margin", true);
        // Quantities are stored in thousandths. Revenue is scaled to the unreturned share of each
        // line: total 900, qty 3000 and returned 1000 give 900*2000/3000 = 600. Cost uses
        // unit_cost times the remaining quantity divided by 1000. byProfit chooses between two
        // fixed ORDER BY fragments (profit or quantity), and the result is capped at 300 products.
        foreach (var row in Db.Query<(string Name, long Qty, long Net, double Cost, long W)>(
            @"SELECT i.name, SUM(i.qty - i.returned_qty), CAST(ROUND(SUM(i.total * (i.qty - i.returned_qty) * 1.0 / i.qty)) AS INTEGER) AS net,
            SUM(i.unit_cost * (i.qty - i.returned_qty) / 1000.0) AS cost, MAX(i.is_weighted) FROM sale_items i JOIN sales s ON s.id=i.sale_id
            WHERE s.created_at BETWEEN @a AND @b GROUP BY i.product_id ORDER BY " + (byProfit ? "net - cost" : "2") + " DESC LIMIT 300",
            new { a = D(from), b = E(to) }))
        {
            var list = new List<object> { row.Name, Math.Round(row.Qty / 1000.0, 3), row.Net };
            if (cost)
            {
                // Margin is profit as a percentage of net: net 600 and cost 450 give 25.0. It is
                // set to 0 when net is not positive, which avoids dividing by zero.
                list.AddRange([Math.Round(row.Cost), Math.Round(row.Net - row.Cost), row.Net > 0 ? Math.Round((row.Net - row.Cost) * 100.0 / row.Net, 1) : 0]);
            }
            r.Rows.Add(list.ToArray());
        }
        return r;
    }

    private static ReportTable ByCategory(DateTime from, DateTime to)
    {
        var r = new ReportTable { TitleKey = "rep.sales_by_category", From = from, To = to }
            .Col("col.category").Col("col.qty", true).Col("col.sales", true);
        bool cost = Session.Can("VIEW_COST");
        if (cost) r.Col("col.profit", true);
        // Uses full line quantities and totals, without subtracting returned quantities. Products
        // with no category fall under '—', and grouping is by category name.
        foreach (var row in Db.Query<(string C, long Qty, long Net, double Cost)>(
            @"SELECT COALESCE(c.name,'—'), SUM(i.qty), SUM(i.total), SUM(i.unit_cost*i.qty/1000.0)
            FROM sale_items i JOIN sales s ON s.id=i.sale_id JOIN products p ON p.id=i.product_id LEFT JOIN categories c ON c.id=p.category_id
            WHERE s.created_at BETWEEN @a AND @b GROUP BY 1 ORDER BY 3 DESC", new { a = D(from), b = E(to) }))
        {
            var list = new List<object> { row.C, Math.Round(row.Qty / 1000.0, 3), row.Net };
            if (cost) list.Add(Math.Round(row.Net - row.Cost));
            r.Rows.Add(list.ToArray());
        }
        return r;
    }

    private static ReportTable ByCashier(DateTime from, DateTime to)
    {
        var r = new ReportTable { TitleKey = "rep.sales_by_cashier", From = from, To = to }
            .Col("col.user").Col("col.invoices", true).Col("col.sales", true).Col("col.discount", true).Col("col.average", true);
        foreach (var row in Db.Query<(string U, long Cnt, long Net, long Disc)>(
            @"SELECT COALESCE(u.full_name,'—'), COUNT(*), SUM(s.total), SUM(s.discount) FROM sales s LEFT JOIN users u ON u.id=s.user_id
            WHERE s.created_at BETWEEN @a AND @b GROUP BY s.user_id ORDER BY 3 DESC", new { a = D(from), b = E(to) }))
        {
            // The average is integer division, so 1000 over 3 invoices gives 333. Sales with no
            // matching user are grouped together and shown as '—'.
            r.Rows.Add([row.U, row.Cnt, row.Net, row.Disc, row.Cnt > 0 ? row.Net / row.Cnt : 0]);
        }
        return r;
    }

    private static ReportTable Stock(bool lowOnly)
    {
        bool cost = Session.Can("VIEW_COST");
        var r = new ReportTable { TitleKey = lowOnly ? "rep.low_stock" : "rep.stock", From = DateTime.Today, To = DateTime.Today }
            .Col("col.product").Col("col.barcode").Col("col.category").Col("col.stock", true).Col("col.min_stock", true).Col("col.price", true);
        if (cost) r.Col("col.cost", true).Col("col.stock_value_cost", true);
        r.Col("col.stock_value_price", true);
        double vc = 0, vp = 0;
        // Passes "low" to the product search only for the low-stock variant, with a result limit
        // of 100000.
        foreach (var p in Products.Search("", null, lowOnly ? "low" : null, false, 100000))
        {
            // Stock is stored in thousandths and is scaled back to units here.
            double q = p.Stock / 1000.0;
            var list = new List<object> { p.Name, p.Barcode ?? "", p.CategoryName ?? "", Math.Round(q, 3), Math.Round(p.MinStock / 1000.0, 3), p.Price };
            if (cost) list.AddRange([Math.Round(p.Cost), Math.Round(q * p.Cost)]);
            list.Add(Math.Round(q * p.Price));
            r.Rows.Add(list.ToArray());
            // The summary values clamp negative stock to zero, while the value cells in each row
            // use the raw quantity. The summary can therefore differ from the sum of the rows.
            vc += Math.Max(0, q) * p.Cost; vp += Math.Max(0, q) * p.Price;
        }
        // The item count equals the number of rows added.
        r.Summary.Add(("sum.items", r.Rows.Count.ToString()));
        if (cost) r.Summary.Add(("col.stock_value_cost", Fmt.Money(vc)));
        r.Summary.Add(("col.stock_value_price", Fmt.Money(vp)));
        return r;
    }

    private static ReportTable Expiry()
    {
        // The warning window comes from the expiry_warn_days setting, 30 by default. It sets both
        // the batch lookup range and the report's To date.
        int d = (int)Settings.GetLong("expiry_warn_days", 30);
        var r = new ReportTable { TitleKey = "rep.expiry", From = DateTime.Today, To = DateTime.Today.AddDays(d) }
            .Col("col.product").Col("col.batch").Col("col.expiry").Col("col.days_left", true).Col("col.qty", true);
        foreach (var b in Inventory.ExpiringBatches(d))
        {
            r.Rows.Add(new object[] { b.ProductName, b.BatchNo ?? "", b.ExpiryDate, b.DaysLeft, Math.Round(b.Qty / 1000.0, 3) });
        }
        return r;
    }

    private static ReportTable CustomerDebts()
    {
        var r = new ReportTable { TitleKey = "rep.customer_debts", From = DateTime.Today, To = DateTime.Today }
            .Col("col.customer").Col("col.phone").Col("col.credit_limit", true).Col("col.balance", true);
        long total = 0;
        foreach (var c in Customers.List(null, true))
        {
            r.Rows.Add(new object[] { c.Name, c.Phone ?? "", c.CreditLimit, c.Balance });
            total += c.Balance;
        }
        // The four cells line up with the customer, phone, limit and balance columns. Only the
        // balance column is summed.
        r.Totals = ["@col.total", "", "", total];
        return r;
    }

    private static ReportTable SupplierBalances()
    {
        var r = new ReportTable { TitleKey = "rep.supplier_balances", From = DateTime.Today, To = DateTime.Today }
            .Col("col.supplier").Col("col.phone").Col("col.balance", true);
        long total = 0;
        // Skips suppliers with a zero balance. Positive and negative balances are both listed and
        // summed.
        foreach (var s in Suppliers.List(null).Where(s => s.Balance != 0))
        {
            r.Rows.Add(new object[] { s.Name, s.Phone ?? "", s.Balance });
            total += s.Balance;
        }
        r.Totals = ["@col.total", "", total];
        return r;
    }

    private static ReportTable ShiftsReport(DateTime from, DateTime to)
    {
        var r = new ReportTable { TitleKey = "rep.shifts", From = from, To = to }
            .Col("col.no").Col("col.user").Col("col.opened").Col("col.closed").Col("col.opening_cash", true)
            .Col("col.expected", true).Col("col.counted", true).Col("col.difference", true);
        foreach (var s in Shifts.History(from, to))
        {
            // When a shift has no stored expected cash, the value is computed through
            // Shifts.Expected. The nullable counted and difference values are cast to object so
            // that "" can replace a missing value.
            r.Rows.Add(new object[] { s.Id, s.Username, s.OpenedAt, s.ClosedAt ?? "", s.OpeningCash, s.ExpectedCash ?? Shifts.Expected(s.Id), (object?)s.CountedCash ?? "", (object?)s.Difference ?? "" });
        }
        return r;
    }

    private static ReportTable ExpensesReport(DateTime from, DateTime to)
    {
        var r = new ReportTable { TitleKey = "rep.expenses", From = from, To = to }
            .Col("col.date").Col("col.category").Col("col.note").Col("col.user").Col("col.amount", true);
        long total = 0;
        foreach (var x in Expenses.List(from, to))
        {
            // Prefixes the category with "@exp." in the same way as other label keys in this
            // class.
            r.Rows.Add(new object[] { x.CreatedAt, "@exp." + x.Category, x.Note ?? "", x.Username, x.Amount });
            total += x.Amount;
        }
        r.Totals = ["@col.total", "", "", "", total];
        // The summary gives a per-category total from a separate grouped query, with the largest
        // category first.
        foreach (var g in Db.Query<(string C, long S)>(
            "SELECT category, SUM(amount) FROM expenses WHERE created_at BETWEEN @a AND @b GROUP BY 1 ORDER BY 2 DESC",
            new { a = D(from), b = E(to) }))
        {
            r.Summary.Add(("@exp." + g.C, Fmt.Money(g.S)));
        }
        return r;
    }

    private static ReportTable ReturnsReport(DateTime from, DateTime to)
    {
        var r = new ReportTable { TitleKey = "rep.returns", From = from, To = to }
            .Col("col.no").Col("col.invoice").Col("col.date").Col("col.user").Col("col.refund").Col("col.amount", true);
        long total = 0;
        foreach (var x in Db.Query<(string RN, string Inv, string D, string U, string Ref, long T)>(
            @"SELECT r.return_no, s.invoice_no, r.created_at, u.username, r.refund_method, r.total
            FROM returns r JOIN sales s ON s.id=r.sale_id LEFT JOIN users u ON u.id=r.user_id WHERE r.created_at BETWEEN @a AND @b ORDER BY r.id DESC",
            new { a = D(from), b = E(to) }))
        {
            // The refund method becomes an "@pay." key. Because of the LEFT JOIN, the user may be
            // null when no user matches.
            r.Rows.Add(new object[] { x.RN, x.Inv, x.D, x.U, "@pay." + x.Ref, x.T });
            total += x.T;
        }
        r.Totals = ["@col.total", "", "", "", "", total];
        return r;
    }

    private static ReportTable MovesReport(DateTime from, DateTime to)
    {
        var r = new ReportTable { TitleKey = "rep.stock_moves", From = from, To = to }
            .Col("col.date").Col("col.product").Col("col.type").Col("col.qty", true).Col("col.stock_after", true).Col("col.reason").Col("col.user");
        foreach (var m in Inventory.Moves(from, to))
        {
            // Scales the quantity and resulting stock from thousandths back to units, and empty
            // strings replace a missing reason or user.
            r.Rows.Add(new object[] { m.CreatedAt, m.ProductName, "@move." + m.Type, Math.Round(m.Qty / 1000.0, 3), Math.Round(m.StockAfter / 1000.0, 3), m.Reason ?? "", m.Username ?? "" });
        }
        return r;
    }

    // ---------- dashboard ----------

    /// <summary>Aggregated dashboard KPIs.</summary>
    public class DashboardData
    {
        /// <summary>
        /// Both Totals are assigned in Dashboard, so the null-forgiving initializers are never
        /// observed there.
        /// </summary>
        public Totals Today = null!, Month = null!;
        public long LowStock, OutOfStock, Expiring, Expired, ProductCount;
        public long CustomerDebt, SupplierDebt;
        public List<(string Day, long Total)> Last14 = [];
        public List<(string Name, double Qty, long Total)> TopToday = [];
        public List<Sale> RecentSales = [];
    }

    public static DashboardData Dashboard()
    {
        // The month figures run from the first day of the current month through today.
        var d = new DashboardData { Today = GetTotals(DateTime.Today, DateTime.Today), Month = GetTotals(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), DateTime.Today) };
        using var c = Db.Open();
        // Low stock means positive stock at or below a positive minimum. Zero or negative stock is
        // counted only in OutOfStock, so the two counts do not overlap.
        d.LowStock = c.ExecuteScalar<long>("SELECT COUNT(*) FROM products WHERE active=1 AND min_stock>0 AND stock<=min_stock AND stock>0");
        d.OutOfStock = c.ExecuteScalar<long>("SELECT COUNT(*) FROM products WHERE active=1 AND stock<=0");
        // The warning cutoff date is today plus expiry_warn_days, formatted the same way as the
        // stored expiry dates it is compared with.
        string warn = Clock.Day(DateTime.Today.AddDays(Settings.GetLong("expiry_warn_days", 30)));
        // Counts batches of active products that still have quantity and expire between today and
        // the cutoff, inclusive. Already-expired batches are counted separately below.
        d.Expiring = c.ExecuteScalar<long>("SELECT COUNT(*) FROM batches b JOIN products p ON p.id=b.product_id WHERE p.active=1 AND b.qty>0 AND b.expiry_date<=@warn AND b.expiry_date>=@today", new { warn, today = Clock.Day(DateTime.Today) });
        d.Expired = c.ExecuteScalar<long>("SELECT COUNT(*) FROM batches b JOIN products p ON p.id=b.product_id WHERE p.active=1 AND b.qty>0 AND b.expiry_date<@today", new { today = Clock.Day(DateTime.Today) });
        d.ProductCount = c.ExecuteScalar<long>("SELECT COUNT(*) FROM products WHERE active=1");
        d.CustomerDebt = c.ExecuteScalar<long>("SELECT COALESCE(SUM(balance),0) FROM customers WHERE active=1 AND balance>0");
        d.SupplierDebt = c.ExecuteScalar<long>("SELECT COALESCE(SUM(balance),0) FROM suppliers WHERE active=1 AND balance>0");
        // Fetches daily sales from the start of the day 13 days ago, keyed by the same
        // ten-character day string that Clock.Day is expected to produce.
        var sales = c.Query<(string D, long Net)>("SELECT substr(created_at,1,10), SUM(total) FROM sales WHERE created_at>=@a GROUP BY 1", new { a = Clock.DayStart(DateTime.Today.AddDays(-13)) }).ToDictionary(x => x.D, x => x.Net);
        // Fills exactly 14 entries from oldest to newest, putting 0 for days that have no sales so
        // the series has no gaps.
        for (int i = 13; i >= 0; i--)
        {
            string day = Clock.Day(DateTime.Today.AddDays(-i));
            d.Last14.Add((day, sales.TryGetValue(day, out var v) ? v : 0));
        }
        // Today's six products with the highest revenue, with quantity scaled from thousandths.
        d.TopToday = c.Query<(string, double, long)>(
            @"SELECT i.name, SUM(i.qty)/1000.0, SUM(i.total) FROM sale_items i JOIN sales s ON s.id=i.sale_id
            WHERE s.created_at>=@a GROUP BY i.product_id ORDER BY 3 DESC LIMIT 6", new { a = Clock.DayStart(DateTime.Today) }).ToList();
        // The eight most recent sales by id, with the cashier's username joined in.
        d.RecentSales = c.Query<Sale>("SELECT s.*, u.username FROM sales s LEFT JOIN users u ON u.id=s.user_id ORDER BY s.id DESC LIMIT 8").ToList();
        return d;
    }
}
