/*
 * Prints price labels. Each item yields one fixed page per copy, sized from the label width and
 * height settings in millimetres. A page shows the product name, the price and, when a code is
 * given, a barcode with its text. All pages go into one FixedDocument, sent to the configured
 * label printer or to one picked in a dialog.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Printing;

public static class LabelPrinter
{
    public static void Print(IEnumerable<(Product product, string code, int count)> items)
    {
        // WPF units are 1/96 inch, so one millimetre is 96/25.4 ≈ 3.78 units; the default 40 × 30
        // mm label becomes about 151 × 113 units.
        const double MM = 96.0 / 25.4;
        double w = Settings.GetLong("label_width_mm", 40) * MM;
        double h = Settings.GetLong("label_height_mm", 30) * MM;
        var doc = new FixedDocument();
        doc.DocumentPaginator.PageSize = new Size(w, h);
        // A count of zero or less adds no pages for that item.
        foreach (var (p, code, n) in items)
            for (int i = 0; i < n; i++)
            {
                var page = new FixedPage { Width = w, Height = h, Background = Brushes.White };
                var panel = new StackPanel { Width = w, Height = h, FlowDirection = Loc.I.Flow };
                TextElement.SetFontFamily(panel, App.UiFont);
                panel.Children.Add(new TextBlock { Text = p.Name, FontSize = 9, FontWeight = FontWeights.SemiBold, TextAlignment = TextAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(3, 2, 3, 0), Foreground = Brushes.Black });
                // The price stays left-to-right even in a right-to-left panel, so its digits and
                // symbol aren't reordered.
                panel.Children.Add(new TextBlock { Text = Fmt.MoneyC(p.Price), FontSize = 12, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center, Foreground = Brushes.Black, FlowDirection = FlowDirection.LeftToRight });
                if (!string.IsNullOrEmpty(code))
                {
                    // The summed encoded widths give the barcode's total width. The scale fits
                    // that into the label width less 12 units, but never drops below 0.8, so a
                    // long code can exceed a narrow label. Example: w ≈ 151 and a sum of 100 give
                    // (151 − 12) / 100 ≈ 1.39.
                    double barW = Code128.Encode(code).Sum();
                    var canvas = PrintUtil.Barcode(code, h * 0.32, System.Math.Max(0.8, (w - 12) / barW));
                    canvas.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    canvas.Margin = new Thickness(0, 2, 0, 0);
                    panel.Children.Add(canvas);
                    panel.Children.Add(new TextBlock { Text = code, FontSize = 7.5, TextAlignment = TextAlignment.Center, Foreground = Brushes.Black, FlowDirection = FlowDirection.LeftToRight });
                }
                page.Children.Add(panel);
                var pc = new PageContent(); ((System.Windows.Markup.IAddChild)pc).AddChild(page);
                doc.Pages.Add(pc);
            }
        // Empty input returns here, so no dialog opens and no job starts.
        if (doc.Pages.Count == 0) return;
        var pd = PrintUtil.DialogFor(Settings.Get("label_printer", ""));
        // With a configured label printer, print directly; otherwise let the user pick one.
        if (!string.IsNullOrWhiteSpace(Settings.Get("label_printer", "")) || pd.ShowDialog() == true)
            pd.PrintDocument(doc.DocumentPaginator, "Labels");
    }
}
