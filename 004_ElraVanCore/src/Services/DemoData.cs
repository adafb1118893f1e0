/*
 * Creates a small sample dataset and later removes it. Seed creates products with stock and
 * barcodes, two customers, a supplier with one purchase, and a closed shift holding six sales and
 * an expense. It records every created id in an Ids object and stores that as JSON under the
 * settings key, which both marks the demo as present and tells Delete exactly which rows to
 * remove. Delete reads the JSON back and, in one transaction, deletes child rows before their
 * parents. It deactivates products, customers and suppliers that other sales or purchases still
 * reference instead of deleting them. Seed returns at once while the key holds a value.
 */
using Dapper;
using ElraVan.Core.Data;
using System.Text.Json;

namespace ElraVan.Core.Services;

public static class DemoData
{
    /// <summary>
    /// Settings key whose non-empty value means the demo is seeded; the value is the serialized
    /// Ids.
    /// </summary>
    public const string Key = "demo_ids";

    /// <summary>
    /// All three lists share one order: indices 0–11 are the product names used by plan, 12 and 13
    /// the two customers, and 14 the supplier.
    /// </summary>
    static readonly Dictionary<string, string[]> Names = new()
    {
        ["ku"] = ["شیری تازە ١ لیتر", "پەنیری سپی ٥٠٠ گم", "ئاوی معدنی ٥٠٠ مل", "شەربەتی پرتەقاڵ ١ لیتر", "برنج ٥ کگم", "شەکر ١ کگم",
                  "تەماتە", "پەتاتە", "نانی سەمون", "سابوونی دەست", "چای ٥٠٠ گم", "شامپۆ ٤٠٠ مل", "کڕیاری نموونە", "کڕیاری قەرز (نموونە)", "دابینکەری نموونە"],
        ["ar"] = ["حليب طازج ١ لتر", "جبنة بيضاء ٥٠٠ غم", "ماء معدني ٥٠٠ مل", "عصير برتقال ١ لتر", "رز ٥ كغم", "سكر ١ كغم",
                  "طماطم", "بطاطا", "خبز صمون", "صابون يدين", "شاي ٥٠٠ غم", "شامبو ٤٠٠ مل", "زبون تجريبي", "زبون آجل (تجريبي)", "مورد تجريبي"],
        ["en"] = ["Fresh milk 1 L", "White cheese 500 g", "Mineral water 500 ml", "Orange juice 1 L", "Rice 5 kg", "Sugar 1 kg",
                  "Tomatoes", "Potatoes", "Samoon bread", "Hand soap", "Tea 500 g", "Shampoo 400 ml", "Sample customer", "Credit customer (sample)", "Sample supplier"]
    };

    /// <summary>(product ids, customer ids, supplier ids, sale ids, purchase ids, expense ids, shift ids) — for clean removal.</summary>
    public class Ids
    {
        public List<long> Products { get; set; } = [];
        public List<long> Customers { get; set; } = [];
        public List<long> Suppliers { get; set; } = [];
        public List<long> Sales { get; set; } = [];
        public List<long> Purchases { get; set; } = [];
        public List<long> Expenses { get; set; } = [];
        public List<long> Shifts { get; set; } = [];
    }

    /// <summary>
    /// Any non-empty value counts, even JSON whose lists are all empty.
    /// </summary>
    public static bool Exists => !string.IsNullOrEmpty(Settings.Get(Key));

