/*
 * Runs the shop's services end to end, each test on a fresh database. The tests cover products and
 * scanning, sales and returns with the shift drawer, purchases, credit, payments and owner
 * corrections, expenses, inventory and reports, and the errors each service refuses with. Shop
 * builds products and cart lines the way the pages do. Quantities and stock are in thousandths of
 * a unit, so 1000 is one item and 1250 is 1.250 kg. Every drawer and balance figure asserted below
 * follows from the prices the test sets.
 */
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.Tests;

/// <summary>What the pages do: a product as ProductDialog saves it, a cart line as the till builds it from a scan.</summary>
static class Shop
{
    /// <summary>
    /// Read once, when the class is first used; the history, list and report calls pass it as both
    /// ends of the range.
    /// </summary>
    public static readonly DateTime Today = DateTime.Today;

    /// <summary>
    /// A scale code makes the product weighted; the last argument is its opening stock in
    /// thousandths.
    /// </summary>
    public static long Product(string name, string barcode, long price, double cost, long stock, string? scaleCode = null) =>
        Products.Save(new Product { Name = name, Price = price, Cost = cost, ScaleCode = scaleCode, IsWeighted = scaleCode != null },
            [new ProductBarcode { Barcode = barcode }], stock);

    public static CartLine Line(string code, long qty = 1000)
    {
        var r = Products.Scan(code)!;
        // A price carried by the scan result wins over the product's list price.
        return new CartLine { ProductId = r.Product.Id, Name = r.Product.Name, Barcode = r.Barcode, IsWeighted = r.Product.IsWeighted, Qty = qty, UnitPrice = r.Price ?? r.Product.Price };
    }

    public static long Stock(long productId) => Products.Get(productId)!.Stock;

    /// <summary>
    /// Passes only when act throws a BusinessException with exactly this key.
    /// </summary>
    public static void Fails(string key, Action act) => Assert.Equal(key, Assert.Throws<BusinessException>(act).Key);
}

public class CoreServicesTests
{
    [Fact]
    public void Saved_product_is_found_by_scan_scale_label_and_search()
    {
        TestDb.Fresh();
        var milk = Shop.Product("Fresh milk", "6260000000017", 1500, 1100, 24000);
        var cheese = Shop.Product("White cheese", "", 8000, 6000, 0, scaleCode: "123");

        var r = Products.Scan("٦٢٦٠٠٠٠٠٠٠٠١٧")!;   // Arabic-Indic digits from a scanner
        // A plain barcode scan gives one unit, 1000.
        Assert.Equal((milk, 1000L, 24000L), (r.Product.Id, r.Qty, r.Product.Stock));

        // prefix 21, PLU 00123, 1.250 kg, check digit 3
        Assert.Null(Products.Scan("2100123012503"));
        // The PLU 00123 then finds the product saved with scale code 123, and the label's weight
        // becomes the quantity.
        Settings.Set(Settings.ScaleEnabled, true);
        var w = Products.Scan("2100123012503")!;
        Assert.Equal((cheese, 1250L, true), (w.Product.Id, w.Qty, w.FromScale));

        Assert.Equal(milk, Assert.Single(Products.Search("milk", limit: 30)).Id);
        // Search also matches part of a barcode.
        Assert.Equal(milk, Assert.Single(Products.Search("0000017", limit: 2)).Id);
    }

