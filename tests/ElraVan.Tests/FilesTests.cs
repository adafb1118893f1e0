/*
 * Tests the file features: product import from CSV and XLSX with a status preview, and backup
 * create, verify, list and restore. It also covers seeding and removing demo data and reading back
 * the Code128 encoder's output with ZXing. PdfWriter's output is checked with PdfPig and by
 * walking the file's cross-reference table.
 */
using ElraVan.Core;
using ElraVan.Core.Services;
using UglyToad.PdfPig;

namespace ElraVan.Tests;

public class FilesTests
{
    [Fact]
    public void Products_import_from_csv_and_from_an_xlsx_written_by_MiniXlsx()
    {
        TestDb.Fresh();
        var csv = Path.Combine(AppPaths.Data, "import.csv");
        // The text has a byte order mark, semicolon separators and a quoted name holding a
        // semicolon; the last row has no name.
        File.WriteAllText(csv, "\uFEFFName;Barcode;Price;Cost;Stock;Category\r\n\"Tea; green\";444;6000;4700;8;Drinks\r\nSugar;555;1750;1300;40;\r\n;666;1;1;1;\r\n");
        var rows = Products.ParseImport(csv);
        // The nameless row is marked ERROR and not imported, so two products are created and none
        // updated.
        Assert.Equal(["NEW", "NEW", "ERROR"], rows.Select(r => r.Status));
        Assert.Equal((2, 0), Products.Import(rows));
        var tea = Products.Scan("444")!.Product;
        // A stock of 8 in the file is stored as 8000 thousandths.
        Assert.Equal(("Tea; green", 8000L, "Drinks"), (tea.Name, tea.Stock, tea.CategoryName));

        var xlsx = Path.Combine(AppPaths.Data, "import.xlsx");
        // The Arabic headers have to map to name, barcode and price. Tea already exists, so its
        // row comes back as UPDATE.
        MiniXlsx.Write(xlsx, "المنتجات", ["الاسم", "الباركود", "السعر"], [["Tea; green", "444", 6500L], ["Salt", "777", 500L]], arabicHeaders: true);
        rows = Products.ParseImport(xlsx);
        Assert.Equal(["UPDATE", "NEW"], rows.Select(r => r.Status));
        // The test selects the UPDATE row before importing, giving one new product and one updated
        // product.
        rows[0].Selected = true;
        Assert.Equal((1, 1), Products.Import(rows));
        Assert.Equal((6500L, 500L), (Products.Scan("444")!.Product.Price, Products.Scan("777")!.Product.Price));
    }

    [Fact]
    public void Backup_is_created_verified_listed_and_restored()
    {
        TestDb.Fresh();
        Shop.Product("Kept", "801", 100, 50, 0);
        var file = BackupService.CreateBackup();
        Assert.True(BackupService.Verify(file, out _));
        Assert.Contains(BackupService.List(), b => b.Path == file && b.Kind == "manual");

        Shop.Product("Lost", "802", 100, 50, 0);
        // Restoring brings the database back to the moment of the backup, so the product added
        // afterwards is gone.
        BackupService.Restore(file);
        Assert.NotNull(Products.Scan("801"));
        Assert.Null(Products.Scan("802"));

        var junk = Path.Combine(AppPaths.Data, "junk.sdb");
        // A plain text file must fail verification.
        File.WriteAllText(junk, "not a database");
        Assert.False(BackupService.Verify(junk, out _));
    }

    [Fact]
    public void Demo_data_seeds_and_deletes()
    {
        TestDb.Fresh();
        // Seeding gives 12 products, 6 sales today and 2 customers; Delete removes them all,
        // inactive products included.
        DemoData.Seed("en");
        Assert.True(DemoData.Exists);
        Assert.Equal(12, Products.Search("").Count);
        Assert.Equal(6, Sales.Search(Shop.Today, Shop.Today).Count);
        Assert.Equal(2, Customers.List(null).Count);

        DemoData.Delete();
        Assert.False(DemoData.Exists);
        Assert.Empty(Products.Search("", includeInactive: true));
        Assert.Empty(Sales.Search(Shop.Today, Shop.Today));
        Assert.Empty(Customers.List(null));
        Assert.Empty(Suppliers.List());
    }

    [Fact]
    public void Code128_widths_decode_with_a_valid_checksum()
    {
        foreach (var text in new[] { "6260000000017", "20000000090012", "ElraVan-42" })
        {
            var widths = Code128.Encode(text);
            // The row leaves 10 blank modules on each side. Even-indexed widths are bars and odd
            // ones spaces, so only bars are set.
            var row = new ZXing.Common.BitArray(widths.Sum() + 20);
            int x = 10;
            for (int i = 0; i < widths.Count; x += widths[i++])
                if (i % 2 == 0) row.setRange(x, x + widths[i]);
            // ZXing's reader rejects a symbol whose checksum does not match.
            Assert.Equal(text, new ZXing.OneD.Code128Reader().decodeRow(0, row, null)?.Text);
        }
    }

    [Fact]
    public void PdfWriter_writes_one_page_per_jpeg()
    {
        // A 2 × 2 pixel JPEG.
        var jpeg = Convert.FromBase64String("/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDABALDA4MChAODQ4SERATGCgaGBYWGDEjJR0oOjM9PDkzODdASFxOQERXRTc4UG1RV19iZ2hnPk1xeXBkeFxlZ2P/2wBDARESEhgVGC8aGi9jQjhCY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2P/wAARCAACAAIDASIAAhEBAxEB/8QAFQABAQAAAAAAAAAAAAAAAAAAAAb/xAAaEAACAwEBAAAAAAAAAAAAAAABAgADBAUS/8QAFAEBAAAAAAAAAAAAAAAAAAAABf/EABkRAAIDAQAAAAAAAAAAAAAAAAABAgMycf/aAAwDAQACEQMRAD8ArOLlzvxMDPRUzNmrJJQEk+RERDp6YTZt9P/Z");
        AppPaths.Init();
        var path = Path.Combine(AppPaths.Reports, "report.pdf");
        // Three pages of A4 size in points, each holding the same 2 × 2 image.
        PdfWriter.WriteJpegPages(path, [(jpeg, 2, 2), (jpeg, 2, 2), (jpeg, 2, 2)], 595.28, 841.89);

        using var doc = PdfDocument.Open(path, new ParsingOptions { UseLenientParsing = false });
        Assert.Equal(3, doc.NumberOfPages);
        foreach (var page in doc.GetPages())
        {
            Assert.Equal((595.28, 841.89), (Math.Round(page.Width, 2), Math.Round(page.Height, 2)));
            var img = Assert.Single(page.GetImages());
            Assert.Equal((2, 2, 595.28), (img.WidthInSamples, img.HeightInSamples, Math.Round(img.Bounds.Width, 2)));
            // The JPEG bytes must be embedded unchanged.
            Assert.Equal(jpeg, img.RawMemory.ToArray());
        }
        // PdfPig repairs a bad cross-reference table, stricter readers do not: each entry must point at its object.
        var text = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(path));
        // Takes the lines between the last xref keyword and the trailer, skipping the subsection
        // header and the entry for object 0.
        var xref = text[(text.LastIndexOf("\nxref\n") + 6)..text.LastIndexOf("trailer")].Split('\n', StringSplitOptions.RemoveEmptyEntries).Skip(2).ToList();
        // Eleven objects, written as two plus three per page.
        Assert.Equal(2 + 3 * 3, xref.Count);
        for (int n = 1; n <= xref.Count; n++)
            Assert.StartsWith($"{n} 0 obj", text[int.Parse(xref[n - 1][..10])..]);
    }
}
