/*
 * Lists sales for a date range and search text, shows the selected sale's details, and offers
 * reprint, preview, void and return actions. Load_Click fills the grid and summary line, and users
 * without REPORTS permission see only their own sales. Selecting a row re-reads the sale and
 * rebuilds its totals with Line. A successful void or return reloads the list and refreshes the
 * main window's shift.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ElraVan.App.Printing;
using ElraVan.App.Views;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Pages
{
    public partial class SalesPage : UserControl, ElraVan.App.Views.IPage
    {
        public SalesPage()
        {
            InitializeComponent();
            From.SelectedDate = To.SelectedDate = DateTime.Today;
            // Showing the button is only the first check: Return_Click still asks
            // Supervisor.Allow("RETURNS") before opening the dialog.
            ReturnBtn.Visibility = Session.Can("RETURNS") || Session.Can("POS") ? Visibility.Visible : Visibility.Collapsed;
            // A null Session.User hides the button, as does any role other than OWNER.
            VoidBtn.Visibility = Session.User?.Role == "OWNER" ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Load_Click ignores its sender and event arguments, so passing nulls is enough to reload
        /// on show.
        /// </summary>
        public void OnShown() => Load_Click(null, null);

        void Load_Click(object s, RoutedEventArgs e)
        {
            // Either date picker left empty falls back to today.
            var list = Sales.Search(From.SelectedDate ?? DateTime.Today, To.SelectedDate ?? DateTime.Today, SearchBox.Text);
            if (!Session.Can("REPORTS")) list = list.Where(x => x.UserId == Session.UserId).ToList();   // موظف: فواتيره فقط
            Grid.ItemsSource = list;
            SumText.Text = Loc.T("sales.summary", list.Count, Fmt.MoneyC(list.Sum(x => x.Total)), Fmt.MoneyC(list.Sum(x => x.ReturnedTotal)));
        }

        void Grid_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // When the selection is cleared, for example by a reload, the buttons are disabled but
            // the previous detail text stays.
            if (Grid.SelectedItem is not Sale x) { DetailButtons.IsEnabled = false; return; }
            // The sale is fetched again by id, so the detail panel uses Sales.Get and not the
            // search row.
            x = Sales.Get(x.Id);
            DetailTitle.Text = x.InvoiceNo;
            DetailSub.Text = $"{x.CreatedAt}  ·  {x.Username}{(string.IsNullOrEmpty(x.CustomerName) ? "" : "  ·  " + x.CustomerName)}" + (x.PrintCount > 0 ? $"  ·  {Loc.T("sales.printed", x.PrintCount)}" : "");
            Items.ItemsSource = Sales.Items(x.Id);

            // Clearing first stops rows from piling up across selections.
            Totals.Children.Clear();
            Line("pos.subtotal", x.Subtotal);
            Line("pos.discount", x.Discount);
            Line("pos.total", x.Total, true);
            Line("pay.CASH", x.CashAmount);
            Line("pay.CARD", x.CardAmount);
            Line("pay.CREDIT", x.CreditAmount);
            Line("col.returns", x.ReturnedTotal);
            DetailButtons.IsEnabled = true;
        }

        /// <summary>
        /// Current reads the grid row, not the re-fetched sale shown in the details.
        /// </summary>
        Sale? Current => Grid.SelectedItem as Sale;
        void Reprint_Click(object s, RoutedEventArgs e) { if (Current != null) { ReceiptPrinter.TryPrint(Current.Id, copy: true); Audit.Write("sale.reprint", Current.InvoiceNo); } }
        void Preview_Click(object s, RoutedEventArgs e) { if (Current != null) ReceiptPrinter.Preview(Current.Id, copy: true); }

        void Void_Click(object s, RoutedEventArgs e)
        {
            if (Current == null) return;
            var f = new FormDialog(Loc.T("ceo.void_sale") + " — " + Current.InvoiceNo, 440).Text("why", Loc.T("ceo.reason"), "", required: true);
            // The void goes ahead only if the reason dialog is accepted and the danger
            // confirmation is also accepted.
            if (!f.Ask() || !Ui.Confirm(Loc.T("ceo.void_confirm", Current.InvoiceNo), danger: true)) return;
            // The reload, toast and shift refresh happen only when Ui.Run reports success.
            if (Ui.Run(() => OwnerTools.VoidSale(Current.Id, f.S("why")))) { Load_Click(null, null); Ui.Toast(Loc.T("ceo.voided")); (Window.GetWindow(this) as MainWindow)?.RefreshShift(); }
        }

        void Return_Click(object s, RoutedEventArgs e)
        {
            if (Current == null || !Supervisor.Allow("RETURNS")) return;
            var full = Sales.Get(Current.Id);
            if (new ReturnDialog(full) { Owner = Window.GetWindow(this) }.ShowDialog() == true) { Load_Click(null, null); (Window.GetWindow(this) as MainWindow)?.RefreshShift(); }
        }

        void Line(string k, long v, bool bold = false)
        {
            // Zero amounts are skipped except for the bold total: a discount of 0 adds no row, but
            // a total of 0 is still shown.
            if (v == 0 && !bold) return;
            var dp = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            var val = new TextBlock { Text = Fmt.Money(v), FontWeight = bold ? FontWeights.Bold : FontWeights.Normal, FontSize = bold ? 17 : 14, FlowDirection = System.Windows.FlowDirection.LeftToRight };
            // The amount is docked right and added before the label, so the label, as the last
            // child, fills the remaining space.
            DockPanel.SetDock(val, Dock.Right);
            dp.Children.Add(val);
            dp.Children.Add(new TextBlock { Text = Loc.T(k), Foreground = (Brush)FindResource("Muted") });
            Totals.Children.Add(dp);
        }
    }
}