    [Fact]
    public void Sale_and_return_move_stock_and_drawer_and_closing_records_the_count()
    {
        TestDb.Fresh();
        var milk = Shop.Product("Milk", "111", 1500, 1000, 10000);
        var shift = Shifts.Open(10000);

        // Two milks at 1500 make 3000 in cash. The 5000 tendered and the 2000 change do not count
        // toward the drawer, which goes from 10000 to 13000.
        var sale = Sales.Complete([Shop.Line("111", 2000)], 0, new PaymentInfo { Cash = 3000, Tendered = 5000, Change = 2000 });
        Assert.Equal(("CASH", 3000L), (sale.PaymentMethod, sale.Total));
        Assert.Equal(8000, Shop.Stock(milk));
        Assert.Equal(13000, Shifts.Expected(shift.Id));

        var item = Assert.Single(Sales.Items(sale.Id));
        // One of the two is returned and restocked with a cash refund, so stock goes from 8000 to
        // 9000 and the drawer from 13000 to 11500.
        Sales.Return(sale.Id, [(item.Id, 1000, true)], "CASH", null);
        Assert.Equal(9000, Shop.Stock(milk));
        Assert.Equal(11500, Shifts.Expected(shift.Id));

        // Counting 11000 against the 11500 expected records a difference of -500.
        Shifts.Close(shift.Id, 11000, "short");
        var closed = Assert.Single(Shifts.History(Shop.Today, Shop.Today));
        Assert.Equal(("CLOSED", 11500L, 11000L, -500L), (closed.Status, closed.ExpectedCash, closed.CountedCash, closed.Difference));
        Assert.Null(Shifts.Current());
    }

    [Fact]
    public void Purchases_credit_sales_payments_ledgers_and_owner_corrections_keep_balances()
    {
        TestDb.Fresh();
        var rice = Shop.Product("Rice", "222", 12000, 9000, 2000);
        var sup = Suppliers.Save(new Supplier { Name = "Wholesale" });
        var cust = Customers.Save(new Customer { Name = "Ali", Phone = "0750 111" });
        var shift = Shifts.Open(100000);

        // 2 more at 10000, 5000 paid from the drawer: the average cost is 9500 and 15000 stays owed.
        Purchases.Save("PURCHASE", sup, "INV-1", [new Purchases.Line { ProductId = rice, Name = "Rice", Qty = 2000, UnitCost = 10000 }], 0, 5000, true, null);
        Assert.Equal((4000L, 9500.0), (Shop.Stock(rice), Products.Get(rice)!.Cost));
        Assert.Equal(15000, Suppliers.Get(sup)!.Balance);

        // One rice on credit leaves the customer owing 12000 and stock at 3000.
        var sale = Sales.Complete([Shop.Line("222")], 0, new PaymentInfo { Credit = 12000, CustomerId = cust });
        Assert.Equal(12000, Customers.Get(cust)!.Balance);

        // 5000 cash comes in and 4000 goes out to the supplier, leaving balances of 7000 and
        // 11000.
        Customers.ReceivePayment(cust, 5000, "CASH", "part");
        Suppliers.Pay(sup, 4000, true, "");
        Assert.Equal((7000L, 11000L), (Customers.Get(cust)!.Balance, Suppliers.Get(sup)!.Balance));
        Assert.Equal(100000 - 5000 + 5000 - 4000, Shifts.Expected(shift.Id));

        // Kinds are sorted before comparing, because the ledgers come in date order. The last
        // running balance equals the stored balance.
        var cl = Customers.Ledger(cust).ToList();
        Assert.Equal(["PAYMENT", "SALE"], cl.Select(l => l.Kind).Order());
        Assert.Equal(7000, cl[^1].Running);
        var sl = Suppliers.Ledger(sup).ToList();
        Assert.Equal(["PAYMENT", "PURCHASE"], sl.Select(l => l.Kind).Order());
        Assert.Equal(11000, sl[^1].Running);

        // The owner strikes both payments as PartiesPage does, from the ledger's "#id".
        OwnerTools.DeleteCustomerPayment(long.Parse(cl.Single(l => l.Kind == "PAYMENT").Ref.TrimStart('#')));
        OwnerTools.DeleteSupplierPayment(long.Parse(sl.Single(l => l.Kind == "PAYMENT").Ref.TrimStart('#')));
        // Deleting both payments restores 12000 and 15000 and undoes both drawer moves, leaving
        // 100000 less the 5000 paid on the purchase.
        Assert.Equal((12000L, 15000L), (Customers.Get(cust)!.Balance, Suppliers.Get(sup)!.Balance));
        Assert.Equal(95000, Shifts.Expected(shift.Id));

        // Voiding clears both balances, puts stock back to 2000 and the drawer to 100000. The
        // customer ledger still has lines but ends at 0, while the supplier ledger is empty.
        OwnerTools.VoidSale(sale.Id, "mistake");
        OwnerTools.VoidPurchase(Assert.Single(Purchases.List(Shop.Today, Shop.Today)).Id, "mistake");
        Assert.Equal((0L, 0L), (Customers.Get(cust)!.Balance, Suppliers.Get(sup)!.Balance));
        Assert.Equal(2000, Shop.Stock(rice));
        Assert.Equal(100000, Shifts.Expected(shift.Id));
        Assert.Equal(0, Customers.Ledger(cust).Last().Running);
        Assert.Empty(Suppliers.Ledger(sup));
    }

