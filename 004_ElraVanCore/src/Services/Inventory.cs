/*
 * Keeps product stock, average cost, expiry batches and a movement log consistent inside database
 * transactions. It also stores product images and defines a table shape for reports. Adjust, Count
 * and a caller-supplied transaction all route stock changes through Apply. Apply writes the new
 * stock, appends a stock_moves row, and either opens a batch or drains batches earliest-expiry
 * first. WriteOffBatch edits stock, the batch and the log directly rather than through Apply.
 */
using System.Data.Common;
using Dapper;
using ElraVan.Core.Data;

namespace ElraVan.Core.Services;

public static class Inventory
{
    /// <summary>
    /// Main transaction method: updates stock and leaves inventory movement.
    /// Creates new batch when adding with expiry; consumes from existing batches when removing (FEFO).
    /// </summary>
    public static long Apply(DbConnection c, DbTransaction tx, long productId,
        long qty, string type, double unitCost, string refType, long? refId, string reason,
        string? expiry = null, string? batchNo = null, bool countsPurchased = false)
    {
        // Every later step, including the average-cost formula and the returned stock, works from
        // this single snapshot of the product's row.
        var p = c.QueryFirst<Product>("SELECT * FROM products WHERE id=@productId", new { productId }, tx);
        // The check runs only for removals and only when the setting is turned off; with the
        // setting's default of true, stock may go below zero.
        if (qty < 0 && !Settings.GetBool("allow_negative_stock", true) && p.Stock + qty < 0)
            throw new BusinessException("err.no_stock", p.Name, Fmt.Qty(p.Stock, p.IsWeighted));

        if (countsPurchased && qty > 0)
        {
            // Negative stock is clamped to zero, so a purchase into negative stock sets cost to
            // the purchase price. For example, stock 2000 at cost 10 plus 1000 at 16 gives oldQ 2
            // and addQ 1, so cost becomes (20+16)/3 = 12.
            var oldQ = Math.Max(0, p.Stock) / 1000.0;
            var addQ = qty / 1000.0;
            var newCost = oldQ <= 0 ? unitCost : (oldQ * p.Cost + addQ * unitCost) / (oldQ + addQ);
            c.Execute("UPDATE products SET cost=@newCost WHERE id=@productId", new { newCost, productId }, tx);
        }

        // The new stock is the value logged as stock_after and returned to the caller.
        var after = p.Stock + qty;
        c.Execute("UPDATE products SET stock=@after, updated_at=@t WHERE id=@productId",
            new { after, productId, t = Clock.Now() }, tx);
        c.Execute(@"INSERT INTO stock_moves(product_id,type,qty,unit_cost,stock_after,ref_type,ref_id,reason,user_id,created_at)
            VALUES(@productId,@type,@qty,@unitCost,@after,@refType,@refId,@reason,@u,@t)",
            new { productId, type, qty, unitCost, after, refType, refId, reason, u = Session.User?.Id, t = Clock.Now() }, tx);

        // An addition without an expiry date creates no batch, so batch totals can fall below
        // product stock.
        if (qty > 0 && !string.IsNullOrWhiteSpace(expiry))
            c.Execute("INSERT INTO batches(product_id,batch_no,expiry_date,qty,created_at) VALUES(@productId,@batchNo,@expiry,@qty,@t)",
                new { productId, batchNo, expiry, qty, t = Clock.Now() }, tx);
        else if (qty < 0)
        {
            // Consume batches expiring first
            var need = -qty;
            // ToList reads every matching row before any update runs, so rows are not re-read
            // mid-loop. Ties on expiry_date are broken by id, so older rows go first. If the
            // batches hold less than the removal, the rest is simply not taken from any batch.
            foreach (var b in c.Query<Batch>("SELECT * FROM batches WHERE product_id=@productId AND qty>0 ORDER BY expiry_date, id",
                         new { productId }, tx).ToList())
            {
                if (need <= 0) break;
                var take = Math.Min(need, b.Qty);
                c.Execute("UPDATE batches SET qty=qty-@take WHERE id=@Id", new { take, b.Id }, tx);
                need -= take;
            }
        }
        return after;
    }

    /// <summary>Simple adjustment (damage/correction).</summary>
    public static void Adjust(long productId, long delta, string reason, string? expiry = null)
    {
        // A zero delta writes nothing, neither a movement nor an audit row.
        if (delta == 0) return;
        Db.Tx((c, tx) =>
        {
            var p = c.QueryFirst<Product>("SELECT * FROM products WHERE id=@productId", new { productId }, tx);
            // The adjustment is valued at the product's current cost and carries no reference.
            Apply(c, tx, productId, delta, "ADJUST", p.Cost, null, null, reason, expiry, null);
            Audit.Write(c, tx, "stock.adjust", $"{p.Name}: {Fmt.Qty(delta, p.IsWeighted)} ({reason})");
        });
    }

    /// <summary>Apply inventory count: adjust stock where count differs from current stock.</summary>
    public static void Count(IEnumerable<(long ProductId, long CountedQty)> counts, string note)
    {
        // All counted products share one transaction, so an exception in any of them leaves none
        // applied.
        Db.Tx((c, tx) =>
        {
            foreach (var (pid, counted) in counts)
            {
                var p = c.QueryFirst<Product>("SELECT * FROM products WHERE id=@productId", new { productId = pid }, tx);
                // For example, a counted 500 against stock 800 gives a delta of -300, which Apply
                // takes from batches earliest expiry first.
                var delta = counted - p.Stock;
                if (delta == 0) continue;
                Apply(c, tx, pid, delta, "COUNT", p.Cost, null, null, note, null, null);
                // A count of zero or less empties every batch of the product, including any
                // remainder that Apply's consumption left behind.
                if (counted <= 0)
                    c.Execute("UPDATE batches SET qty=0 WHERE product_id=@productId", new { productId = pid }, tx);
                // p was read before Apply, so p.Stock here is the stock before the count.
                Audit.Write(c, tx, "stock.count", $"{p.Name}: {Fmt.Qty(p.Stock, p.IsWeighted)} → {Fmt.Qty(counted, p.IsWeighted)}");
            }
        });
    }

