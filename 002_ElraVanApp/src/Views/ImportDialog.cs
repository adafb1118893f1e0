/*
 * Shows a product import dialog: the user picks an Excel or CSV file, `Products.ParseImport` turns
 * it into rows that are shown in a grid with a status and a checkbox, and `DoImport` sends only
 * the checked rows to `Products.Import`. The grid shows `RowVM` wrappers, not the parsed rows, but
 * each wrapper's `Selected` writes through to its original row in `_rows`, which is the list
 * `DoImport` filters. `Template` saves a sample workbook with the expected column headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ElraVan.Core;

namespace ElraVan.App.Views;

public class ImportDialog : SdWindow
{
    /// <summary>
    /// Parsed rows from the last successful `Pick`; replaced on each new parse, and the only source
    /// `DoImport` reads the checked state from.
    /// </summary>
    private List<Core.Services.Products.ImportRow> _rows = new();
    private readonly DataGrid _grid = new() { IsReadOnly = false };
    private readonly Button _import;
    private readonly TextBlock _summary = new() { TextWrapping = TextWrapping.Wrap };

    public ImportDialog()
    {
        Title = Loc.T("prod.import"); Width = 1000; Height = 680; WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        var root = new DockPanel { Margin = new Thickness(24, 20, 24, 20) };

        // Top and bottom bars are added to the `DockPanel` before the grid card, so the card, as
        // the last child, fills the remaining space.
        var top = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
        var pick = new Button { Content = Ui.IconText("\uE8E5", Loc.T("imp.choose_file")), Style = (Style)FindResource("Primary") };
        pick.Click += (_, _) => Pick();
        var template = new Button { Content = Loc.T("imp.template"), Margin = new Thickness(8, 0, 0, 0) };
        template.Click += (_, _) => Template();
        var left = new StackPanel { Orientation = Orientation.Horizontal };
        left.Children.Add(pick); left.Children.Add(template);
        DockPanel.SetDock(left, Dock.Left);
        top.Children.Add(left);
        top.Children.Add(new TextBlock { Text = Loc.T("imp.hint"), Style = (Style)FindResource("MutedText"), VerticalAlignment = VerticalAlignment.Center });
        DockPanel.SetDock(top, Dock.Top);
        root.Children.Add(top);

        var bottom = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        _import = new Button { Content = Loc.T("imp.import_selected"), Style = (Style)FindResource("Primary"), IsEnabled = false, MinWidth = 160 };
        _import.Click += (_, _) => DoImport();
        var close = new Button { Content = Loc.T("btn.close"), IsCancel = true, Margin = new Thickness(8, 0, 0, 0) };
        var bl = new StackPanel { Orientation = Orientation.Horizontal };
        bl.Children.Add(_import); bl.Children.Add(close);
        DockPanel.SetDock(bl, Dock.Left);
        bottom.Children.Add(bl);
        bottom.Children.Add(_summary);
        DockPanel.SetDock(bottom, Dock.Bottom);
        root.Children.Add(bottom);

        // Only the checkbox column is editable; `PropertyChanged` pushes each tick to the row at
        // once rather than when the cell loses focus.
        _grid.Columns.Add(new DataGridCheckBoxColumn { Binding = new Binding("Selected") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }, Width = 50 });
        _grid.Columns.Add(new DataGridTextColumn { Header = "#", Binding = new Binding("Line"), Width = 50, IsReadOnly = true });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("imp.status"), Binding = new Binding("StatusText"), Width = 150, IsReadOnly = true });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.name"), Binding = new Binding("Name"), Width = new DataGridLength(2, DataGridLengthUnitType.Star), IsReadOnly = true });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.barcode"), Binding = new Binding("Barcode"), Width = new DataGridLength(1.2, DataGridLengthUnitType.Star), IsReadOnly = true });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.category"), Binding = new Binding("Category"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), IsReadOnly = true });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.price"), Binding = new Binding("PriceText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), IsReadOnly = true });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.stock"), Binding = new Binding("StockText"), Width = new DataGridLength(.8, DataGridLengthUnitType.Star), IsReadOnly = true });

        root.Children.Add(new Border { Style = (Style)FindResource("Card"), Padding = new Thickness(8), Child = _grid });
        Content = root;
    }

    private void Pick()
    {
        var path = Ui.OpenFile("Excel / CSV|*.xlsx;*.csv;*.txt|Excel|*.xlsx|CSV|*.csv",
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        if (path == null) return;
        // If parsing throws, the assignment never happens, so `_rows`, the grid and the summary
        // keep their previous contents.
        if (!Ui.Run(() => _rows = Core.Services.Products.ParseImport(path))) return;
        _grid.ItemsSource = _rows.Select(r => new RowVM(r)).ToList();
        var nNew = _rows.Count(r => r.Status == "NEW");
        var nUpd = _rows.Count(r => r.Status == "UPDATE");
        var nDup = _rows.Count(r => r.Status == "DUP_FILE");
        var nErr = _rows.Count(r => r.Status == "ERROR");
        // Summary arguments are total, new, update, duplicate and error counts, in that order.
        _summary.Text = Loc.T("imp.summary", _rows.Count, nNew, nUpd, nDup, nErr);
        // `DUP_FILE` and `ERROR` rows do not count here: a file of 8 rows with 3 errors and 5
        // duplicates leaves the import button disabled.
        _import.IsEnabled = nNew + nUpd > 0;
    }

    private void DoImport()
    {
        // Reads `Selected` from `_rows`, which `RowVM.Selected` has been updating as the user
        // ticks checkboxes in the grid.
        var sel = _rows.Where(r => r.Selected).ToList();
        if (sel.Count == 0) return;
        if (!Ui.Confirm(Loc.T("imp.confirm", sel.Count))) return;
        (int ins, int upd) res = default;
        // `res` stays (0, 0) unless `Import` returns; on failure the dialog stays open so the user
        // can retry.
        if (!Ui.Run(() => res = Core.Services.Products.Import(sel))) return;
        Ui.Success(Loc.T("imp.done", res.ins, res.upd));
        DialogResult = true;
    }

    private void Template()
    {
        var path = Ui.SaveFile("ElraVan-products-template.xlsx", "Excel|*.xlsx", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        if (path == null) return;
        // Writes 11 header columns and two sample rows: one with a barcode and an expiry date two
        // months from today in yyyy-MM-dd form, and one weighted item with an SKU and no barcode
        // or expiry.
        MiniXlsx.Write(path, "Products", new[] { "name", "barcode", "sku", "category", "price", "cost", "stock", "min", "unit", "weighted", "expiry" }, new[]
        {
            new object[]{ "شیری تازە 1 لیتر", "6281234567890", "", "شیر و پەنیر", 1500L, 1150L, 24L, 6L, "دانە", "0", DateTime.Today.AddMonths(2).ToString("yyyy-MM-dd") },
            new object[]{ "تەماتە", "", "TOM", "سەوزە", 1250L, 900L, 40L, 5L, "kg", "1", "" },
        }, true);
        Ui.OpenInExplorer(path);
    }

    /// <summary>
    /// Grid item that copies the display fields of one parsed row but keeps a reference to it.
    /// </summary>
    public class RowVM : Core.Services.Products.ImportRow
    {
        private readonly Core.Services.Products.ImportRow _r;
        public RowVM(Core.Services.Products.ImportRow r)
        {
            _r = r; Line = r.Line; Name = r.Name; Barcode = r.Barcode; Category = r.Category;
            Price = r.Price; Stock = r.Stock; Weighted = r.Weighted; Status = r.Status;
        }
        /// <summary>
        /// Hides the base `Selected` with `new` so checkbox changes land on the wrapped row in
        /// `_rows`, not on this copy.
        /// </summary>
        public new bool Selected { get => _r.Selected; set => _r.Selected = value; }
        /// <summary>
        /// Status codes become localisation keys, e.g. `NEW` looks up `imp.NEW`.
        /// </summary>
        public string StatusText => Loc.T("imp." + _r.Status);
    }
}
