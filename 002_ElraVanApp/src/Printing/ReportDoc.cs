/*
 * Turns a ReportTable into output. Build lays out a FlowDocument with a header (title, market
 * name, period, logo), a rule, optional summary pairs and a striped data table ending in the
 * totals row. Print and ExportPdf both start from Build: Print resizes it to the printer's
 * printable area, while ExportPdf rasterizes each page to JPEG for PdfWriter. ExportExcel bypasses
 * the document and hands localized headers and rows to MiniXlsx.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElraVan.Core;
using ElraVan.Core.Services;

namespace ElraVan.App.Printing;

/// <summary>ReportTable → flow document (preview/print/PDF source) & Excel export.</summary>
public static class ReportDoc
{
    public static FlowDocument Build(ReportTable r)
    {
        // 794 × 1123 units is A4 at 96 per inch; a ColumnWidth wider than the page keeps the text
        // in a single column.
        var doc = new FlowDocument
        {
            PageWidth = 794, PageHeight = 1123, PagePadding = new Thickness(40, 36, 40, 36),
            ColumnWidth = 2000, FontFamily = App.UiFont, FontSize = 11,
            Foreground = Brushes.Black, Background = Brushes.White,
            FlowDirection = Loc.I.Flow
        };

        // Header: title + business + dates | logo
        var t = new Table { CellSpacing = 0 };
        t.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        t.Columns.Add(new TableColumn { Width = new GridLength(200) });
        var headerGroup = new TableRowGroup(); var rh = new TableRow(); headerGroup.Rows.Add(rh); t.RowGroups.Add(headerGroup);
        var left = new TableCell();
        left.Blocks.Add(new Paragraph(new Run(Loc.T(r.TitleKey))) { FontSize = 20, FontWeight = FontWeights.Bold, Margin = new Thickness(0) });
        left.Blocks.Add(new Paragraph(new Run(Settings.Get("market_name", ""))) { FontSize = 12, Margin = new Thickness(0, 4, 0, 0) });
        left.Blocks.Add(new Paragraph(new Run($"{Loc.T("rep.period")}: {r.From:yyyy-MM-dd} → {r.To:yyyy-MM-dd}   ·   {Loc.T("rep.printed")}: {System.DateTime.Now:yyyy-MM-dd HH:mm}"))
            { FontSize = 10, Foreground = Brushes.DimGray, Margin = new Thickness(0, 2, 0, 0) });
        rh.Cells.Add(left);
        var logo = new System.Windows.Controls.Image { Source = PrintUtil.Img("logo-dark.png"), Width = 190 };
        var right = new TableCell(new BlockUIContainer(logo));
        rh.Cells.Add(right);
        doc.Blocks.Add(t);

        // An empty paragraph whose bottom border draws the rule under the header.
        doc.Blocks.Add(new Paragraph { Margin = new Thickness(0, 6, 0, 6), BorderBrush = new SolidColorBrush(Color.FromRgb(37, 99, 235)), BorderThickness = new Thickness(0, 0, 0, 2) });

        if (r.Summary.Count > 0)
        {
            var sp = new Paragraph { Margin = new Thickness(0, 0, 0, 10) };
            foreach (var (label, value) in r.Summary)
            {
                // A leading '@' is added when missing, so "x" and "@x" give Loc.Cell the same
                // input.
                sp.Inlines.Add(new Run(Loc.Cell(label.StartsWith('@') ? label : "@" + label) + ": ") { Foreground = Brushes.DimGray });
                sp.Inlines.Add(new Run(value + "     ") { FontWeight = FontWeights.Bold });
            }
            doc.Blocks.Add(sp);
        }

        var tbl = new Table { CellSpacing = 0, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0.5) };
        for (int i = 0; i < r.Columns.Count; i++)
            tbl.Columns.Add(new TableColumn { Width = new GridLength(i == 0 ? 2.2 : 1, GridUnitType.Star) });
        var rg = new TableRowGroup(); tbl.RowGroups.Add(rg);
        var hr = new TableRow { Background = new SolidColorBrush(Color.FromRgb(37, 99, 235)) };
        foreach (var c in r.Columns)
            hr.Cells.Add(new TableCell(new Paragraph(new Run(Loc.T(c))) { Foreground = Brushes.White, FontWeight = FontWeights.Bold, Margin = new Thickness(5, 4, 5, 4) }));
        rg.Rows.Add(hr);

        int k = 0;
        // Totals, when present, is appended last so it shares the cell formatting below.
        foreach (var row in r.Rows.Concat(r.Totals != null ? new[] { r.Totals } : System.Array.Empty<object[]>()))
        {
            // This is a reference comparison, so only the Totals array itself is bold and tinted.
            bool tot = row == r.Totals;
            // k counts only data rows and is read before incrementing: the first row is white, the
            // second shaded, and so on.
            var tr = new TableRow { Background = tot ? new SolidColorBrush(Color.FromRgb(227, 235, 255)) : (k++ % 2 == 1 ? new SolidColorBrush(Color.FromRgb(245, 247, 252)) : Brushes.White) };
            for (int i = 0; i < r.Columns.Count; i++)
            {
                // Short rows are padded with empty cells; Numeric needs an entry for every column.
                object v = i < row.Length ? row[i] : "";
                // Formattable non-string values in numeric columns go through FormatNum; anything
                // else, strings included, goes through Loc.Cell.
                var para = new Paragraph(new Run(r.Numeric[i] && v is IFormattable && v is not string ? FormatNum(v) : Loc.Cell(v)))
                { Margin = new Thickness(5, 3, 5, 3), FontWeight = tot ? FontWeights.Bold : FontWeights.Normal };
                if (r.Numeric[i]) para.TextAlignment = TextAlignment.Right;
                tr.Cells.Add(new TableCell(para) { BorderBrush = Brushes.Gainsboro, BorderThickness = new Thickness(0, 0, 0, 0.5) });
            }
            rg.Rows.Add(tr);
        }
        doc.Blocks.Add(tbl);

        doc.Blocks.Add(new Paragraph(new Run("Sample Grocery — www.grocery.example"))
        { FontSize = 8.5, Foreground = Brushes.Gray, Margin = new Thickness(0, 14, 0, 0), TextAlignment = TextAlignment.Center });
        return doc;
    }

    /// <summary>
    /// Invariant culture gives comma grouping and a dot: 1234.0 → "1,234", 1234.5678 → "1,234.568"
    /// (at most three decimals, rounded). Other types such as decimal use their own ToString, and
    /// null gives "".
    /// </summary>
    public static string FormatNum(object v) => v switch
    {
        double d => (d % 1 == 0 ? d.ToString("#,0", CultureInfo.InvariantCulture) : d.ToString("#,0.###", CultureInfo.InvariantCulture)),
        long l => l.ToString("#,0", CultureInfo.InvariantCulture),
        int i => i.ToString("#,0", CultureInfo.InvariantCulture),
        _ => v?.ToString() ?? ""
    };

    public static void Print(ReportTable r)
    {
        var pd = new PrintDialog();
        // Cancelling returns before any document is built.
        if (pd.ShowDialog() != true) return;
        var doc = Build(r);
        // The printer's printable area replaces the A4 size set in Build.
        doc.PageWidth = pd.PrintableAreaWidth; doc.PageHeight = pd.PrintableAreaHeight;
        pd.PrintDocument(((System.Windows.Documents.IDocumentPaginatorSource)doc).DocumentPaginator, Loc.T(r.TitleKey));
    }

    /// <summary>Renders each page of the flow doc to a JPEG image and writes them as A4 PDF pages.</summary>
    public static void ExportPdf(ReportTable r, string path)
    {
        var paginator = ((IDocumentPaginatorSource)Build(r)).DocumentPaginator;
        paginator.PageSize = new Size(794, 1123);
        // Pagination is forced so PageCount is complete before the loop.
        paginator.ComputePageCount();
        var pages = new List<(byte[], int, int)>();
        for (int i = 0; i < paginator.PageCount; i++)
        {
            var page = paginator.GetPage(i);
            // 1588 × 2246 pixels at 192 per inch renders the 794 × 1123 unit page at twice
            // 96-per-inch resolution.
            var bmp = new RenderTargetBitmap(1588, 2246, 192, 192, PixelFormats.Pbgra32);
            var bg = new DrawingVisual();
            // White is painted first because the bitmap starts transparent and JPEG keeps no
            // alpha.
            using (var dc = bg.RenderOpen())
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, 794, 1123));
            bmp.Render(bg);
            bmp.Render(page.Visual);
            var enc = new JpegBitmapEncoder { QualityLevel = 88 };
            enc.Frames.Add(BitmapFrame.Create(bmp));
            using var ms = new MemoryStream();
            enc.Save(ms);
            pages.Add((ms.ToArray(), bmp.PixelWidth, bmp.PixelHeight));
        }
        // 595.28 × 841.89 points is A4, so each image fills one A4 PDF page.
        PdfWriter.WriteJpegPages(path, pages, 595.28, 841.89);
    }

    /// <summary>Excel export: localized text cells, numbers kept as values, RTL sheet for non-English.</summary>
    public static void ExportExcel(ReportTable r, string path)
    {
        var rows = ((IEnumerable<object[]>)r.Rows)
            .Select(row => row.Select(v => v is string s ? (object)Loc.Cell(s) : v).ToArray()).ToList();
        if (r.Totals != null) rows.Add(r.Totals.Select(v => v is string s ? (object)Loc.Cell(s) : v).ToArray());
        MiniXlsx.Write(path, Loc.T(r.TitleKey), r.Columns.Select(c => Loc.T(c)).ToList(), rows, Loc.I.Lang != "en");
    }
}