    /// <summary>
    /// The range covers whole days from the start of from to the end of to. A null productId or
    /// type disables that filter. Results are newest first by id and capped at 3000 rows.
    /// </summary>
    public static List<StockMove> Moves(DateTime from, DateTime to, long? productId = null, string? type = null) =>
        Db.Query<StockMove>(@"SELECT m.*, p.name AS product_name, p.is_weighted, u.username FROM stock_moves m JOIN products p ON p.id=m.product_id
            LEFT JOIN users u ON u.id=m.user_id WHERE m.created_at BETWEEN @a AND @b AND (@productId IS NULL OR m.product_id=@productId)
            AND (@type IS NULL OR m.type=@type) ORDER BY m.id DESC LIMIT 3000",
            new { a = Clock.DayStart(from), b = Clock.DayEnd(to), productId, type });

    /// <summary>
    /// Already expired batches are included, because only the upper bound on the date is checked.
    /// </summary>
    public static List<Batch> ExpiringBatches(int days) =>
        Db.Query<Batch>(@"SELECT b.*, p.name AS product_name, p.is_weighted FROM batches b JOIN products p ON p.id=b.product_id
            WHERE b.qty>0 AND p.active=1 AND b.expiry_date<=@d ORDER BY b.expiry_date",
            new { d = Clock.Day(DateTime.Today.AddDays(days)) });

    /// <summary>
    /// Unlike ExpiringBatches, this lists batches even when the product is inactive.
    /// </summary>
    public static List<Batch> ProductBatches(long productId) =>
        Db.Query<Batch>("SELECT b.*, p.is_weighted FROM batches b JOIN products p ON p.id=b.product_id WHERE b.product_id=@productId AND b.qty>0 ORDER BY b.expiry_date", new { productId });

    /// <summary>Write off a batch: sets its quantity to zero and records a write-off movement.</summary>
    public static void WriteOffBatch(long batchId, string reason)
    {
        Db.Tx((c, tx) =>
        {
            var b = c.QueryFirst<Batch>("SELECT * FROM batches WHERE id=@batchId", new { batchId }, tx);
            // The batch object itself supplies the ProductId parameter.
            var p = c.QueryFirst<Product>("SELECT * FROM products WHERE id=@ProductId", b, tx);
            c.Execute("UPDATE batches SET qty=0 WHERE id=@batchId", new { batchId }, tx);
            // The whole remaining batch quantity is taken off stock with no negative-stock check.
            var after = p.Stock - b.Qty;
            c.Execute("UPDATE products SET stock=@after WHERE id=@Id", new { after, p.Id }, tx);
            c.Execute(@"INSERT INTO stock_moves(product_id,type,qty,unit_cost,stock_after,ref_type,ref_id,reason,user_id,created_at)
                VALUES(@pid,'WRITE_OFF',@q,@cost,@after,'BATCH',@batchId,@reason,@u,@t)",
                new { pid = p.Id, q = -b.Qty, cost = p.Cost, after, batchId, reason, u = Session.User?.Id, t = Clock.Now() }, tx);
            Audit.Write(c, tx, "stock.writeoff", $"{p.Name}: {Fmt.Qty(b.Qty, p.IsWeighted)} exp {b.ExpiryDate}");
        });
    }
}

public static class ProductImages
{
    public static byte[]? Get(long productId) =>
        Db.Scalar<byte[]>("SELECT image FROM product_images WHERE product_id=@productId", new { productId });

    public static void Set(long productId, byte[]? image)
    {
        // Passing null or an empty array removes the image rather than storing an empty one.
        if (image == null || image.Length == 0)
            Db.Exec("DELETE FROM product_images WHERE product_id=@productId", new { productId });
        else
            Db.Exec("INSERT INTO product_images(product_id,image,updated_at) VALUES(@productId,@image,@t) ON CONFLICT(product_id) DO UPDATE SET image=excluded.image, updated_at=excluded.updated_at",
                new { productId, image, t = Clock.Now() });
    }

    /// <summary>Batch load. Keyed by ID.</summary>
    public static Dictionary<long, byte[]> ForProducts(IEnumerable<long> ids)
    {
        // Duplicate ids are dropped, and an empty input returns without querying. Products with no
        // image are simply absent from the result.
        var list = ids.Distinct().ToList();
        if (list.Count == 0) return new Dictionary<long, byte[]>();
        return Db.Query<(long Id, byte[] Image)>("SELECT product_id, image FROM product_images WHERE product_id IN @list",
            new { list }).ToDictionary(x => x.Id, x => x.Image);
    }
}

public class ReportTable
{
    public string TitleKey { get; set; }
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    /// <summary>
    /// Columns and Numeric are parallel lists, and Col keeps them the same length by adding to both
    /// together.
    /// </summary>
    public List<string> Columns { get; } = new();
    public List<bool> Numeric { get; } = new();
    public List<object[]> Rows { get; } = new();
    public object[]? Totals { get; set; }
    public List<(string Label, string Value)> Summary { get; } = new();

    /// <summary>
    /// Returns the same table, so column definitions can be chained.
    /// </summary>
    public ReportTable Col(string key, bool numeric = false) { Columns.Add(key); Numeric.Add(numeric); return this; }
}
