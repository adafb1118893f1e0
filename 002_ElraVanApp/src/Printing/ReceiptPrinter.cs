/*
 * Builds a receipt for one sale as a fixed-width WPF element, then prints it or shows it in a
 * preview window. Build reads the sale, its items, settings and the customer balance. It stacks
 * logo, text lines, label/value rows, separators and a barcode into one StackPanel and returns
 * what PrintUtil.Measure gives back. TryPrint prints to the configured printer and falls back to
 * Preview when no printer is set, or when printing throws after the receipt was built.
 * Sales.MarkPrinted runs only after a PrintVisual call returns without throwing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ElraVan.Core;
using ElraVan.Core.Services;
namespace ElraVan.App.Printing;
public static class ReceiptPrinter
{
    // عرض ورق الإيصال (بالبكسل ~96dpi) من الإعداد.
    public static double PaperWidth => Settings.Get("paper_width", "80") == "58" ? 190 : 280;public static FrameworkElement Build(long saleId, bool copy)
    {
        // If Sales.Get returns null, the first member access on sale throws, and TryPrint's catch
        // reports it.
        var sale = Sales.Get(saleId)!;
        var items = Sales.Items(saleId);
        double W = PaperWidth;
        bool narrow = W < 200;
        double fs = narrow ? 10 : 11.5;
        var root = new StackPanel { Width = W, Background = Brushes.White, FlowDirection = Loc.I.Flow };
        // These are inherited defaults for descendants. TextLine sets its own size and colour, so
        // children mainly inherit the font family from here.
        TextElement.SetForeground(root, Brushes.Black);TextElement.SetFontFamily(root, App.UiFont);TextElement.SetFontSize(root, fs);

        // An uploaded market logo is capped at 70% of the width and 90 px high. Without one, the
        // bundled image is stretched to 78% of the width.
        if (Settings.GetBool("receipt_logo", true)) root.Children.Add(Brand.MarketLogo != null
            ? new Image { Source = Brand.MarketLogo, MaxWidth = W * 0.7, MaxHeight = 90, Stretch = System.Windows.Media.Stretch.Uniform, Margin = new Thickness(0, 0, 0, 6) }
            : new Image { Source = PrintUtil.Img("logo-receipt.png"), Width = W * 0.78, Margin = new Thickness(0, 0, 0, 6) });
        root.Children.Add(TextLine(Settings.Get("market_name", ""), fs + 4, true, TextAlignment.Center));
        var maddr = Settings.Get("market_address", "");
        if (!string.IsNullOrWhiteSpace(maddr)) root.Children.Add(TextLine(maddr, 0, false, TextAlignment.Center));
        var mphone = Settings.Get("market_phone", "");
        // The phone line is forced left-to-right so digits and symbols keep their order inside a
        // right-to-left layout.
        if (!string.IsNullOrWhiteSpace(mphone)) { var _p = TextLine(mphone, 0, false, TextAlignment.Center); _p.FlowDirection = System.Windows.FlowDirection.LeftToRight; root.Children.Add(_p); }
        if (copy) root.Children.Add(TextLine("— " + Loc.T("rcpt.copy") + " —", fs + 1, true, TextAlignment.Center));

        root.Children.Add(Line());
        root.Children.Add(Row(Loc.T("rcpt.invoice"), sale.InvoiceNo, true));
        root.Children.Add(Row(Loc.T("col.date"), Clock.Parse(sale.CreatedAt).ToString("yyyy-MM-dd HH:mm")));
        root.Children.Add(Row(Loc.T("rcpt.cashier"), sale.Username ?? ""));
        if (!string.IsNullOrEmpty(sale.CustomerName)) root.Children.Add(Row(Loc.T("col.customer"), sale.CustomerName));
        root.Children.Add(Line());
        foreach (var it in items)
        {
            root.Children.Add(TextLine(it.Name, 0, true, TextAlignment.Left));
            // The left side shows quantity text, "×" and unit price, with the line discount in
            // parentheses only when it is positive. The right side is the item total.
            root.Children.Add(Row(it.QtyText + " × " + Fmt.Money(it.UnitPrice) + (it.Discount > 0 ? "  (-" + Fmt.Money(it.Discount) + ")" : ""), Fmt.Money(it.Total)));
        }
        root.Children.Add(Line());
        root.Children.Add(Row(Loc.T("pos.subtotal"), Fmt.Money(sale.Subtotal)));
        if (sale.Discount > 0) root.Children.Add(Row(Loc.T("pos.discount"), "-" + Fmt.Money(sale.Discount)));
        root.Children.Add(Row(Loc.T("pos.total"), Fmt.MoneyC(sale.Total), true, fs + 5));
        root.Children.Add(Line());
        // The cash-received row shows Tendered whenever either the cash amount or the tendered
        // amount is positive.
        if (sale.CashAmount > 0 || sale.Tendered > 0) root.Children.Add(Row(Loc.T("pay.cash_received"), Fmt.Money(sale.Tendered)));
        if (sale.ChangeAmount > 0) root.Children.Add(Row(Loc.T("pay.change"), Fmt.Money(sale.ChangeAmount)));
        if (sale.CardAmount > 0) root.Children.Add(Row(Loc.T("pay.card"), Fmt.Money(sale.CardAmount)));
        if (sale.CreditAmount > 0)
        {
            root.Children.Add(Row(Loc.T("pay.credit"), Fmt.Money(sale.CreditAmount)));
            // The balance is read from Customers when the receipt is built, so a reprint shows the
            // current balance. It is 0 when the sale has no customer or the customer is not found.
            long bal = sale.CustomerId.HasValue ? Customers.Get(sale.CustomerId.Value)?.Balance ?? 0 : 0;
            root.Children.Add(Row(Loc.T("rcpt.balance"), Fmt.Money(bal), true));
        }
        if (sale.ReturnedTotal > 0) root.Children.Add(Row(Loc.T("col.returns"), "-" + Fmt.Money(sale.ReturnedTotal)));

        // باركود الفاتورة ثم النص تحته
        var bc = PrintUtil.Barcode(sale.InvoiceNo, 34, narrow ? 1.0 : 1.2);
        bc.HorizontalAlignment = HorizontalAlignment.Center;
        bc.Margin = new Thickness(0, 8, 0, 2);
        root.Children.Add(bc);
        var bcTxt = TextLine(sale.InvoiceNo, fs - 1, false, TextAlignment.Center);
        // The invoice number under the barcode stays left-to-right, like the phone line.
        bcTxt.FlowDirection = System.Windows.FlowDirection.LeftToRight;
        root.Children.Add(bcTxt);
        var footer = Settings.Get("receipt_footer", "");
        if (!string.IsNullOrWhiteSpace(footer)) { root.Children.Add(Line()); root.Children.Add(TextLine(footer, 0, true, TextAlignment.Center)); }
        var brand = TextLine("ElraVan POS", fs - 2.5, false, TextAlignment.Center); brand.Opacity = 0.6;
        brand.Margin = new Thickness(0, 6, 0, 10);
        root.Children.Add(brand);
        // Callers print or display the element returned here for width W.
        return PrintUtil.Measure(root, W);

        // Static local function: the separator uses no captured state.
        static UIElement Line() => new Border { BorderBrush = Brushes.Black, BorderThickness = new Thickness(0, 0, 0, 1), Margin = new Thickness(0, 5, 0, 5), Opacity = 0.6 };

        // A size of 0 falls back to the captured fs, so callers pass 0 for the base font size.
        TextBlock TextLine(string s, double size = 0, bool bold = false, TextAlignment a = TextAlignment.Center) => new TextBlock
        {
            Text = s,
            FontSize = size > 0 ? size : fs,
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            TextAlignment = a,
            TextWrapping = TextWrapping.Wrap,
            Foreground = Brushes.Black
        };

        // The value is added first and docked right, so it keeps its natural width. The label,
        // added last, fills the remaining space because DockPanel's last child fills by default.
        // The value is forced left-to-right so amounts read correctly in right-to-left layouts.
        UIElement Row(string label, string value, bool bold = false, double size = 0)
        {
            var row = new DockPanel { Margin = new Thickness(0, 1, 0, 1) };
            var v = TextLine(value, size, bold, TextAlignment.Right);
            v.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            DockPanel.SetDock(v, Dock.Right);
            row.Children.Add(v);
            row.Children.Add(TextLine(label, size, bold, TextAlignment.Left));
            return row;
        }
    }

    public static void TryPrint(long saleId, bool copy)
    {
        FrameworkElement? doc = null;
        try
        {
            string printer = Settings.Get("printer", "");
            // Build runs before the printer check, so a receipt that cannot be built fails here
            // even when no printer is configured.
            doc = Build(saleId, copy);
            if (string.IsNullOrWhiteSpace(printer)) { Preview(saleId, copy); return; }
            PrintUtil.DialogFor(printer).PrintVisual(doc, "Receipt");
            Sales.MarkPrinted(saleId);
        }
        catch (Exception ex)
        {
            Log.Error("receipt print", ex);
            Ui.Error(Loc.T("print.failed") + "\n" + ex.Message);
            // After a print failure the preview still lets the user pick a printer by hand; a
            // receipt that could not be built has no preview.
            if (doc != null) Preview(saleId, copy);
        }
    }

    public static void Preview(long saleId, bool copy)
    {
        var doc = Build(saleId, copy);
        var w = new SdWindow { Title = Loc.T("rcpt.preview"), Width = PaperWidth + 120, Height = 760, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = SdWindow.ActiveOwner() };
        var paper = new Border { Child = doc, Background = Brushes.White, Padding = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Center, CornerRadius = new CornerRadius(6) };
        var printBtn = new Button { Content = Loc.T("btn.print"), Style = (Style)Application.Current.FindResource("Primary"), Margin = new Thickness(0, 12, 0, 0) };
        // This prints a freshly built receipt, not the one shown in the preview. The sale is
        // marked and the window closed only if the dialog is confirmed; cancelling leaves the
        // preview open.
        printBtn.Click += (_, _) => { var pd = new System.Windows.Controls.PrintDialog(); if (pd.ShowDialog() == true) { pd.PrintVisual(Build(saleId, copy), "Receipt"); Sales.MarkPrinted(saleId); w.Close(); } };
        var dock = new DockPanel { Margin = new Thickness(20) };
        // The button is docked and added before the ScrollViewer, so the viewer, as the last
        // child, fills the rest.
        DockPanel.SetDock(printBtn, Dock.Bottom); dock.Children.Add(printBtn);
        dock.Children.Add(new ScrollViewer { Content = paper });
        w.Content = dock;
        // ShowDialog blocks until the preview closes, so TryPrint's fallback returns only after
        // that.
        w.ShowDialog();
    }
}