    [Fact]
    public void Expenses_inventory_reports_and_dashboard()
    {
        TestDb.Fresh();
        var yog = Shop.Product("Yogurt", "333", 1000, 600, 0);
        var shift = Shifts.Open(20000);

        // An expense paid from the drawer lowers the expected cash from 20000 to 17000; deleting
        // it puts the 3000 back.
        Expenses.Add("electricity", 3000, true, "bill");
        Assert.Equal(17000, Shifts.Expected(shift.Id));
        Expenses.Delete(Assert.Single(Expenses.List(Shop.Today, Shop.Today)).Id);
        Assert.Empty(Expenses.List(Shop.Today, Shop.Today));
        Assert.Equal(20000, Shifts.Expected(shift.Id));

        // Stock goes from 0 up 5000 with an expiry day, down 1000, then is counted to 6000. The
        // single batch holds 4000, and writing it off leaves 2000 and no batch.
        Inventory.Adjust(yog, 5000, "found", Clock.Day(Shop.Today.AddDays(5)));
        Inventory.Adjust(yog, -1000, "damaged");
        Inventory.Count([(yog, 6000L)], "count");
        var batch = Assert.Single(Inventory.ProductBatches(yog));
        Assert.Equal((6000L, 4000L), (Shop.Stock(yog), batch.Qty));
        Inventory.WriteOffBatch(batch.Id, "expired");
        Assert.Equal(2000, Shop.Stock(yog));
        Assert.Empty(Inventory.ProductBatches(yog));
        // Moves come newest first, hence Reverse.
        Assert.Equal(["ADJUST", "ADJUST", "COUNT", "WRITE_OFF"], Inventory.Moves(Shop.Today, Shop.Today, yog).Select(m => m.Type).Reverse());

        Shop.Product("Water", "444", 500, 400, 5000);
        // Two yogurts at 1000 and one water at 500 make 2500 net. Yogurt stock falls to 0, which
        // makes it the one product out of stock on the dashboard.
        Sales.Complete([Shop.Line("333", 2000)], 0, new PaymentInfo { Cash = 2000 });
        Sales.Complete([Shop.Line("444")], 0, new PaymentInfo { Cash = 500 });
        // Profit 800 on yogurt and 100 on water: the most profitable comes first.
        Assert.Equal(["Yogurt", "Water"], Reports.Build("profit_products", Shop.Today, Shop.Today).Rows.Select(r => r[0]));
        // Every report kind builds and carries "rep." plus its kind as its title key.
        foreach (var kind in Reports.Kinds)
            Assert.Equal("rep." + kind, Reports.Build(kind, Shop.Today, Shop.Today).TitleKey);
        Assert.Contains(new object[] { "@sum.net_sales", 2500.0 }, Reports.Build("sales_summary", Shop.Today, Shop.Today).Rows);

        var d = Reports.Dashboard();
        // Last14 holds 14 entries although only one day has sales.
        Assert.Equal((2L, 2500L, 1L, 14), (d.Today.Count, d.Today.Net, d.OutOfStock, d.Last14.Count));
    }

