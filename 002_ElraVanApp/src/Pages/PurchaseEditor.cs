/*
 * WPF window that builds one purchase or purchase-return document and hands it to Purchases.Save.
 * Each Enter in the scan box runs AddByScan, which resolves the code to a product by scan lookup,
 * then by search, by creating a new product or by a pick list, and appends a Row. Each Row holds a
 * callback to Recalc, so grid edits, discount edits and row deletions all refresh the grand total.
 * Save checks every row, converts rows to Purchases.Line values and closes the window with a true
 * result only when the save call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;
using ElraVan.App.Views;

namespace ElraVan.App.Pages;

/// <summary>Purchase / purchase-return editor. Lines carry qty + unit cost and, for purchases,
/// may receive a new price, expiry or batch on the spot. The document is saved through
/// Services.Purchases.Save; the paid amount may be taken from (or refunded to) the drawer.</summary>
public class PurchaseEditor : SdWindow
{
    /// <summary>
    /// Only the exact string "RETURN" switches the labels and only "PURCHASE" adds the price,
    /// expiry and batch columns, so any other value gets purchase wording without those columns.
    /// </summary>
    readonly string _type;                 // PURCHASE | RETURN
    /// <summary>
    /// Shared by the grid, Subtotal and Save; the grid edits these same Row objects directly.
    /// </summary>
    readonly ObservableCollection<Row> _rows = new();
    readonly ComboBox _supplier = new() { DisplayMemberPath = nameof(Supplier.Name) };
    readonly TextBox _invoice = new(), _scan = new();
    readonly TextBox _discount = new() { FlowDirection = FlowDirection.LeftToRight };
    readonly TextBox _paid = new() { FlowDirection = FlowDirection.LeftToRight };
    readonly TextBox _note = new();
    readonly CheckBox _fromDrawer = new();
    readonly TextBlock _total = new() { FontSize = 24, FontWeight = System.Windows.FontWeights.Bold, FlowDirection = FlowDirection.LeftToRight };

    /// <summary>Editable grid row. Notifies on every edit so the total cell recalculates
    /// immediately.</summary>
    public class Row : System.ComponentModel.INotifyPropertyChanged
    {
        public long ProductId { get; set; }
        public string Name { get; set; }
        public bool IsWeighted { get; set; }
        /// <summary>
        /// Qty starts at "1" but AddByScan always overwrites it; the other fields stay blank unless
        /// typed.
        /// </summary>
        string _qty = "1", _cost = "", _price = "", _expiry = "", _batch = "";
        public string Qty { get => _qty; set { _qty = value; Changed(); } }
        public string Cost { get => _cost; set { _cost = value; Changed(); } }
        public string NewPrice { get => _price; set { _price = value; Changed(); } }
        public string Expiry { get => _expiry; set { _expiry = value; Changed(); } }
        public string Batch { get => _batch; set { _batch = value; Changed(); } }
        public long CurrentPrice { get; set; }
        /// <summary>
        /// Unparseable or blank text counts as 0, so a half-typed number adds nothing to the total,
        /// and Save rejects any row whose quantity ends up 0 or less.
        /// </summary>
        public double QtyV => Fmt.TryParseNumber(Qty, out var q) ? q : 0;
        public double CostV => Fmt.TryParseNumber(Cost, out var c) ? c : 0;
        /// <summary>
        /// For example Qty "2" and Cost "1.5" give 3.0, which is passed to Fmt.Money.
        /// </summary>
        public string TotalText => Fmt.Money(QtyV * CostV);
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises only TotalText whatever property changed, because the edited cell already shows
        /// its own text and only the computed cell needs refreshing; the hook then lets the window
        /// update the grand total.
        /// </summary>
        void Changed()
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(TotalText)));
            OnAnyChange?.Invoke();
        }
        /// <summary>
        /// Assigned after the object initializer in AddByScan, so the setters run during
        /// construction do not trigger Recalc.
        /// </summary>
        public Action OnAnyChange;
    }

    public PurchaseEditor(string type)
    {
        _type = type;
        Title = Loc.T(type == "RETURN" ? "pur.new_return" : "pur.new");
        Width = 1120; Height = 760;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        _supplier.ItemsSource = ElraVan.Core.Services.Suppliers.List();
        _fromDrawer.Content = Loc.T(type == "RETURN" ? "pur.refund_to_drawer" : "pur.paid_from_drawer");
        _scan.Tag = Loc.T("pur.scan_hint");
        _discount.TextChanged += (_, _) => Recalc();
        _paid.TextChanged += (_, _) => Recalc();

        var root = new DockPanel { Margin = new Thickness(24, 20, 24, 20) };

        // ── reference row ──
        var head = new Grid { Margin = new Thickness(0, 0, 0, 12) };
        // The 0.1-star columns are gutters; content goes in columns 0, 2 and 4.
        foreach (var s in new[] { 2.0, .1, 1.2, .1, 2.2 })
            head.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(s, GridUnitType.Star) });
        var supStack = new StackPanel();
        supStack.Children.Add(Lbl("col.supplier"));
        var supLine = new DockPanel();
        var newSup = new Button { Content = "\uE710", Style = (Style)FindResource("IconButton"), ToolTip = Loc.T("sup.new") };
        newSup.Click += (_, _) =>
        {
            // Passing null asks for a new supplier; on success the list is reloaded and the new
            // entry is selected by matching Id, since the reloaded objects are new instances.
            var s = PartyForms.EditSupplier(null);
            if (s != null)
            {
                _supplier.ItemsSource = ElraVan.Core.Services.Suppliers.List();
                _supplier.SelectedItem = ((List<Supplier>)_supplier.ItemsSource).First(x => x.Id == s.Id);
            }
        };
        // Docked right before the combo box is added, so the combo box, as the last child, fills
        // the remaining width.
        DockPanel.SetDock(newSup, Dock.Right);
        supLine.Children.Add(newSup);
        supLine.Children.Add(_supplier);
        supStack.Children.Add(supLine);
        var invStack = new StackPanel();
        invStack.Children.Add(Lbl("pur.supplier_invoice"));
        invStack.Children.Add(_invoice);
        var scanStack = new StackPanel();
        scanStack.Children.Add(Lbl("pur.add_product"));
        scanStack.Children.Add(_scan);
        Grid.SetColumn(invStack, 2);
        Grid.SetColumn(scanStack, 4);
        head.Children.Add(supStack);
        head.Children.Add(invStack);
        head.Children.Add(scanStack);
        DockPanel.SetDock(head, Dock.Top);
        root.Children.Add(head);

        _scan.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) AddByScan();
        };

        // ── totals & note strip ──
        var strip = new Grid { Margin = new Thickness(0, 12, 0, 0) };
        foreach (var s in new[] { 1.0, .1, 1.0, .1, 1.6, .1, 1.6 })
            strip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(s, GridUnitType.Star) });
        var disc = new StackPanel(); disc.Children.Add(Lbl("pos.discount")); disc.Children.Add(_discount);
        var paid = new StackPanel();
        paid.Children.Add(Lbl(type == "RETURN" ? "pur.refunded" : "col.paid"));
        paid.Children.Add(_paid);
        paid.Children.Add(_fromDrawer);
        _fromDrawer.Margin = new Thickness(0, 8, 0, 0);
        var note = new StackPanel(); note.Children.Add(Lbl("col.note")); note.Children.Add(_note);
        var tot = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };
        tot.Children.Add(new TextBlock { Text = Loc.T("pos.total"), Style = (Style)FindResource("Label") });
        tot.Children.Add(_total);
        var save = new Button { Content = Loc.T("btn.save"), Style = (Style)FindResource("Primary"), MinWidth = 140, Margin = new Thickness(0, 8, 0, 0) };
        save.Click += (_, _) => Save();
        tot.Children.Add(save);
        Grid.SetColumn(paid, 2);
        Grid.SetColumn(note, 4);
        Grid.SetColumn(tot, 6);
        strip.Children.Add(disc);
        strip.Children.Add(paid);
        strip.Children.Add(note);
        strip.Children.Add(tot);
        DockPanel.SetDock(strip, Dock.Bottom);
        root.Children.Add(strip);

        // ── line grid ──
        var lines = new DataGrid { ItemsSource = _rows, IsReadOnly = false, RowHeight = 42 };
        lines.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.product"), Binding = new System.Windows.Data.Binding(nameof(Row.Name)), IsReadOnly = true, Width = new DataGridLength(2.4, DataGridLengthUnitType.Star) });
        lines.Columns.Add(Edit("col.qty", nameof(Row.Qty), 0.8));
        lines.Columns.Add(Edit("pur.unit_cost", nameof(Row.Cost), 1.0));
        // Returns carry only quantity and cost, so their NewPrice, Expiry and Batch stay blank and
        // Save sends no expiry or batch for them.
        if (type == "PURCHASE")
        {
            lines.Columns.Add(Edit("pur.new_price", nameof(Row.NewPrice), 1.0));
            lines.Columns.Add(Edit("col.expiry", nameof(Row.Expiry), 1.1));
            lines.Columns.Add(Edit("col.batch", nameof(Row.Batch), 0.9));
        }
        lines.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.total"), Binding = new System.Windows.Data.Binding(nameof(Row.TotalText)), IsReadOnly = true, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        var del = new DataGridTemplateColumn { Width = new DataGridLength(50) };
        // One delete button is built per row from this factory; its DataContext is that row's Row
        // object.
        var f = new FrameworkElementFactory(typeof(Button));
        f.SetValue(StyleProperty, FindResource("IconButton"));
        f.SetValue(ContentProperty, "\uE74D");
        f.AddHandler(Button.ClickEvent, new RoutedEventHandler((s, _) =>
        {
            // Removing a row fires no Row change hook, so the total is recalculated here.
            if (((FrameworkElement)s).DataContext is Row row) _rows.Remove(row);
            Recalc();
        }));
        del.CellTemplate = new DataTemplate { VisualTree = f };
        lines.Columns.Add(del);
        root.Children.Add(new Border { Style = (Style)FindResource("Card"), Padding = new Thickness(8), Child = lines });

        Content = root;
        Loaded += (_, _) => _scan.Focus();
        // Fills the total before any row exists.
        Recalc();
    }

    TextBlock Lbl(string key) => new() { Text = Loc.T(key), Style = (Style)FindResource("Label") };

    /// <summary>
    /// Resolves the typed or scanned code in order: Products.Scan, then a text search, then an
    /// offer to create the product, then a pick list when several match.
    /// </summary>
    void AddByScan()
    {
        var code = _scan.Text.Trim();
        if (code.Length == 0) return;
        var hit = Products.Scan(code);
        var p = hit?.Product;
        // Without a scan hit the quantity falls back to 1000, and it keeps that value even when
        // the product is then found by search.
        var qty = hit?.Qty ?? 1000;
        if (p == null)
        {
            var found = Products.Search(code, null, null, false, 20);
            if (found.Count == 0)
            {
                if (Ui.Confirm(Loc.T("pur.create_product", code)))
                {
                    // An all-digit code is passed as the dialog's second argument with an empty
                    // name; any other code becomes the new product's name.
                    var editor = new ProductDialog(new Product
                    {
                        Name = code.All(char.IsDigit) ? "" : code,
                        Active = true,
                    }, code.All(char.IsDigit) ? code : null) { Owner = this };
                    // The created product is fetched back by searching the same code and taking
                    // the first match; if none comes back, nothing is added.
                    if (editor.ShowDialog() == true)
                        p = Products.Search(code, null, null, false, 1).FirstOrDefault();
                }
            }
            else if (found.Count == 1) p = found[0];
            else
            {
                // The first match is preselected, and a double-click accepts the selection like
                // the select button.
                var pick = new ListBox { ItemsSource = found, DisplayMemberPath = nameof(Product.Name), Height = 300, SelectedIndex = 0 };
                var dlg = new FormDialog(Loc.T("pur.add_product"), 460, Loc.T("btn.select")).Custom(null, pick);
                pick.MouseDoubleClick += (_, _) => { dlg.DialogResult = true; };
                if (dlg.Ask()) p = pick.SelectedItem as Product;
            }
        }
        // Cleared on every path after the empty check, including cancel and no match, so the next
        // scan starts fresh.
        _scan.Clear();
        if (p == null) return;
        var row = new Row
        {
            ProductId = p.Id, Name = p.Name, IsWeighted = p.IsWeighted, CurrentPrice = p.Price,
            Qty = Fmt.Qty(qty), Cost = p.Cost > 0 ? Math.Round(p.Cost, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) : "",
        };
        row.OnAnyChange = Recalc;
        _rows.Add(row);
        Recalc();
    }

    /// <summary>
    /// Sums quantity times cost over all rows, then rounds once, e.g. 2×1.25 + 3×0.5 = 4.0 gives 4.
    /// </summary>
    long Subtotal => (long)Math.Round(_rows.Sum(r => r.QtyV * r.CostV));
    /// <summary>
    /// The discount is subtracted and the result clamped at 0, so a discount larger than the
    /// subtotal shows zero rather than a negative total.
    /// </summary>
    void Recalc() => _total.Text = Fmt.MoneyC(Math.Max(0, Subtotal - Fmt.ParseMoney(_discount.Text)));

    /// <summary>
    /// Every row is checked before anything is built, and the first bad row aborts with a message
    /// naming it.
    /// </summary>
    void Save()
    {
        if (_rows.Count == 0) { Ui.Error(Loc.T("err.cart_empty")); return; }
        foreach (var r in _rows)
        {
            if (r.QtyV <= 0) { Ui.Error(Loc.T("err.invalid_number", r.Name)); return; }
            // A blank expiry is allowed; a non-blank one must parse with DateTime.TryParse in the
            // current culture.
            if (!string.IsNullOrWhiteSpace(r.Expiry) && !DateTime.TryParse(r.Expiry, out _)) { Ui.Error(Loc.T("pur.bad_date", r.Name)); return; }
        }
        // Quantity goes through Fmt.ToMilli, a parsed expiry is normalized with Clock.Day, and a
        // blank batch becomes null while any other is trimmed.
        var lines = _rows.Select(r =>
        {
            DateTime e;
            return new Purchases.Line
            {
                ProductId = r.ProductId, Name = r.Name, IsWeighted = r.IsWeighted,
                Qty = Fmt.ToMilli(r.QtyV), UnitCost = r.CostV, NewPrice = Fmt.ParseMoney(r.NewPrice),
                Expiry = DateTime.TryParse(r.Expiry, out e) ? Clock.Day(e) : null,
                BatchNo = string.IsNullOrWhiteSpace(r.Batch) ? null : r.Batch.Trim(),
            };
        }).ToList();
        // Null when no supplier is selected; the save call receives it as is.
        long? sup = (_supplier.SelectedItem as Supplier)?.Id;
        string no = null!;
        // When Ui.Run returns false, the method returns and the window stays open with its rows
        // intact for correction.
        if (!Ui.Run(() => no = Purchases.Save(_type, sup, _invoice.Text.Trim(), lines,
            Fmt.ParseMoney(_discount.Text), Fmt.ParseMoney(_paid.Text), _fromDrawer.IsChecked == true, _note.Text.Trim())))
            return;
        Ui.Success(Loc.T("pur.saved", no));
        // Setting a true result closes the dialog and tells the owner a document was saved.
        DialogResult = true;
    }

    /// <summary>
    /// With the PropertyChanged trigger every keystroke reaches the Row setter, so totals update
    /// while typing instead of only when the cell edit is committed.
    /// </summary>
    static DataGridTextColumn Edit(string h, string p, double w) => new()
    {
        Header = Loc.T(h),
        Binding = new System.Windows.Data.Binding(p) { UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
        Width = new DataGridLength(w, DataGridLengthUnitType.Star),
    };
}
