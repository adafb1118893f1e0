/*
 * Inventory screen logic: a searchable stock grid with total value, an expiring-batches list, and
 * a dated movement log, plus dialogs for manual adjustment, stock counting and batch write-off.
 * Each action calls an Inventory service method, then reloads the affected grids. Search and
 * filter changes go through a debounce timer, and loading starts only once OnShown has applied any
 * pending StartFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElraVan.App.Views;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Pages;

/// <summary>
/// المخزون: ثلاثة تبويبات — الرصيد (بحث فوري + تعديل/جرد + قيمة المخزون), الصلاحية,
/// وسجل الحركات بالأسباب. كل تعديل يمر على Inventory.Adjust مع السبب.
/// </summary>
public partial class InventoryPage : UserControl, IPage
{
    /// <summary>"low" | "out" | "expiring" — يُضبط قبل فتح الصفحة من «حالة المخزون».</summary>
    public static string? StartFilter;
    /// <summary>
    /// One-shot debounce timer, so typing or toggling filters reloads the stock grid 250 ms after
    /// the last change rather than on every keystroke.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _t = new() { Interval = TimeSpan.FromMilliseconds(250) };
    /// <summary>
    /// Stays false until OnShown runs, so filter events raised while the page is set up do not
    /// start the timer.
    /// </summary>
    private bool _ready;

    public InventoryPage()
    {
        InitializeComponent();
        From.SelectedDate = DateTime.Today.AddDays(-7);
        To.SelectedDate = DateTime.Today;
        // The tick stops the timer first, so each burst of changes triggers exactly one LoadStock.
        _t.Tick += (_, _) => { _t.Stop(); LoadStock(); };
    }

    public void OnShown()
    {
        // StartFilter is read once and then cleared, so a later visit opens unfiltered unless it
        // is set again.
        switch (StartFilter)
        {
            case "low": FLow.IsChecked = true; break;
            case "out": FOut.IsChecked = true; break;
            case "expiring": Tabs.SelectedIndex = 1; break;
        }
        StartFilter = null;
        _ready = true;
        LoadStock();
        LoadExpiry();
        // The handler ignores sender and args, so null is passed just to reuse the date-range
        // load.
        LoadMoves_Click(null!, null!);
    }

    private string? Filter => FLow.IsChecked == true ? "low" : FOut.IsChecked == true ? "out" : FExp.IsChecked == true ? "expiring" : null;

    private void LoadStock()
    {
        var list = Products.Search(SearchBox.Text, filter: Filter, limit: 5000);
        StockGrid.ItemsSource = list;
        // Stock is divided by 1000 and only positive stock counts toward value; for example stock
        // 2500 at price 400 adds 1000, while negative stock adds nothing.
        var total = list.Where(p => p.Stock > 0).Sum(p => p.Stock / 1000d * p.Price);
        ValueText.Text = Loc.T("inv.summary", list.Count, Fmt.MoneyC((long)total));
        // Cost-based value is appended only for sessions holding VIEW_COST, using the same
        // positive-stock rule.
        if (Session.Can("VIEW_COST"))
            ValueText.Text += "   ·   " + Loc.T("col.stock_value_cost") + ": " +
                              Fmt.MoneyC((long)list.Where(p => p.Stock > 0).Sum(p => p.Stock / 1000d * p.Cost));
    }

    private void LoadExpiry()
    {
        // Warning window falls back to 30 days when the setting is absent.
        int days = (int)Settings.GetLong("expiry_warn_days", 30);
        ExpGrid.ItemsSource = Inventory.ExpiringBatches(days);
        ExpHint.Text = Loc.T("inv.expiry_hint", days);
    }

    /// <summary>
    /// Stopping and restarting moves the 250 ms deadline forward on every change.
    /// </summary>
    private void Filter_Changed(object s, RoutedEventArgs e) { if (!_ready) return; _t.Stop(); _t.Start(); }

    private void Adjust_Click(object s, RoutedEventArgs e)
    {
        if (StockGrid.SelectedItem is not Product p)
        {
            Ui.Info(Loc.T("prod.select_first")); return;
        }
        var reasons = new[] { "damaged", "lost", "gift", "internal_use", "found", "correction", "other" }
            .Select(r => new KeyValuePair<string, string>(r, Loc.T("reason." + r)));
        var f = new FormDialog(Loc.T("inv.adjust") + " — " + p.Name, 440)
            .Note(Loc.T("inv.current_stock", Fmt.Qty(p.Stock, p.IsWeighted)), "Muted")
            .Combo("dir", Loc.T("inv.direction"), new[] { new KeyValuePair<string, string>("-", Loc.T("inv.decrease")), new KeyValuePair<string, string>("+", Loc.T("inv.increase")) })
            .Number("q", Loc.T("col.qty"), required: true)
            .Combo("reason", Loc.T("col.reason"), reasons)
            .Text("note", Loc.T("col.note"));
        if (p.TrackExpiry) f.Date("exp", Loc.T("prod.opening_expiry"), null);
        if (!f.Ask()) return;
        // Direction "-" negates the quantity, so a decrease reaches Adjust as a negative delta.
        long q = Fmt.ToMilli(f.D("q")) * (f.S("dir") == "-" ? -1 : 1);
        // An expiry date is sent only for expiry-tracked products with a picked date; otherwise
        // null.
        string? exp = p.TrackExpiry && f.Dt("exp") is { } d ? Clock.Day(d) : null;
        // The stored reason is the localized reason label, followed by " — note" only when a note
        // was typed.
        if (Ui.Run(() => Inventory.Adjust(p.Id, q, Loc.T("reason." + f.S("reason")) + (f.S("note").Length > 0 ? " — " + f.S("note") : ""), exp)))
        {
            LoadStock();
            Ui.Toast(Loc.T("msg.saved"), true);
        }
    }

    private void Count_Click(object s, RoutedEventArgs e)
    {
        var lines = new List<(Product P, TextBox Box)>();
        var list = new StackPanel();
        var scan = new TextBox { Tag = Loc.T("inv.count_scan") };
        scan.KeyDown += (_, k) =>
        {
            if (k.Key != Key.Enter) return;
            // Exact barcode scan is tried first; if it fails, the first search hit is used
            // instead.
            var res = Products.Scan(scan.Text) ?? (Products.Search(scan.Text, limit: 1).FirstOrDefault() is { } pp ? new ScanResult { Product = pp } : null);
            scan.Clear();
            // An unknown code plays the system error sound and adds no row.
            if (res == null) { System.Media.SystemSounds.Hand.Play(); return; }
            var existing = lines.FirstOrDefault(l => l.P.Id == res.Product.Id);
            // A product already listed is not added twice; its quantity box is focused instead.
            // FirstOrDefault returns a default tuple with a null Box when there is no match.
            if (existing.Box != null) { existing.Box.Focus(); existing.Box.SelectAll(); return; }
            var row = new DockPanel { Margin = new Thickness(0, 4, 0, 4) };
            var qty = new TextBox { Width = 130, FlowDirection = FlowDirection.LeftToRight, Text = "" };
            DockPanel.SetDock(qty, Dock.Right);
            row.Children.Add(qty);
            row.Children.Add(new TextBlock { Text = $"{res.Product.Name}   ({Loc.T("inv.system")}: {Fmt.Qty(res.Product.Stock, res.Product.IsWeighted)})",
                VerticalAlignment = VerticalAlignment.Center });
            // New rows go to the top so the latest scan stays visible.
            list.Children.Insert(0, row);
            lines.Add((res.Product, qty));
            qty.Focus();
            // Enter in a quantity box returns focus to the scan box for the next item.
            qty.KeyDown += (_, k2) => { if (k2.Key == Key.Enter) { scan.Focus(); k2.Handled = true; } };
        };
        var panel = new StackPanel();
        panel.Children.Add(scan);
        panel.Children.Add(new ScrollViewer { Content = list, Height = 340, Margin = new Thickness(0, 10, 0, 0) });

        var f = new FormDialog(Loc.T("inv.count"), 640, Loc.T("inv.save_count"))
            .Note(Loc.T("inv.count_hint"), "Muted")
            .Custom(null, panel)
            .Text("note", Loc.T("col.note"));
        f.OkButton.IsDefault = false; // وإلا يُطلَق «حفظ الجرد» مع كل Enter
        if (!f.Ask()) return;
        // Only rows whose box parses as a number are submitted, so blank rows leave that product's
        // stock unchanged.
        var counts = lines.Where(l => Fmt.TryParseNumber(l.Box.Text, out _)).Select(l => (l.P.Id, Fmt.ToMilli(Fmt.TryParseNumber(l.Box.Text, out var v) ? v : 0))).ToList();
        // With no parsed quantities, Inventory.Count is not called at all.
        if (counts.Count == 0) return;
        // A blank note is replaced by the localized count title.
        if (Ui.Run(() => Inventory.Count(counts, string.IsNullOrWhiteSpace(f.S("note")) ? Loc.T("inv.count") : f.S("note"))))
        {
            LoadStock();
            Ui.Toast(Loc.T("inv.count_saved", counts.Count), true);
        }
    }

    private void WriteOff_Click(object s, RoutedEventArgs e)
    {
        if (ExpGrid.SelectedItem is not Batch b)
        {
            Ui.Info(Loc.T("prod.select_first")); return;
        }
        if (!Ui.Confirm(Loc.T("inv.write_off_confirm", b.ProductName, b.QtyText, b.ExpiryDate), true)) return;
        if (Ui.Run(() => Inventory.WriteOffBatch(b.Id, Loc.T("inv.expired_reason"))))
        {
            // Both grids are reloaded because writing off a batch changes the product's stock as
            // well as the expiry list.
            LoadExpiry();
            LoadStock();
        }
    }

    private void LoadMoves_Click(object s, RoutedEventArgs e)
    {
        // An empty date picker falls back to today.
        MovesGrid.ItemsSource = Inventory.Moves(From.SelectedDate ?? DateTime.Today, To.SelectedDate ?? DateTime.Today);
    }
}
