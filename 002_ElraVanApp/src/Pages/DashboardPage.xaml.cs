/*
 * Fills the dashboard each time the page is shown, from one Reports.Dashboard snapshot: summary
 * cards, stock and expiry alerts, a 14-entry sales bar chart, today's top items, recent sales and
 * quick-navigation tiles. Every panel is cleared or has its ItemsSource replaced first, so showing
 * the page again rebuilds it instead of adding duplicates. Cost figures, clickable alerts and each
 * tile depend on Session.Can permission checks. Alerts and tiles navigate through the hosting
 * MainWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElraVan.App.Views;
using ElraVan.Core;
using ElraVan.Core.Services;

namespace ElraVan.App.Pages;

public partial class DashboardPage : UserControl, IPage
{
    public DashboardPage() => InitializeComponent();

    public void OnShown()
    {
        var d = Reports.Dashboard();
        var cost = Session.Can("VIEW_COST");

        Kpis.Children.Clear();
        Kpis.Children.Add(Kpi("\uE8C7", Loc.T("dash.today_sales"), Fmt.MoneyC(d.Today.NetAfterReturns), Loc.T("dash.invoices", d.Today.Count), "Accent"));
        // Profit and margin appear only with VIEW_COST; otherwise this slot shows today's invoice
        // count. The margin is guarded against a zero or negative Net, e.g. GrossProfit 250 over
        // Net 1000 gives "25.0", while Net 0 gives "0".
        if (cost)
            Kpis.Children.Add(Kpi("\uE9D2", Loc.T("dash.today_profit"), Fmt.MoneyC((long)Math.Round(d.Today.GrossProfit)), Loc.T("dash.margin", d.Today.Net > 0 ? (d.Today.GrossProfit * 100 / d.Today.Net).ToString("0.0") : "0"), "Success"));
        else
            Kpis.Children.Add(Kpi("\uE73E", Loc.T("dash.invoices_today"), d.Today.Count.ToString(), "", "Success"));
        Kpis.Children.Add(Kpi("\uE787", Loc.T("dash.month_sales"), Fmt.MoneyC(d.Month.NetAfterReturns), Loc.T("dash.invoices", d.Month.Count), "Purple"));
        Kpis.Children.Add(Kpi("\uE719", Loc.T("dash.products"), d.ProductCount.ToString("#,0"), Loc.T("dash.debts", Fmt.Money(d.CustomerDebt)), "Cyan"));

        Alerts.Children.Clear();
        // Alerts appear in a fixed order. Expired and expiring stock both open the inventory with
        // the same "expiring" filter.
        if (d.OutOfStock > 0) Alerts.Children.Add(Alert("\uE7BA", Loc.T("dash.out_of_stock", d.OutOfStock), "Danger", "out"));
        if (d.LowStock > 0) Alerts.Children.Add(Alert("\uE7BA", Loc.T("dash.low_stock", d.LowStock), "Warning", "low"));
        if (d.Expired > 0) Alerts.Children.Add(Alert("\uE823", Loc.T("dash.expired", d.Expired), "Danger", "expiring"));
        if (d.Expiring > 0) Alerts.Children.Add(Alert("\uE823", Loc.T("dash.expiring", d.Expiring), "Warning", "expiring"));
        // Only when no other alert was added does a success alert appear. Its null filter leaves
        // it unclickable.
        if (Alerts.Children.Count == 0) Alerts.Children.Add(Alert("\uE73E", Loc.T("dash.all_good"), "Success", null));

        // The floor of 1 keeps the scale division valid when every total is zero.
        var max = Math.Max(1, d.Last14.Max(x => x.Total));
        var accent = (System.Windows.Media.Brush)FindResource("BrandGradient");
        var soft = (System.Windows.Media.Brush)FindResource("AccentSoft");
        // Bar height is 6 + 190 × total / max, so bars range from 6 to 196 pixels, e.g. 500
        // against a max of 1000 gives 101. The final entry uses the brand gradient, other days
        // with sales use Accent and empty days use the soft brush.
        Chart.ItemsSource = d.Last14.Select((x, i) => new
        {
            H = 6 + 190.0 * x.Total / max,
            Label = Clock.Parse(x.Day + " 00:00:00").ToString("dd/MM"),
            Tip = $"{x.Day}: {Fmt.MoneyC(x.Total)}",
            Fill = i == d.Last14.Count - 1 ? accent : (x.Total > 0 ? (System.Windows.Media.Brush)FindResource("Accent") : soft)
        }).ToList();
        ChartTotal.Text = Fmt.MoneyC(d.Last14.Sum(x => x.Total));

        TopList.ItemsSource = d.TopToday.Select((x, i) => new
        {
            Rank = i + 1,
            Name = x.Name,
            Qty = Loc.T("col.qty") + ": " + x.Qty.ToString("0.###"),
            Total = Fmt.Money(x.Total)
        }).ToList();
        // A placeholder replaces the list when there are no top items.
        TopEmpty.Visibility = d.TopToday.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        Recent.ItemsSource = d.RecentSales;

        Quick.Children.Clear();
        // Tile skips itself when the user lacks the permission given as the last argument.
        Tile("\uE7BF", "nav.pos", "pos", "POS");
        Tile("\uE719", "nav.products", "products", "PRODUCTS");
        Tile("\uE8B7", "nav.purchases", "purchases", "PURCHASES");
        Tile("\uE9D2", "nav.reports", "reports", "REPORTS");
        Tile("\uE8C7", "nav.cash", "cash", "CASH");
        Tile("\uE74E", "nav.backup", "backup", "BACKUP");
    }

    /// <summary>
    /// Builds one summary card: an icon box docked left, then title, large value and an optional
    /// subline. Colors are applied with SetResourceReference, so they follow later changes to those
    /// resources.
    /// </summary>
    private Border Kpi(string glyph, string title, string value, string sub, string color)
    {
        var card = new Border
        {
            Style = (Style)FindResource("Card"),
            Margin = new Thickness(6, 0, 6, 0),
            Padding = new Thickness(18, 16, 18, 16)
        };
        var dock = new DockPanel();
        var iconBox = new Border
        {
            Width = 42, Height = 42, CornerRadius = new CornerRadius(12),
            Margin = new Thickness(0, 0, 14, 0), VerticalAlignment = VerticalAlignment.Top
        };
        iconBox.SetResourceReference(Border.BackgroundProperty, "AccentSoft");
        var icon = Ui.Icon(glyph, 19);
        icon.HorizontalAlignment = HorizontalAlignment.Center;
        icon.SetResourceReference(TextBlock.ForegroundProperty, color);
        iconBox.Child = icon;
        DockPanel.SetDock(iconBox, Dock.Left);
        dock.Children.Add(iconBox);
        var text = new StackPanel();
        text.Children.Add(new TextBlock { Text = title, Style = (Style)FindResource("Label") });
        // The value is always laid out left to right so numbers and currency keep their order, but
        // is aligned right when the UI runs right to left.
        text.Children.Add(new TextBlock
        {
            Text = value,
            FontSize = 22, FontWeight = FontWeights.Bold,
            FlowDirection = FlowDirection.LeftToRight,
            HorizontalAlignment = Loc.I.Flow == FlowDirection.RightToLeft ? HorizontalAlignment.Right : HorizontalAlignment.Left
        });
        // An empty sub string leaves the subline out entirely.
        if (!string.IsNullOrEmpty(sub))
            text.Children.Add(new TextBlock { Text = sub, Style = (Style)FindResource("MutedText"), FontSize = 12, Margin = new Thickness(0, 2, 0, 0) });
        dock.Children.Add(text);
        card.Child = dock;
        return card;
    }

    /// <summary>
    /// The background resource key is the color name plus "Soft", e.g. "Danger" becomes
    /// "DangerSoft".
    /// </summary>
    private Border Alert(string glyph, string text, string color, string? filter)
    {
        var b = new Border
        {
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(14, 9, 14, 9),
            Margin = new Thickness(0, 0, 10, 0),
            Cursor = filter != null ? Cursors.Hand : null
        };
        b.SetResourceReference(Border.BackgroundProperty, color + "Soft");
        var stack = new StackPanel { Orientation = Orientation.Horizontal };
        var icon = Ui.Icon(glyph, 15);
        icon.SetResourceReference(TextBlock.ForegroundProperty, color);
        icon.Margin = new Thickness(0, 0, 8, 0);
        var tb = new TextBlock { Text = text, FontWeight = FontWeights.SemiBold };
        tb.SetResourceReference(TextBlock.ForegroundProperty, color);
        stack.Children.Add(icon);
        stack.Children.Add(tb);
        b.Child = stack;
        // A click handler is attached only when there is a filter and the user has INVENTORY
        // permission.
        if (filter != null && Session.Can("INVENTORY"))
            b.MouseLeftButtonUp += (_, _) =>
            {
                // The static filter is set before navigating, so the inventory page can read it
                // when it opens.
                InventoryPage.StartFilter = filter;
                (Window.GetWindow(this) as MainWindow)?.Navigate("inventory");
            };
        return b;
    }

    private void Tile(string glyph, string key, string nav, string? perm)
    {
        if (perm != null && !Session.Can(perm)) return;
        var tile = new Button
        {
            Content = Ui.IconText(glyph, Loc.T(key)),
            Margin = new Thickness(4),
            MinHeight = 54,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        tile.Click += (_, _) => (Window.GetWindow(this) as MainWindow)?.Navigate(nav);
        Quick.Children.Add(tile);
    }
}