    public static void Seed(string lang)
    {
        if (Exists) return;
        // A null or unknown language falls back to the Kurdish list, so "fr" seeds the "ku" names.
        var pick = Names.TryGetValue(lang ?? "ku", out var n) ? n : Names["ku"];
        var ids = new Ids();
        var cats = Products.Categories();
        // Category index is clamped to the last category: with three categories, catIdx 5 maps to
        // cats[2]. With none, products get no category.
        long? Cat(int i) => cats.Count == 0 ? null : cats[Math.Min(i, cats.Count - 1)].Id;

        // 12 products: (nameIdx, price, cost_unit, stock, catIdx, weighted)
        var plan = new (int n, long price, double cost, long stock, int cat, bool weighted)[]
        {
            (0, 1500, 1100, 24000, 2, false), (1, 4500, 3500, 10000, 2, false), (2, 250, 150, 96000, 1, false),
            (3, 2000, 1400, 18000, 1, false), (4, 12000, 9500, 15000, 0, false), (5, 1750, 1300, 40000, 0, false),
            (6, 1250, 800, 30000, 4, true),  // per kg
            (7, 1000,  600, 50000, 4, true),  // per kg
            (8, 250, 150, 80000, 5, false), (9, 1000, 650, 12000, 3, false), (10, 6000, 4700, 8000, 0, false), (11, 3500, 2600, 4000, 3, false)
        };
        // Internal barcode sequence; the 12 products receive 900 through 911 in plan order.
        var code = 900;
        foreach (var p in plan)
        {
            // Quantities use the scale of ScanResult.Qty, where 1000 is one piece or kilogram, so
            // stock 24000 is 24 units and MinStock 3000 is 3.
            var pid = Products.Save(new Product
            {
                Name = pick[p.n], Price = p.price, Cost = p.cost, CategoryId = Cat(p.cat),
                IsWeighted = p.weighted, MinStock = 3000, Notes = "sample"
            }, [new ProductBarcode { Barcode = Barcodes.InternalEan13(code++), Factor = 1000 }], p.stock, null);
            ids.Products.Add(pid);
        }

        // 2 customers (one with a credit line)
        ids.Customers.Add(Customers.Save(new Customer { Name = pick[12], Phone = "0750 000 0001" }));
        var cred = Customers.Save(new Customer { Name = pick[13], Phone = "0750 000 0002", CreditLimit = 250000 });
        ids.Customers.Add(cred);
        // supplier + a purchase
        var sid = Suppliers.Save(new Supplier { Name = pick[14], Phone = "0750 000 0003" });
        ids.Suppliers.Add(sid);
        // ids.Products[4] and [5] are the rice and sugar products because ids.Products follows
        // plan order.
        Purchases.Save("PURCHASE", sid, "S-1001",
            [new Purchases.Line { ProductId = ids.Products[4], Name = pick[4], Qty = 10000, UnitCost = 9500 },
             new Purchases.Line { ProductId = ids.Products[5], Name = pick[5], Qty = 20000, UnitCost = 1300 }], 0, 50000, false, "sample");
        // The purchase id is recovered by supplier, which collects every purchase of this newly
        // created supplier.
        ids.Purchases.AddRange(Db.Query<long>("SELECT id FROM purchases WHERE supplier_id=@sup", new { sup = sid }));

        // shift + a few sales + an expense
        var shift = Shifts.Open(50000, "sample");
        ids.Shifts.Add(shift.Id);
        // A fixed seed makes the same sales come out on every run.
        var rnd = new Random(11);
        for (var s = 0; s < 6; s++)
        {
            var lines = new List<CartLine>();
            // Shuffles the plan indices and takes 2 to 4 distinct products, since Next(2, 5)
            // excludes 5.
            foreach (var i in Enumerable.Range(0, plan.Length).OrderBy(_ => rnd.Next()).Take(rnd.Next(2, 5)))
            {
                // Weighted items sell 1500, which is 1.5 kg. Others sell 1000 or 2000, because
                // Next(1, 3) yields only 1 or 2.
                var p = plan[i]; var q = p.weighted ? 1500 : 1000 * rnd.Next(1, 3);
                lines.Add(new CartLine { ProductId = ids.Products[i], Name = pick[p.n], Qty = q, UnitPrice = p.price, IsWeighted = p.weighted });
            }
            var total = lines.Sum(l => Fmt.LineTotal(l.UnitPrice, l.Qty));
            // The fourth sale (s == 3) goes on credit to the credit customer. The rest are paid in
            // cash with exactly the total tendered.
            var pay = s == 3 ? new PaymentInfo { Credit = total, CustomerId = cred } : new PaymentInfo { Cash = total, Tendered = total };
            ids.Sales.Add(Sales.Complete(lines, 0, pay, "sample").Id);
        }
        Expenses.Add("electricity", 15000, true, "sample");
        // Collects every expense recorded against the demo shift.
        ids.Expenses.AddRange(Db.Query<long>("SELECT id FROM expenses WHERE shift_id=@s", new { s = shift.Id }));
        // Closing comes after the sales and expense so they fall inside the shift; the amount
        // passed is the shift's own expected amount.
        Shifts.Close(shift.Id, Shifts.Expected(shift.Id), "sample");

        // Written only after every step has run. It is the sole record Delete works from.
        Settings.Set(Key, JsonSerializer.Serialize(ids));
        Audit.Write("demo.seed");
    }

