/*
 * Manages the product catalogue: searching and loading products, resolving scanned codes, saving
 * and deleting products with their barcodes, managing categories, and importing products from
 * spreadsheets. Queries that return full products reuse the shared Select text, which adds the
 * category name, a representative barcode and the nearest batch expiry. Save validates first and
 * then writes inside one transaction, adding audit entries. Imports run in two steps: ParseImport
 * classifies each row, the caller may change each row's Selected flag, and then Import writes the
 * chosen rows in a single transaction. Quantities are integers in which 1000 stands for one whole
 * unit.
 */
using System.Data.Common;
using System.Globalization;
using Dapper;
using ElraVan.Core.Data;

namespace ElraVan.Core.Services;

public static class Products
{
    /// <summary>
    /// The barcode column picks the barcode with the lowest factor, and the lowest id on a tie.
    /// nearest_expiry only looks at batches that still hold quantity. Callers append their own
    /// WHERE clause.
    /// </summary>
    const string Select = """
        SELECT p.*, c.name AS category_name,
        (SELECT barcode FROM product_barcodes b WHERE b.product_id=p.id ORDER BY b.factor, b.id LIMIT 1) AS barcode,
        (SELECT MIN(expiry_date) FROM batches bt WHERE bt.product_id=p.id AND bt.qty>0) AS nearest_expiry
        FROM products p LEFT JOIN categories c ON c.id=p.category_id
        """;