    [Fact]
    public void Sales_refuse_no_shift_a_wrong_payment_credit_without_customer_and_an_over_return()
    {
        TestDb.Fresh();
        var milk = Shop.Product("Milk", "111", 1500, 1000, 10000);
        var line = Shop.Line("111");
        // No shift is open yet, so even a correct cash sale fails.
        Shop.Fails("err.no_shift", () => Sales.Complete([line], 0, new PaymentInfo { Cash = 1500 }));
        Shifts.Open(0);
        // 1000 cash against a 1500 total is refused, as is credit without a customer. None of
        // these failures touches stock.
        Shop.Fails("err.payment_mismatch", () => Sales.Complete([line], 0, new PaymentInfo { Cash = 1000 }));
        Shop.Fails("err.credit_needs_customer", () => Sales.Complete([line], 0, new PaymentInfo { Credit = 1500 }));
        Assert.Equal(10000, Shop.Stock(milk));

        var sale = Sales.Complete([line], 0, new PaymentInfo { Cash = 1500 });
        var item = Sales.Items(sale.Id)[0];
        Sales.Return(sale.Id, [(item.Id, 1000, false)], "CASH", null);   // damaged: not restocked
        // The whole quantity has already been returned, so even one more thousandth is refused.
        Shop.Fails("err.return_qty", () => Sales.Return(sale.Id, [(item.Id, 1, true)], "CASH", null));
        Assert.Equal(9000, Shop.Stock(milk));
    }

    [Fact]
    public void Parties_with_a_balance_stay_and_cash_payments_need_a_shift()
    {
        TestDb.Fresh();
        var cust = Customers.Save(new Customer { Name = "Ali", Phone = "0750 111" });
        var sup = Suppliers.Save(new Supplier { Name = "Wholesale" });
        var zed = Customers.Save(new Customer { Name = "Zed" });
        Shop.Fails("err.required", () => Customers.Save(new Customer { Name = " " }));
        // A cash payment and a payment from the drawer both fail without an open shift.
        Shop.Fails("err.no_shift", () => Customers.ReceivePayment(cust, 100, "CASH", ""));
        Shop.Fails("err.no_shift", () => Suppliers.Pay(sup, 100, true, ""));

        // A card payment and a payment not from the drawer need no shift.
        Customers.ReceivePayment(cust, 100, "CARD", "");
        Suppliers.Pay(sup, 100, false, "");
        // The 100 payments left both balances at -100, and a nonzero balance still blocks
        // deactivation.
        Shop.Fails("err.has_balance", () => Customers.Deactivate(cust));
        Shop.Fails("err.has_balance", () => Suppliers.Deactivate(sup));

        Customers.Deactivate(zed);
        // Zed is inactive, so only Ali is listed, also when searching a phone prefix. Ali's
        // balance is below zero, so there are no debtors.
        Assert.Equal([cust], Customers.List(null).Select(c => c.Id));
        Assert.Equal([cust], Customers.List("0750").Select(c => c.Id));
        Assert.Empty(Customers.List(null, debtorsOnly: true));
    }

    [Fact]
    public void Stock_limits_closed_shifts_and_owner_tools_are_enforced()
    {
        // Fresh returns the owner account, whose id is reused for the cashier below.
        var owner = TestDb.Fresh();
        var milk = Shop.Product("Milk", "111", 1500, 1000, 1000);
        var shift = Shifts.Open(0);
        Settings.Set(Settings.AllowNegativeStock, false);
        // With negative stock disallowed, selling 2 with 1 in stock is refused, and the stock
        // stays 1000.
        Shop.Fails("err.no_stock", () => Sales.Complete([Shop.Line("111", 2000)], 0, new PaymentInfo { Cash = 3000 }));
        Assert.Equal(1000, Shop.Stock(milk));

        Expenses.Add("rent", 500, true, null);
        Shifts.Close(shift.Id, 0, null);
        Shifts.Open(0);
        // The expense belongs to the closed shift, so deleting it is refused even with a new shift
        // open.
        Shop.Fails("err.expense_closed_shift", () => Expenses.Delete(Expenses.List(Shop.Today, Shop.Today)[0].Id));

        // The same user id under a cashier role is enough for owner tools to refuse.
        Session.User = new User { Id = owner.Id, Username = "cashier", Role = "CASHIER" };
        Shop.Fails("err.owner_only", () => OwnerTools.DeleteExpense(Expenses.List(Shop.Today, Shop.Today)[0].Id));
    }
}