    public static void Delete()
    {
        var raw = Settings.Get(Key);
        if (string.IsNullOrEmpty(raw)) return;
        // A JSON null yields an empty Ids, so only the settings row is removed.
        var ids = JsonSerializer.Deserialize<Ids>(raw) ?? new Ids();
        // Runs in one transaction, so the removal applies entirely or not at all.
        Db.Tx((c, tx) =>
        {
            // children first (FK): reverse of Seed
            c.Execute("DELETE FROM return_items WHERE return_id IN (SELECT id FROM returns WHERE sale_id IN @l)", Arg(ids.Sales), tx);
            c.Execute("DELETE FROM returns WHERE sale_id IN @l", Arg(ids.Sales), tx);
            c.Execute("DELETE FROM sale_items WHERE sale_id IN @l", Arg(ids.Sales), tx);
            c.Execute("DELETE FROM sales WHERE id IN @l", Arg(ids.Sales), tx);
            c.Execute("DELETE FROM purchase_items WHERE purchase_id IN @l", Arg(ids.Purchases), tx);
            c.Execute("DELETE FROM purchases WHERE id IN @l", Arg(ids.Purchases), tx);
            c.Execute("DELETE FROM expenses WHERE id IN @l", Arg(ids.Expenses), tx);
            c.Execute("DELETE FROM cash_moves WHERE shift_id IN @l", Arg(ids.Shifts), tx);
            // Only shifts whose status is CLOSED are deleted.
            c.Execute("DELETE FROM shifts WHERE id IN @l AND status='CLOSED'", Arg(ids.Shifts), tx);
            c.Execute("DELETE FROM customer_payments WHERE customer_id IN @l", Arg(ids.Customers), tx);
            c.Execute("DELETE FROM supplier_payments WHERE supplier_id IN @l", Arg(ids.Suppliers), tx);
            // products used in sales/purchases can't be deleted → soft-delete instead
            foreach (var pid in ids.Products)
            {
                // Runs after the demo sales and purchases are gone, so any remaining count means
                // other data uses the product, and it is deactivated instead.
                if (c.ExecuteScalar<long>("SELECT (SELECT COUNT(*) FROM sale_items WHERE product_id=@pid) + (SELECT COUNT(*) FROM purchase_items WHERE product_id=@pid)", new { pid }, tx) > 0)
                    c.Execute("UPDATE products SET active=0 WHERE id=@pid", new { pid }, tx);
                else
                {
                    // The product's dependent rows go before the product row itself.
                    c.Execute("DELETE FROM stock_moves WHERE product_id=@pid", new { pid }, tx);
                    c.Execute("DELETE FROM batches WHERE product_id=@pid", new { pid }, tx);
                    c.Execute("DELETE FROM product_barcodes WHERE product_id=@pid", new { pid }, tx);
                    c.Execute("DELETE FROM product_images WHERE product_id=@pid", new { pid }, tx);
                    c.Execute("DELETE FROM products WHERE id=@pid", new { pid }, tx);
                }
            }
            foreach (var cid in ids.Customers)
            {
                // Demo sales are already deleted here. The credit customer therefore counts 0 and
                // is deleted unless other sales reference it.
                bool used = c.ExecuteScalar<long>("SELECT COUNT(*) FROM sales WHERE customer_id=@cid", new { cid }, tx) > 0;
                c.Execute(used ? "UPDATE customers SET active=0, balance=0 WHERE id=@cid" : "DELETE FROM customers WHERE id=@cid", new { cid }, tx);
            }
            foreach (var sid in ids.Suppliers)
            {
                bool used = c.ExecuteScalar<long>("SELECT COUNT(*) FROM purchases WHERE supplier_id=@sid", new { sid }, tx) > 0;
                c.Execute(used ? "UPDATE suppliers SET active=0, balance=0 WHERE id=@sid" : "DELETE FROM suppliers WHERE id=@sid", new { sid }, tx);
            }
            // The key is removed inside the transaction; Reload afterwards brings Settings in
            // line, so Exists reads false.
            c.Execute("DELETE FROM settings WHERE key=@Key", new { Key }, tx);
            Audit.Write(c, tx, "demo.delete");
        });
        Settings.Reload();
    }

    static object Arg(List<long> l) => new { l };
}
