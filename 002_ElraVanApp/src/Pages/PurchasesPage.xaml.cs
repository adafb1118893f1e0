/*
 * Lists purchases between two dates, shows the items of the selected one, and opens editors for
 * new purchases and returns plus an owner-only void. After any change that succeeds, the list is
 * reloaded and the main window's shift display is refreshed.
 */
using System.Windows;
using ElraVan.App.Views;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Pages;

public partial class PurchasesPage : IPage
{
    public PurchasesPage()
    {
        InitializeComponent();
        // The default range covers the last 30 days up to today.
        From.SelectedDate = DateTime.Today.AddDays(-30);
        To.SelectedDate = DateTime.Today;
        // Only the "OWNER" role sees the void button.
        VoidBtn.Visibility = Session.User?.Role == "OWNER" ? Visibility.Visible : Visibility.Collapsed;
    }

    public void OnShown() => Load_Click(null, null);

    /// <summary>
    /// A cleared date picker falls back to today for that bound.
    /// </summary>
    private void Load_Click(object s, System.Windows.RoutedEventArgs e) =>
        Grid.ItemsSource = Purchases.List(From.SelectedDate ?? DateTime.Today, To.SelectedDate ?? DateTime.Today);

    private void Grid_SelectionChanged(object s, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // When nothing is selected, for example after a reload, the detail pane keeps its previous
        // content.
        if (Grid.SelectedItem is not Purchase p) return;
        DetailTitle.Text = p.PurchaseNo + " — " + p.SupplierName;
        Items.ItemsSource = Purchases.Items(p.Id);
    }

    private void Void_Click(object s, System.Windows.RoutedEventArgs e)
    {
        if (Grid.SelectedItem is not Purchase p) return;
        var f = new FormDialog(Loc.T("ceo.void_purchase") + " — " + p.PurchaseNo, 440).Text("why", Loc.T("ceo.reason"));
        // Voiding needs both the reason form and a danger confirmation; cancelling either one
        // stops it.
        if (!f.Ask() || !Ui.Confirm(Loc.T("ceo.void_confirm", p.PurchaseNo), danger: true)) return;
        // The reason text from field "why" is sent with the void.
        if (Ui.Run(() => OwnerTools.VoidPurchase(p.Id, f.S("why"))))
        {
            Load_Click(null, null);
            Ui.Toast(Loc.T("ceo.voided"), ok: true);
            (System.Windows.Window.GetWindow(this) as MainWindow)?.RefreshShift();
        }
    }

    private void New_Click(object s, System.Windows.RoutedEventArgs e)
    {
        // The same editor serves purchases and returns, chosen by the mode string; the list and
        // shift refresh only when it returns true.
        if (new PurchaseEditor("PURCHASE") { Owner = System.Windows.Window.GetWindow(this) }.ShowDialog() == true)
        { Load_Click(null, null); (System.Windows.Window.GetWindow(this) as MainWindow)?.RefreshShift(); }
    }

    private void Return_Click(object s, System.Windows.RoutedEventArgs e)
    {
        if (new PurchaseEditor("RETURN") { Owner = System.Windows.Window.GetWindow(this) }.ShowDialog() == true)
        { Load_Click(null, null); (System.Windows.Window.GetWindow(this) as MainWindow)?.RefreshShift(); }
    }
}