    /// <summary>
    /// Every condition is joined with AND. A blank query skips the text match, and any filter other
    /// than "low", "out" or "expiring" adds no condition. Names that start with the query sort
    /// first, so q "milk" puts "milk powder" ahead of "chocolate milk". The "expiring" cutoff is
    /// today plus the expiry_warn_days setting, which defaults to 30.
    /// </summary>
    public static List<Product> Search(string q, long? categoryId = null, string? filter = null, bool includeInactive = false, int limit = 500)
    {
        q = Fmt.NormalizeDigits(q ?? "").Trim();
        var where = new List<string>();
        if (!includeInactive) where.Add("p.active=1");
        if (!string.IsNullOrEmpty(q))
            where.Add("(p.name LIKE @like OR p.sku LIKE @like OR EXISTS(SELECT 1 FROM product_barcodes b WHERE b.product_id=p.id AND b.barcode LIKE @like))");
        if (categoryId != null) where.Add("p.category_id=@categoryId");
        if (filter == "low") where.Add("p.min_stock>0 AND p.stock<=p.min_stock");
        if (filter == "out") where.Add("p.stock<=0");
        if (filter == "expiring") where.Add("EXISTS(SELECT 1 FROM batches bt WHERE bt.product_id=p.id AND bt.qty>0 AND bt.expiry_date<=@exp)");
        // Every parameter is always supplied, even when the clause that uses it is absent. The
        // limit is an int, so it can be placed into the SQL text directly.
        return Db.Query<Product>(Select + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "")
            + " ORDER BY CASE WHEN p.name LIKE @start THEN 0 ELSE 1 END, p.name LIMIT " + limit,
            new
            {
                like = "%" + q + "%",
                start = q + "%",
                categoryId,
                exp = Clock.Day(DateTime.Today.AddDays(Settings.GetLong("expiry_warn_days", 30)))
            });
    }

    /// <summary>
    /// Returns null for an unknown id and does not filter out inactive products.
    /// </summary>
    public static Product? Get(long id)
        => Db.One<Product>(Select + " WHERE p.id=@id", new { id });

    /// <summary>
    /// Uses the same factor-then-id order that Select uses to choose the displayed barcode.
    /// </summary>
    public static List<ProductBarcode> Barcodes(long productId)
        => Db.Query<ProductBarcode>("SELECT * FROM product_barcodes WHERE product_id=@productId ORDER BY factor, id", new { productId });

    /// <summary>Resolves a scanned code: barcode, SKU, or a weighing-scale EAN-13.</summary>
    public static ScanResult? Scan(string code)
    {
        // Digits are normalized before any lookup, and a blank code yields null.
        code = Fmt.NormalizeDigits(code ?? "").Trim();
        if (code.Length == 0) return null;

        // 1. exact barcode / package
        var bc = Db.One<ProductBarcode>("SELECT * FROM product_barcodes WHERE barcode=@code", new { code });
        // When a barcode matches but its product is inactive or missing, the method returns null
        // right away and does not try the SKU or scale steps.
        if (bc != null)
        {
            var p0 = Get(bc.ProductId);
            if (p0 == null || !p0.Active) return null;
            // A package barcode sells its configured factor as the quantity, with its own price
            // and unit label.
            return new ScanResult { Product = p0, Barcode = code, Qty = bc.Factor, Price = bc.Price, UnitLabel = bc.UnitLabel };
        }
        // 2. SKU
        var bySku = Db.One<Product>(Select + " WHERE p.active=1 AND p.sku=@code", new { code });
        // A SKU match always sells one whole unit (1000).
        if (bySku != null) return new ScanResult { Product = bySku, Barcode = code, Qty = 1000 };

        // 3. weighing scale: prefix + plu(5) + value(5) + check
        if (Settings.GetBool("scale_enabled") && code.Length == 13 && code.All(char.IsDigit))
        {
            // The scale prefixes are a comma-separated setting in which blank entries are dropped.
            var prefixes = Settings.Get("scale_prefixes", "21,22,23,24,25,26,27,28").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            var pre = code.Substring(0, 2);
            if (prefixes.Contains(pre))
            {
                // Leading zeros are trimmed on both sides, so PLU "00123" matches a scale_code or
                // SKU of "123" or "0123". For example, code 2100123012509 gives prefix 21, PLU 123
                // and value 1250.
                var plu = code.Substring(2, 5).TrimStart('0');
                var val = long.Parse(code.Substring(7, 5));
                var p = Db.One<Product>(Select + " WHERE p.active=1 AND (ltrim(p.scale_code,'0')=@plu OR ltrim(p.sku,'0')=@plu)", new { plu });
                if (p != null)
                {
                    // In price mode the embedded value is an amount of money, and it is converted
                    // to a quantity at the product's unit price.
                    if (Settings.Get("scale_mode", "weight") == "price")
                    {
                        // For example, value 2500 at price 5000 gives quantity 500, which is half
                        // a unit. A product with price 0 falls back to one unit, and Math.Max
                        // keeps the quantity at least 1.
                        var qty = p.Price > 0 ? (long)Math.Round(val * 1000.0 / p.Price) : 1000;
                        return new ScanResult { Product = p, Barcode = code, Qty = Math.Max(1, qty), FromScale = true, ScaleAmount = val };
                    }
                    // In weight mode the embedded value is used directly as the quantity, so 01250
                    // becomes 1250.
                    return new ScanResult { Product = p, Barcode = code, Qty = val, FromScale = true };
                }
            }
        }
        return null;
    }

    public static Product? FindByBarcode(string barcode)
    {
        // Unlike Scan, this lookup does not check whether the product is active.
        barcode = Fmt.NormalizeDigits(barcode ?? "").Trim();
        if (barcode.Length == 0) return null;
        return Db.One<Product>(
            "SELECT p.* FROM products p JOIN product_barcodes b ON b.product_id = p.id WHERE b.barcode = @barcode LIMIT 1",
            new { barcode });
    }

    /// <summary>
    /// Pass the product's own id to ignore its existing barcodes, or 0 for a new product, which
    /// checks against every barcode.
    /// </summary>
    public static bool BarcodeInUse(string barcode, long exceptProductId)
        => Db.Scalar<long>("SELECT COUNT(*) FROM product_barcodes WHERE barcode=@barcode AND product_id<>@exceptProductId",
            new { barcode, exceptProductId }) > 0;

    // ---------- Save ----------

    public static long Save(Product p, List<ProductBarcode> barcodes, long openingStock = 0, string? openingExpiry = null)
    {
        // All validation runs before the transaction opens, so a rejected save writes nothing.
        if (string.IsNullOrWhiteSpace(p.Name)) throw new BusinessException("err.required");
        // Blank barcodes are dropped, and the rest are normalized before the duplicate checks so
        // that checks and inserts compare the same text.
        barcodes = barcodes.Where(b => !string.IsNullOrWhiteSpace(b.Barcode)).ToList();
        foreach (var b in barcodes) b.Barcode = Fmt.NormalizeDigits(b.Barcode).Trim();
        // This catches the same barcode listed twice within this product's own list; the loop that
        // follows catches barcodes held by other products.
        var dup = barcodes.GroupBy(b => b.Barcode).FirstOrDefault(g => g.Count() > 1);
        if (dup != null) throw new BusinessException("err.barcode_dup", dup.Key);
        foreach (var b in barcodes)
            if (BarcodeInUse(b.Barcode, p.Id)) throw new BusinessException("err.barcode_used", b.Barcode);
        if (!string.IsNullOrWhiteSpace(p.Sku) && Db.Scalar<long>("SELECT COUNT(*) FROM products WHERE sku=@Sku AND id<>@Id", p) > 0)
            throw new BusinessException("err.sku_used", p.Sku);

        return Db.Tx((c, tx) =>
        {
            p.UpdatedAt = Clock.Now();
            // An Id of 0 marks a new product.
            bool isNew = p.Id == 0;
            if (isNew)
            {
                p.CreatedAt = p.UpdatedAt;
                // Stock is inserted as 0. Opening stock is recorded afterwards through
                // Inventory.Apply.
                p.Id = c.ExecuteScalar<long>("""
                    INSERT INTO products(name,sku,category_id,unit_name,is_weighted,price,cost,stock,min_stock,track_expiry,scale_code,active,notes,created_at,updated_at)
                    VALUES(@Name,@Sku,@CategoryId,@UnitName,@IsWeighted,@Price,@Cost,0,@MinStock,@TrackExpiry,@ScaleCode,@Active,@Notes,@CreatedAt,@UpdatedAt) RETURNING id
                    """, p, tx);
            }
            else
            {
                // The old row is read before the update so that price and cost changes can be
                // audited. The UPDATE leaves stock untouched.
                var old = c.QueryFirst<Product>("SELECT * FROM products WHERE id=@Id", p, tx);
                c.Execute("""
                    UPDATE products SET name=@Name, sku=@Sku, category_id=@CategoryId, unit_name=@UnitName, is_weighted=@IsWeighted, price=@Price, cost=@Cost,
                    min_stock=@MinStock, track_expiry=@TrackExpiry, scale_code=@ScaleCode, active=@Active, notes=@Notes, updated_at=@UpdatedAt WHERE id=@Id
                    """, p, tx);
                if (old.Price != p.Price) Audit.Write(c, tx, "product.price", $"{p.Name}: {old.Price} → {p.Price}");
                // Cost is a double, so differences of 0.001 or less are not audited.
                if (Math.Abs(old.Cost - p.Cost) > 0.001) Audit.Write(c, tx, "product.cost", $"{p.Name}: {old.Cost:0.##} → {p.Cost:0.##}");
            }
            // Barcodes are replaced as a whole set. A factor of zero or less is stored as 1000,
            // meaning one unit.
            c.Execute("DELETE FROM product_barcodes WHERE product_id=@Id", p, tx);
            foreach (var b in barcodes)
                c.Execute("INSERT INTO product_barcodes(product_id,barcode,unit_label,factor,price) VALUES(@pid,@Barcode,@UnitLabel,@Factor,@Price)",
                    new { pid = p.Id, b.Barcode, UnitLabel = b.UnitLabel ?? "", Factor = b.Factor <= 0 ? 1000 : b.Factor, b.Price }, tx);

            // Opening stock applies only to new products and is recorded as an OPENING move with
            // the product's cost.
            if (isNew && openingStock != 0)
                Inventory.Apply(c, tx, p.Id, openingStock, "OPENING", p.Cost, null, null, null, openingExpiry, null, false);
            if (isNew) Audit.Write(c, tx, "product.create", p.Name);
            return p.Id;
        });
    }

    public static void Delete(long id)
    {
        // Any sale or purchase line that refers to the product counts as use.
        var used = Db.Scalar<long>("SELECT (SELECT COUNT(*) FROM sale_items WHERE product_id=@id)+(SELECT COUNT(*) FROM purchase_items WHERE product_id=@id)", new { id });
        // The product is loaded before any change so its name can go into the audit entry.
        var p = Get(id);
        if (used > 0)
        {
            // history must stay intact — deactivate instead
            Db.Exec("UPDATE products SET active=0, updated_at=@t WHERE id=@id", new { id, t = Clock.Now() });
            Audit.Write("product.deactivate", p?.Name);
            return;
        }
        Db.Tx((c, tx) =>
        {
            // Stock moves are deleted in the same transaction, before the product row.
            c.Execute("DELETE FROM stock_moves WHERE product_id=@id", new { id }, tx);
            c.Execute("DELETE FROM products WHERE id=@id", new { id }, tx);
        });
        Audit.Write("product.delete", p?.Name);
    }

    public static string NewInternalBarcode()
    {
        // The seed is (highest product id + 1) × 100 plus a random 0–98; for example, a highest id
        // of 41 gives a seed from 4200 to 4298. The loop then counts upward until the generated
        // code is not used by any barcode.
        var n = Db.Scalar<long>("SELECT COALESCE(MAX(id),0)+1 FROM products") * 100 + Random.Shared.Next(0, 99);
        string bc;
        do
        {
            bc = Core.Barcodes.InternalEan13(n++);
        } while (Db.Scalar<long>("SELECT COUNT(*) FROM product_barcodes WHERE barcode=@code", new { code = bc }) > 0);
        return bc;
    }

    public static List<Category> Categories()
        => Db.Query<Category>("SELECT * FROM categories ORDER BY name");

    public static long EnsureCategory(DbConnection c, DbTransaction? tx, string? name)
    {
        // A blank name returns 0. Otherwise the trimmed name is matched exactly, and the category
        // is inserted if no match is found.
        if (string.IsNullOrWhiteSpace(name)) return 0;
        var id = c.ExecuteScalar<long?>("SELECT id FROM categories WHERE name=@name", new { name = name.Trim() }, tx);
        return id ?? c.ExecuteScalar<long>("INSERT INTO categories(name) VALUES(@name) RETURNING id", new { name = name.Trim() }, tx);
    }

    public static void SaveCategory(Category cat)
    {
        // An Id of 0 inserts a new category; any other Id renames the existing one.
        if (string.IsNullOrWhiteSpace(cat.Name)) throw new BusinessException("err.required");
        if (cat.Id == 0) Db.Exec("INSERT INTO categories(name) VALUES(@Name)", cat);
        else Db.Exec("UPDATE categories SET name=@Name WHERE id=@Id", cat);
    }

    public static void DeleteCategory(long id)
        => Db.Exec("DELETE FROM categories WHERE id=@id", new { id });

    // ---------- Import ----------

    public class ImportRow
    {
        public int Line { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
        public string Sku { get; set; }
        public string Category { get; set; }
        public long Price { get; set; }
        public double Cost { get; set; }
        public long Stock { get; set; }
        public long MinStock { get; set; }
        public string Unit { get; set; }
        public bool Weighted { get; set; }
        public string? Expiry { get; set; }
        /// <summary>
        /// A row starts selected. ParseImport clears the flag for rows that are in-file duplicates
        /// or that match an existing product.
        /// </summary>
        public bool Selected { get; set; } = true;
        /// <summary>NEW | UPDATE | DUP_FILE | ERROR</summary>
        public string Status { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Holds the id of the matching product for UPDATE rows, and 0 otherwise.
        /// </summary>
        public long ExistingId { get; set; }
        public string PriceText => Fmt.Money(Price);
        public string StockText => Fmt.Qty(Stock, Weighted);
    }

    /// <summary>
    /// Maps each field key to accepted header texts in English, Kurdish and Arabic. Headers are
    /// trimmed and lowercased and must match an alias exactly.
    /// </summary>
    static readonly Dictionary<string, string[]> HeaderAliases = new()
    {
        ["name"] = ["name", "product", "item", "ناو", "ناوی کاڵا", "کاڵا", "الاسم", "اسم المنتج", "المنتج"],
        ["barcode"] = ["barcode", "bar code", "بارکۆد", "باركود", "الباركود"],
        ["sku"] = ["sku", "code", "کۆد", "رمز", "الكود"],
        ["category"] = ["category", "group", "پۆل", "جۆر", "الفئة", "القسم"],
        ["price"] = ["price", "sell price", "sale price", "نرخ", "نرخی فرۆشتن", "سعر البيع", "السعر"],
        ["cost"] = ["cost", "buy price", "purchase price", "نرخی کڕین", "تێچوو", "سعر الشراء", "الكلفة"],
        ["stock"] = ["stock", "qty", "quantity", "بڕ", "ژمارە", "کۆگا", "الكمية", "المخزون"],
        ["min"] = ["min", "min stock", "minimum", "کەمترین", "الحد الأدنى"],
        ["unit"] = ["unit", "یەکە", "الوحدة"],
        ["weighted"] = ["weighted", "weight", "کێشی", "بالوزن"],
        ["expiry"] = ["expiry", "expiry date", "بەسەرچوون", "تاريخ الانتهاء", "الصلاحية"]
    };

    public static List<ImportRow> ParseImport(string path)
    {
        // Files ending in .xlsx are read as workbooks, and all other files as CSV. Row 0 is the
        // header, so a file with no data rows gives an empty list.
        var rows = path.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? MiniXlsx.Read(path) : Csv.Read(path);
        if (rows.Count < 2) return new List<ImportRow>();
        var header = rows[0].Select(h => (h ?? "").Trim().ToLowerInvariant()).ToArray();
        // Returns the first column whose header matches an alias for the key, or -1.
        int Col(string key)
        {
            var aliases = HeaderAliases[key];
            for (int i = 0; i < header.Length; i++) if (aliases.Contains(header[i])) return i;
            return -1;
        }
        // Returns "" for a missing column (-1) or for a row shorter than the header.
        string V(string[] r, int i) => i < 0 || i >= r.Length ? "" : (r[i] ?? "").Trim();
        // Text that cannot be parsed as a number becomes 0.
        double N(string s) => Fmt.TryParseNumber(s, out var d) ? d : 0;

        int cName = Col("name"), cBar = Col("barcode"), cSku = Col("sku"), cCat = Col("category"), cPrice = Col("price"),
            cCost = Col("cost"), cStock = Col("stock"), cMin = Col("min"), cUnit = Col("unit"), cW = Col("weighted"), cExp = Col("expiry");
        // When no name header is found, the first column is used as the name.
        if (cName < 0) cName = 0;

        var result = new List<ImportRow>();
        var seenBarcodes = new HashSet<string>();
        for (int i = 1; i < rows.Count; i++)
        {
            var r = rows[i];
            var row = new ImportRow
            {
                Line = i + 1,
                Name = V(r, cName),
                Barcode = Fmt.NormalizeDigits(V(r, cBar)),
                Sku = V(r, cSku),
                Category = V(r, cCat),
                Price = (long)Math.Round(N(V(r, cPrice))),
                Cost = N(V(r, cCost)),
                Unit = V(r, cUnit),
                Weighted = V(r, cW).ToLowerInvariant() is "1" or "yes" or "true" or "بەڵێ" or "نعم" or "kg",
                Expiry = V(r, cExp)
            };
            // Stock and minimum stock are converted to the 1000-per-unit scale.
            row.Stock = Fmt.ToMilli(N(V(r, cStock)));
            row.MinStock = Fmt.ToMilli(N(V(r, cMin)));

            // excel scientific notation guard
            if (row.Barcode.Contains('E') && double.TryParse(row.Barcode, NumberStyles.Float, CultureInfo.InvariantCulture, out var sci))
                row.Barcode = ((decimal)sci).ToString("0");

            // Status is decided in order: a missing name gives ERROR; a barcode already seen
            // earlier in the file gives DUP_FILE, so the first occurrence wins; otherwise the row
            // is checked against the database. Rows marked ERROR never add their barcode to the
            // seen set.
            if (string.IsNullOrWhiteSpace(row.Name)) { row.Status = "ERROR"; row.Message = "imp.no_name"; }
            else if (row.Barcode.Length > 0 && !seenBarcodes.Add(row.Barcode)) { row.Status = "DUP_FILE"; row.Message = "imp.dup_file"; row.Selected = false; }
            else
            {
                // An existing product is found by barcode first and then by SKU. UPDATE rows are
                // deselected, so the user must choose to overwrite them.
                long existing = 0;
                if (row.Barcode.Length > 0)
                    existing = Db.Scalar<long?>("SELECT product_id FROM product_barcodes WHERE barcode=@b", new { b = row.Barcode }) ?? 0;
                if (existing == 0 && row.Sku.Length > 0)
                    existing = Db.Scalar<long?>("SELECT id FROM products WHERE sku=@s", new { s = row.Sku }) ?? 0;
                row.ExistingId = existing;
                row.Status = existing > 0 ? "UPDATE" : "NEW";
                row.Message = existing > 0 ? "imp.exists" : "imp.new";
                if (existing > 0) row.Selected = false;
            }

            // normalize expiry date
            if (row.Expiry.Length > 0)
            {
                // Numbers above 20000 are read as spreadsheet date serials. Other text is parsed
                // as a date, and anything unparsable clears the expiry.
                if (double.TryParse(row.Expiry, out var oa) && oa > 20000)
                    row.Expiry = Clock.Day(DateTime.FromOADate(oa));
                else if (DateTime.TryParse(row.Expiry, out var d2)) row.Expiry = Clock.Day(d2);
                else row.Expiry = "";
            }
            result.Add(row);
        }
        return result;
    }

    public static (int created, int updated) Import(IEnumerable<ImportRow> rows)
    {
        // The counters are captured by the transaction callback, and they hold their final values
        // only after Db.Tx returns.
        int created = 0, updated = 0;
        Db.Tx((c, tx) =>
        {
            // Only rows that are still selected and marked NEW or UPDATE are written. ERROR and
            // DUP_FILE rows are skipped even if they are selected.
            foreach (var row in rows.Where(r => r.Selected && (r.Status == "NEW" || r.Status == "UPDATE")))
            {
                // A blank category gives null, so the COALESCE in the update keeps the product's
                // current category.
                var catId = string.IsNullOrWhiteSpace(row.Category) ? (long?)null : EnsureCategory(c, tx, row.Category);
                var now = Clock.Now();
                if (row.Status == "UPDATE" && row.ExistingId > 0)
                {
                    // The update changes only name, price, cost, category and updated_at. A price
                    // or cost of zero leaves the stored value as it is, and SKU, stock, unit and
                    // barcodes are not changed.
                    c.Execute("UPDATE products SET name=@Name, price=CASE WHEN @Price>0 THEN @Price ELSE price END, cost=CASE WHEN @Cost>0 THEN @Cost ELSE cost END, category_id=COALESCE(@cat,category_id), updated_at=@now WHERE id=@ExistingId",
                        new { row.Name, row.Price, row.Cost, cat = catId, now, row.ExistingId }, tx);
                    updated++;
                }
                else
                {
                    // A blank SKU is stored as null rather than as empty text. Expiry tracking is
                    // turned on when the row has an expiry date.
                    long id = c.ExecuteScalar<long>("""
                        INSERT INTO products(name,sku,category_id,unit_name,is_weighted,price,cost,stock,min_stock,track_expiry,active,created_at,updated_at)
                        VALUES(@Name,@sku,@cat,@Unit,@Weighted,@Price,@Cost,0,@MinStock,@te,1,@now,@now) RETURNING id
                        """,
                        new { row.Name, sku = string.IsNullOrWhiteSpace(row.Sku) ? (string?)null : row.Sku, cat = catId, Unit = row.Unit ?? "", row.Weighted, row.Price, row.Cost, row.MinStock, te = row.Expiry?.Length > 0, now }, tx);
                    // An imported barcode gets a factor of 1000 (one unit) and an empty unit
                    // label.
                    if (!string.IsNullOrWhiteSpace(row.Barcode))
                        c.Execute("INSERT INTO product_barcodes(product_id,barcode,unit_label,factor) VALUES(@id,@b,'',1000)", new { id, b = row.Barcode }, tx);
                    // opening stock via move so the ledger stays complete
                    if (row.Stock != 0)
                        Inventory.Apply(c, tx, id, row.Stock, "OPENING", row.Cost, "IMPORT", null, null,
                            string.IsNullOrEmpty(row.Expiry) ? null : row.Expiry, null, false);
                    created++;
                }
            }
            // The audit entry is written inside the same transaction, so it is saved only if every
            // row is saved.
            Audit.Write(c, tx, "product.import", $"created={created}, updated={updated}");
        });
        return (created, updated);
    }
}
