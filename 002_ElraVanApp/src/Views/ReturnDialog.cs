using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Views;

/// <summary>
/// Return of a finished sale: a quantity per line (up to what is still returnable), whether it goes
/// back to stock or is damaged, and a refund in cash or to the customer's account. DialogResult is
/// true once Sales.Return has saved it.
/// </summary>
public class ReturnDialog : SdWindow
{
    private readonly Sale _sale;
    private readonly List<Row> _rows;
    private readonly RadioButton _cash = new() { GroupName = "refund", Margin = new Thickness(0, 4, 0, 0) };
    private readonly RadioButton _account = new() { GroupName = "refund", Margin = new Thickness(0, 6, 0, 0) };
    private readonly TextBox _note = new();
    private readonly TextBlock _amount = new() { FontSize = 24, FontWeight = FontWeights.Bold, FlowDirection = FlowDirection.LeftToRight };

    /// <summary>One sale line. Qty is the typed return quantity in whole units (kg for weighted items).</summary>
    public class Row
    {
        public SaleItem Item { get; init; } = null!;
        public string Name => Item.Name;
        public string SoldText => Item.QtyText;
        public string ReturnedText => Item.ReturnedQtyText;
        string _qty = "";
        public string Qty { get => _qty; set { _qty = value; Changed?.Invoke(); } }
        public bool Restock { get; set; } = true;
        /// <summary>Blank counts as nothing to return; unparsable text is caught before saving.</summary>
        public long QtyMilli => Fmt.TryParseNumber(Qty, out var q) ? Fmt.ToMilli(q) : 0;
        public Action? Changed;
    }

    public ReturnDialog(Sale sale)
    {
        _sale = sale;
        Title = Loc.T("ret.title"); Width = 900; Height = 620;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        // Fully returned lines are left out.
        _rows = Sales.Items(sale.Id).Where(i => i.Returnable > 0).Select(i => new Row { Item = i }).ToList();
        foreach (var r in _rows) r.Changed = Recalc;
        _cash.Content = Loc.T("pay.CASH");
        _account.Content = Loc.T("ret.to_account");
        // Refunding to the account needs a customer on the sale; a sale on credit refunds there by default.
        _account.IsEnabled = sale.CustomerId != null;
        _account.IsChecked = sale.CustomerId != null && sale.CreditAmount > 0;
        _cash.IsChecked = _account.IsChecked != true;

        var root = new DockPanel { Margin = new Thickness(24, 20, 24, 20) };
        var head = new TextBlock
        {
            Text = Loc.T("ret.for_invoice", sale.InvoiceNo, sale.CreatedAt, sale.CustomerName ?? Loc.T("pos.walk_in")),
            Style = (Style)FindResource("H2"), Margin = new Thickness(0, 0, 0, 14), TextWrapping = TextWrapping.Wrap
        };
        DockPanel.SetDock(head, Dock.Top);
        root.Children.Add(head);

        // ── refund method, note, amount and buttons ──
        var strip = new Grid { Margin = new Thickness(0, 14, 0, 0) };
        foreach (var s in new[] { 1.0, .1, 1.4, .1, 1.3 })
            strip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(s, GridUnitType.Star) });
        var method = new StackPanel();
        method.Children.Add(Lbl("ret.refund_method"));
        method.Children.Add(_cash);
        method.Children.Add(_account);
        var note = new StackPanel();
        note.Children.Add(Lbl("col.note"));
        note.Children.Add(_note);
        var tot = new StackPanel();
        tot.Children.Add(Lbl("ret.amount"));
        tot.Children.Add(_amount);
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
        var ok = new Button { Content = Loc.T("ret.confirm"), Style = (Style)FindResource("Primary"), MinWidth = 140 };
        ok.Click += (_, _) => Save();
        buttons.Children.Add(ok);
        buttons.Children.Add(new Button { Content = Loc.T("btn.cancel"), IsCancel = true, MinWidth = 100, Margin = new Thickness(8, 0, 0, 0) });
        tot.Children.Add(buttons);
        Grid.SetColumn(note, 2);
        Grid.SetColumn(tot, 4);
        strip.Children.Add(method);
        strip.Children.Add(note);
        strip.Children.Add(tot);
        DockPanel.SetDock(strip, Dock.Bottom);
        root.Children.Add(strip);

        // ── lines ──
        var grid = new DataGrid { ItemsSource = _rows, AutoGenerateColumns = false, IsReadOnly = false, CanUserAddRows = false, CanUserDeleteRows = false, RowHeight = 40 };
        grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.product"), Binding = new Binding(nameof(Row.Name)), IsReadOnly = true, Width = new DataGridLength(2.4, DataGridLengthUnitType.Star) });
        grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.sold"), Binding = new Binding(nameof(Row.SoldText)), IsReadOnly = true, Width = new DataGridLength(.8, DataGridLengthUnitType.Star) });
        grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.returned"), Binding = new Binding(nameof(Row.ReturnedText)), IsReadOnly = true, Width = new DataGridLength(.8, DataGridLengthUnitType.Star) });
        grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("ret.qty"), Binding = new Binding(nameof(Row.Qty)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }, Width = new DataGridLength(.9, DataGridLengthUnitType.Star) });
        grid.Columns.Add(new DataGridComboBoxColumn
        {
            Header = Loc.T("ret.restock"),
            ItemsSource = new[] { new KeyValuePair<bool, string>(true, Loc.T("ret.to_stock")), new KeyValuePair<bool, string>(false, Loc.T("reason.damaged")) },
            SelectedValuePath = "Key", DisplayMemberPath = "Value",
            SelectedValueBinding = new Binding(nameof(Row.Restock)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
            Width = new DataGridLength(1.2, DataGridLengthUnitType.Star)
        });
        root.Children.Add(new Border { Style = (Style)FindResource("Card"), Padding = new Thickness(8), Child = grid });

        Content = root;
        Recalc();
    }

    TextBlock Lbl(string key) => new() { Text = Loc.T(key), Style = (Style)FindResource("Label") };

    /// <summary>
    /// The refund as Sales.Return works it out: each line pro rata by quantity and by the invoice
    /// discount (total / subtotal), rounded per line.
    /// </summary>
    long Amount()
    {
        var ratio = _sale.Subtotal > 0 ? (double)_sale.Total / _sale.Subtotal : 1.0;
        return _rows.Where(r => r.QtyMilli > 0).Sum(r => (long)Math.Round(r.Item.Total * ratio * r.QtyMilli / r.Item.Qty));
    }

    void Recalc() => _amount.Text = Fmt.MoneyC(Amount());

    void Save()
    {
        foreach (var r in _rows)
            if (!string.IsNullOrWhiteSpace(r.Qty) && (!Fmt.TryParseNumber(r.Qty, out var q) || q < 0)) { Ui.Error(Loc.T("err.invalid_number", r.Qty)); return; }
        var items = _rows.Select(r => (r.Item.Id, r.QtyMilli, r.Restock)).ToList();
        long amount = Amount();
        string no = null!;
        // On failure (nothing entered, too much, no open shift for a cash refund) the dialog stays open.
        if (!Ui.Run(() => no = Sales.Return(_sale.Id, items, _account.IsChecked == true ? "CREDIT" : "CASH",
                string.IsNullOrWhiteSpace(_note.Text) ? null : _note.Text.Trim())))
            return;
        Ui.Success(Loc.T("ret.done", no, Fmt.MoneyC(amount)));
        DialogResult = true;
    }
}
