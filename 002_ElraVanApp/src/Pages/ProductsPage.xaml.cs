/*
 * Shows a product grid filtered by search text, category and an inactive checkbox, and opens
 * dialogs to add, edit, delete, import, export, print labels and manage categories. Filter edits
 * restart a 250 ms timer, and its single tick runs Load, so a burst of typing causes one search.
 * OnShown has to run before filters do anything: it fills the category box and sets _ready, and
 * Filter_Changed ignores events until then. Each dialog that reports success is followed by Load,
 * plus LoadCategories where categories may have changed, so the grid shows the saved data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElraVan.App.Views;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Pages;

public partial class ProductsPage : IPage
{
    /// <summary>
    /// Stays false until OnShown has filled the category box, so selection events raised while
    /// CatBox is being populated don't start a search.
    /// </summary>
    private bool _ready;
    /// <summary>
    /// Debounce timer: every filter change restarts it, so it only ticks after 250 ms pass with no
    /// further change.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _t = new()
    { Interval = TimeSpan.FromMilliseconds(250) };

    public ProductsPage()
    {
        InitializeComponent();
        // Cost column appears only for sessions with VIEW_COST; Export_Click checks the same
        // permission for the cost column.
        CostCol.Visibility = Session.Can("VIEW_COST") ? Visibility.Visible : Visibility.Collapsed;
        // Stops the timer before loading so it fires once per burst of changes instead of
        // repeating every 250 ms.
        _t.Tick += (_, _) => { _t.Stop(); Load(); };
    }

    public void OnShown()
    {
        LoadCategories();
        _ready = true;
        Load();
        SearchBox.Focus();
    }

    private void LoadCategories()
    {
        // Placeholder entry with Id 0 stands for all categories; Load turns any Id that isn't
        // above 0 into no category filter.
        var list = new List<Category> { new() { Id = 0, Name = Loc.T("prod.all_categories") } };
        list.AddRange(Products.Categories());
        CatBox.ItemsSource = list;
        CatBox.SelectedIndex = 0;
    }

    private void Load()
    {
        // A selected category with Id > 0 filters by that Id; the placeholder or no selection
        // gives null, e.g. placeholder Id 0 → cat = null.
        var cat = (CatBox.SelectedItem as Category)?.Id is > 0 and var c ? c : (long?)null;
        // At most 5000 rows are loaded; the count text reports how many came back.
        var rows = Products.Search(SearchBox.Text, cat, null, InactiveCheck.IsChecked == true, 5000);
        Grid.ItemsSource = rows;
        CountText.Text = Loc.T("prod.count", rows.Count);
    }

    private void Filter_Changed(object s, System.Windows.RoutedEventArgs e)
    {
        if (!_ready) return;
        // Stop then Start resets the interval, so the load waits 250 ms from this latest change.
        _t.Stop(); _t.Start();
    }

    private void Add_Click(object s, System.Windows.RoutedEventArgs e) => AddNew();

    /// <summary>
    /// Keeps reopening the dialog while AddAnother is set, so products can be entered one after
    /// another; a barcode passed in prefills only the first dialog. E.g. three saves and then a
    /// cancel give added = 3 and a toast ending " (3)".
    /// </summary>
    private void AddNew(string? barcode = null)
    {
        int added = 0;
        ProductDialog d;
        do
        {
            d = new ProductDialog(null, barcode) { Owner = System.Windows.Window.GetWindow(this) };
            if (d.ShowDialog() != true) break;
            added++;
            barcode = null;
        } while (d.AddAnother);
        // Reloads only if something was saved; the count suffix appears only when more than one
        // was added.
        if (added > 0) { Load(); Ui.Toast(Loc.T("msg.saved") + (added > 1 ? " (" + added + ")" : ""), ok: true); }
    }

    private void Search_KeyDown(object s, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        var txt = Fmt.NormalizeDigits(SearchBox.Text ?? "").Trim();
        // Text of at least 4 characters, all digits after normalizing and trimming, counts as a
        // barcode; anything else leaves Enter to normal handling.
        if (txt.Length < 4 || !txt.All(char.IsDigit)) return;
        e.Handled = true;
        var found = Products.FindByBarcode(txt);
        if (found != null)
        {
            // Opens the full record from Products.Get by Id, not the search result object.
            var d = new ProductDialog(Products.Get(found.Id)) { Owner = System.Windows.Window.GetWindow(this) };
            if (d.ShowDialog() == true) Load();
            return;
        }
        // Unknown barcode: after confirmation the search box is cleared and the add flow starts
        // with that barcode prefilled.
        if (Ui.Confirm(Loc.T("pos.not_found_add", txt))) { SearchBox.Text = ""; AddNew(txt); }
    }

    private void Edit_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Prefers the row the clicked button belongs to and falls back to the grid selection.
        var p = (sender as FrameworkElement)?.DataContext as Product ?? Grid.SelectedItem as Product;
        if (p == null) return;
        var d = new ProductDialog(Products.Get(p.Id)) { Owner = System.Windows.Window.GetWindow(this) };
        if (d.ShowDialog() == true) { Load(); Ui.Toast(Loc.T("msg.saved"), ok: true); }
    }

    private void Delete_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (((FrameworkElement)sender).DataContext is not Product p) return;
        if (!Ui.Confirm(Loc.T("prod.delete_confirm", p.Name), danger: true)) return;
        // Reloads and shows the toast only when Ui.Run returns true for the delete.
        if (Ui.Run(() => Products.Delete(p.Id))) { Load(); Ui.Toast(Loc.T("msg.deleted"), ok: true); }
    }

    private void Import_Click(object s, System.Windows.RoutedEventArgs e)
    {
        var d = new ImportDialog { Owner = System.Windows.Window.GetWindow(this) };
        // Import can add categories, so the category list is rebuilt (selection reset to all)
        // before the grid reloads.
        if (d.ShowDialog() == true) { LoadCategories(); Load(); }
    }

    private void Export_Click(object s, System.Windows.RoutedEventArgs e)
    {
        var path = Ui.SaveFile($"products-{DateTime.Now:yyyyMMdd}.xlsx", "Excel|*.xlsx");
        if (path == null) return;
        var cost = Session.Can("VIEW_COST");
        // Headers and row values are built in the same order, and cost is added to both only when
        // permitted, so the columns stay aligned.
        var heads = new List<string> { "name", "barcode", "sku", "category", "price" };
        if (cost) heads.Add("cost");
        heads.AddRange(["stock", "min", "unit", "weighted"]);
        // Exports every active product: empty text, no category filter, inactive excluded, up to
        // 100000 rows.
        var rows = Products.Search("", null, null, false, 100000).Select(p =>
        {
            var r = new List<object?> { p.Name, p.Barcode ?? "", p.Sku ?? "", p.CategoryName ?? "", p.Price };
            if (cost) r.Add(Math.Round(p.Cost, 2));
            // Stock and MinStock are divided by 1000, e.g. 2500 becomes 2.5; the weighted flag is
            // written as "1" or "0".
            r.AddRange([p.Stock / 1000d, p.MinStock / 1000d, p.UnitName ?? "", p.IsWeighted ? "1" : "0"]);
            return r.ToArray();
        });
        // Headers use the arabicHeaders option for any language other than "en".
        if (Ui.Run(() => MiniXlsx.Write(path, "Products", heads,
                rows, arabicHeaders: Loc.I.Lang != "en")))
        { Ui.Toast(Loc.T("msg.exported"), ok: true); Ui.OpenInExplorer(path); }
    }

    private void Labels_Click(object s, System.Windows.RoutedEventArgs e)
    {
        if (Grid.SelectedItem is not Product p) { Ui.Info(Loc.T("prod.select_first")); return; }
        var f = new FormDialog(Loc.T("prod.labels"), 400, Loc.T("btn.print"))
            .Note(p.Name).Number("n", Loc.T("prod.label_copies"), 1, true, false, true);
        if (!f.Ask()) return;
        // One print entry: the product, its barcode and the copy count from field "n".
        Ui.Run(() => Printing.LabelPrinter.Print([(p, p.Barcode, (int)f.D("n"))]));
    }

    private void Categories_Click(object s, System.Windows.RoutedEventArgs e)
    {
        var list = new System.Windows.Controls.ListBox { Height = 300, DisplayMemberPath = "Name" };
        // Called again after every successful add, rename or delete so the list shows current
        // categories.
        void Refresh() => list.ItemsSource = Products.Categories();
        Refresh();
        var add = new System.Windows.Controls.Button { Content = Ui.IconText("\uE710", Loc.T("btn.add")) };
        var ren = new System.Windows.Controls.Button { Content = Loc.T("btn.rename"), Margin = new System.Windows.Thickness(8, 0, 0, 0) };
        var del = new System.Windows.Controls.Button { Content = Loc.T("btn.delete"), Margin = new System.Windows.Thickness(8, 0, 0, 0), Style = (System.Windows.Style)FindResource("DangerBtn") };
        add.Click += (_, _) =>
        {
            var f = new FormDialog(Loc.T("prod.new_category"), 380).Text("n", Loc.T("col.name"));
            if (f.Ask() && Ui.Run(() => Products.SaveCategory(new Category { Name = f.S("n") }))) Refresh();
        };
        ren.Click += (_, _) =>
        {
            if (list.SelectedItem is not Category c) return;
            var f = new FormDialog(Loc.T("btn.rename"), 380).Text("n", Loc.T("col.name"), c.Name);
            // Rename saves a Category carrying the existing Id; add leaves Id unset.
            if (f.Ask() && Ui.Run(() => Products.SaveCategory(new Category { Id = c.Id, Name = f.S("n") }))) Refresh();
        };
        del.Click += (_, _) =>
        {
            if (list.SelectedItem is not Category c) return;
            if (!Ui.Confirm(Loc.T("prod.delete_category", c.Name), danger: true)) return;
            if (Ui.Run(() => Products.DeleteCategory(c.Id))) Refresh();
        };
        var row = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0, 10, 0, 0) };
        row.Children.Add(add); row.Children.Add(ren); row.Children.Add(del);
        var host = new System.Windows.Controls.StackPanel();
        host.Children.Add(list);
        host.Children.Add(row);
        // After the modal closes, the category box and grid are reloaded because names or
        // categories may have changed; the filter goes back to all.
        new FormDialog(Loc.T("prod.categories"), 440, Loc.T("btn.close")).Custom(null, host).Ask();
        LoadCategories();
        Load();
    }
}
