/*
 * Cash drawer page: it builds a two-tab layout once in the constructor, and Load fills it in again
 * each time the page is shown or a cash action succeeds. With no open shift, Load offers only an
 * open-shift button. With an open shift, it lists the drawer totals from Shifts.Summary and the
 * shift's cash moves, and adds buttons for cash in, cash out and closing. Each dialog action calls
 * Load again after success, so the summary, the moves grid and the 60-day history grid stay in
 * step with the data layer. PrintShift rebuilds a black-on-white report panel from the stored
 * shift row plus its summary and sends it to the configured printer or a print dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElraVan.App.Views;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Pages;

/// <summary>Shows the current shift and its summary, plus cash in/out and close.</summary>
public class CashPage : UserControl, IPage
{
    /// <summary>
    /// Looks up an application-wide style by key and casts it; WPF's FindResource throws if the key
    /// is missing, so every style key used below must exist in the app resources.
    /// </summary>
    private static Style S(string k) => (Style)Application.Current.FindResource(k);

    /// <summary>
    /// Rows of the summary, rebuilt from scratch on each Load.
    /// </summary>
    private readonly StackPanel _summary = new();
    /// <summary>
    /// Action buttons, also rebuilt on each Load because the set depends on whether a shift is
    /// open.
    /// </summary>
    private readonly WrapPanel _buttons = new() { Margin = new Thickness(0, 16, 0, 0) };
    private readonly TextBlock _title = new();
    private readonly TextBlock _sub = new();
    private readonly DataGrid _moves = new();
    private readonly DataGrid _history = new();

    /// <summary>
    /// Builds the static layout only; no data is read here, so the grids stay empty until OnShown
    /// triggers Load.
    /// </summary>
    public CashPage()
    {
        _title.Style = S("H2");
        _sub.Style = S("MutedText");

        var tabs = new TabControl();
        var currentGrid = new Grid();
        // The current-shift tab uses a fixed 420-wide summary column, a 14-wide gap and a star
        // column for the moves grid; the summary card stays in column 0 by default.
        currentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(420) });
        currentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
        currentGrid.ColumnDefinitions.Add(new ColumnDefinition());
        var summaryBox = new StackPanel();
        summaryBox.Children.Add(_title);
        summaryBox.Children.Add(_sub);
        summaryBox.Children.Add(_summary);
        summaryBox.Children.Add(_buttons);
        currentGrid.Children.Add(new Border
        {
            Style = S("Card"),
            Child = new ScrollViewer { Content = summaryBox, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
        });
        _moves.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.date"), Binding = new System.Windows.Data.Binding("CreatedAt"), Width = new DataGridLength(1.2, DataGridLengthUnitType.Star),
        });
        // The raw move type goes through KeyConverter.Cash for display, so the grid shows a
        // converted label rather than the stored value.
        _moves.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.type"), Binding = new System.Windows.Data.Binding("Type") { Converter = KeyConverter.Cash }, Width = new DataGridLength(1, DataGridLengthUnitType.Star),
        });
        _moves.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.amount"), Binding = new System.Windows.Data.Binding("AmountText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = S("NumCell"),
        });
        _moves.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.note"), Binding = new System.Windows.Data.Binding("Note") { Converter = NoteConverter.I }, Width = new DataGridLength(1.3, DataGridLengthUnitType.Star),
        });
        _moves.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.user"), Binding = new System.Windows.Data.Binding("Username"), Width = new DataGridLength(0.8, DataGridLengthUnitType.Star),
        });
        var movesPanel = new DockPanel();
        var movesTitle = new TextBlock { Text = Loc.T("cash.moves"), Style = S("H2"), Margin = new Thickness(8, 4, 0, 10) };
        DockPanel.SetDock(movesTitle, Dock.Top);
        movesPanel.Children.Add(movesTitle);
        movesPanel.Children.Add(_moves);
        var right = new Border { Style = S("Card"), Padding = new Thickness(10), Child = movesPanel };
        Grid.SetColumn(right, 2);
        currentGrid.Children.Add(right);
        tabs.Items.Add(new TabItem { Header = Loc.T("cash.current"), Content = currentGrid });

        // History columns bind to the text-formatted money properties of Shift, so the grid does
        // no number formatting of its own.
        _history.Columns.Add(new DataGridTextColumn { Header = "#", Binding = new System.Windows.Data.Binding("Id"), Width = new DataGridLength(60) });
        _history.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.user"), Binding = new System.Windows.Data.Binding("Username"), Width = new DataGridLength(1, DataGridLengthUnitType.Star),
        });
        _history.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.opened"), Binding = new System.Windows.Data.Binding("OpenedAt"), Width = new DataGridLength(1.3, DataGridLengthUnitType.Star),
        });
        _history.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.closed"), Binding = new System.Windows.Data.Binding("ClosedAt"), Width = new DataGridLength(1.3, DataGridLengthUnitType.Star),
        });
        _history.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.opening_cash"), Binding = new System.Windows.Data.Binding("OpeningText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = S("NumCell"),
        });
        _history.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.expected"), Binding = new System.Windows.Data.Binding("ExpectedText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = S("NumCell"),
        });
        _history.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.counted"), Binding = new System.Windows.Data.Binding("CountedText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = S("NumCell"),
        });
        _history.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("col.difference"), Binding = new System.Windows.Data.Binding("DifferenceText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = S("NumCell"),
        });
        var histPanel = new DockPanel();
        var printRpt = new Button
        {
            Content = Loc.T("cash.print_report"),
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 0, 0, 10),
        };
        // Printing acts on the selected history row; with nothing selected, or a selection that is
        // not a Shift, the click does nothing.
        printRpt.Click += (_, _) =>
        {
            if (_history.SelectedItem is Shift sh) PrintShift(sh.Id);
        };
        DockPanel.SetDock(printRpt, Dock.Top);
        histPanel.Children.Add(printRpt);
        histPanel.Children.Add(new Border { Style = S("Card"), Padding = new Thickness(8), Child = _history });
        tabs.Items.Add(new TabItem { Header = Loc.T("cash.history"), Content = histPanel });

        Content = tabs;
    }

    public void OnShown() => Load();

    private void Load()
    {
        // Fetches the open shift before anything is cleared; null means no shift is open and
        // selects the open-shift branch below.
        var sh = Shifts.Current();
        // Clearing first keeps repeated Load calls from stacking duplicate rows and buttons.
        _summary.Children.Clear();
        _buttons.Children.Clear();
        // History always covers the window from 60 days before today up to today, reloaded on
        // every Load.
        _history.ItemsSource = Shifts.History(DateTime.Today.AddDays(-60), DateTime.Today);
        (Window.GetWindow(this) as MainWindow)?.RefreshShift();

        if (sh == null)
        {
            _title.Text = Loc.T("shift.none");
            _sub.Text = Loc.T("shift.open_note");
            _moves.ItemsSource = null;
            var openBtn = new Button { Content = Ui.IconText("\uE8C7", Loc.T("shift.open_btn")), Style = S("Primary"), MinHeight = 46 };
            openBtn.Click += (_, _) =>
            {
                // The opening amount is read with f.L and passed to Shifts.Open; the page reloads
                // only when the dialog is confirmed and Ui.Run reports success.
                var f = new FormDialog(Loc.T("shift.open_title"), 400, Loc.T("shift.open_btn"))
                    .Number("cash", Loc.T("shift.opening_cash"), 0, true, false, false);
                if (f.Ask() && Ui.Run(() => Shifts.Open(f.L("cash"))))
                {
                    Load();
                }
            };
            _buttons.Children.Add(openBtn);
            return;
        }

        // From here on a shift is open; its id and opener fill the header.
        _title.Text = Loc.T("cash.shift_no", sh.Id);
        _sub.Text = Loc.T("shift.open_since", Clock.Parse(sh.OpenedAt).ToString("yyyy-MM-dd HH:mm"), sh.Username);
        var s = Shifts.Summary(sh.Id);

        _summary.Children.Add(new Border { Height = 14 });
        // Local helper that adds one label/value row; strong marks the total row, which gets a
        // larger bold value, extra top margin and the Cyan brush.
        void Row(string k, long v, bool strong = false)
        {
            var row = new DockPanel { Margin = new Thickness(0, strong ? 10 : 4, 0, 0) };
            var val = new TextBlock
            {
                Text = (v > 0 && !strong && k != "col.opening_cash" ? "+" : "") + Fmt.Money(v),
                FlowDirection = FlowDirection.LeftToRight,
                FontWeight = strong ? FontWeights.Bold : FontWeights.SemiBold,
                FontSize = strong ? 24 : 14,
            };
            if (strong)
            {
                val.SetResourceReference(TextBlock.ForegroundProperty, "Cyan");
            }
            DockPanel.SetDock(val, Dock.Right);
            row.Children.Add(val);
            var lab = new TextBlock { Text = Loc.T(k), VerticalAlignment = VerticalAlignment.Center };
            lab.SetResourceReference(TextBlock.ForegroundProperty, strong ? "Text" : "Muted");
            row.Children.Add(lab);
            _summary.Children.Add(row);
        }
        // The rows follow a fixed order: opening cash, then each kind of movement, then a divider
        // line and the expected total from the same summary.
        Row("col.opening_cash", s.Opening);
        Row("cash.SALE", s.CashSales);
        Row("cash.REFUND", s.Refunds);
        Row("cash.CUSTOMER_PAYMENT", s.CustomerPayments);
        Row("cash.CASH_IN", s.CashIn);
        Row("cash.CASH_OUT", s.CashOut);
        Row("cash.EXPENSE", s.Expenses);
        Row("cash.SUPPLIER_PAYMENT", s.SupplierPayments);
        _summary.Children.Add(new Border { Height = 1, Margin = new Thickness(0, 10, 0, 0), Background = (System.Windows.Media.Brush)FindResource("BorderBrush") });
        Row("col.expected", s.Expected, true);

        // Card / credit sales don't hit the drawer, but it's useful to see them
        var other = new TextBlock
        {
            Text = Loc.T("cash.other_sales", s.SalesCount, Fmt.Money(s.SalesTotal), Fmt.Money(s.CardSales), Fmt.Money(s.CreditSales)),
            Style = S("MutedText"),
            FontSize = 12,
            Margin = new Thickness(0, 10, 0, 0),
        };

        _summary.Children.Add(other);

        // Moves are loaded only for the open shift; in the no-shift branch the grid is emptied
        // instead.
        _moves.ItemsSource = Shifts.Moves(sh.Id);

        var inBtn = new Button { Content = Loc.T("cash.in") };
        // The sign passed here decides direction: 1 adds to the drawer, -1 takes from it.
        inBtn.Click += (_, _) => InOut(1);
        var outBtn = new Button { Content = Loc.T("cash.out"), Margin = new Thickness(8, 0, 0, 8) };
        outBtn.Click += (_, _) => InOut(-1);
        var closeBtn = new Button { Content = Loc.T("shift.close"), Style = S("Primary"), Margin = new Thickness(8, 0, 0, 8) };
        // The lambda captures the shift and the expected amount as they were at this Load, so
        // Close works on those values, not on a fresh fetch.
        closeBtn.Click += (_, _) => Close(sh, s.Expected);
        _buttons.Children.Add(inBtn);
        _buttons.Children.Add(outBtn);
        _buttons.Children.Add(closeBtn);

        // Closing someone else's shift needs the CASH permission and a role other than cashier
        var canClose = sh.UserId == Session.UserId || Session.Can("CASH") && Session.User!.Role != "CASHIER";
        closeBtn.IsEnabled = canClose;
    }

    /// <summary>
    /// Shows an amount-and-note dialog and stores the amount with the given sign. For a cash out of
    /// 2500 the call gets -2500. On success the page reloads and a saved toast appears.
    /// </summary>
    private void InOut(int sign)
    {
        var f = new FormDialog(Loc.T(sign > 0 ? "cash.in" : "cash.out"), 400)
            .Number("amt", Loc.T("col.amount"), null, true, false, true)
            .Text("note", Loc.T("col.note"), "", true);
        if (f.Ask() && Ui.Run(() => Shifts.CashInOut(sign * f.L("amt"), f.S("note"))))
        {
            Load();
            Ui.Toast(Loc.T("msg.saved"), true);
        }
    }

    /// <summary>
    /// Closes the given shift after a count. Cashiers get a blind count note instead of the
    /// expected amount; other roles see the expected value before entering what they counted.
    /// </summary>
    private void Close(Shift sh, long expected)
    {
        var showExpected = Session.User!.Role != "CASHIER";
        var f = new FormDialog(Loc.T("shift.close"), 440, Loc.T("shift.close"));
        if (showExpected)
        {
            f.Note(Loc.T("cash.expected_is", Fmt.MoneyC(expected)));
        }
        else
        {
            f.Note(Loc.T("cash.blind_count"));
        }
        f.Number("counted", Loc.T("col.counted"), null, true, false, false)
            .Text("note", Loc.T("col.note"))
            .Check("print", Loc.T("cash.print_report"), true);
        if (!f.Ask())
        {
            return;
        }
        var counted = f.L("counted");
        // The difference is counted minus expected. With expected 10000 and counted 9800 it is
        // -200, so the user must confirm; when the count matches exactly, no confirmation is
        // asked.
        var diff = counted - expected;
        if (diff != 0 && !Ui.Confirm(Loc.T("cash.diff_confirm", Fmt.MoneyC(diff)), false))
        {
            return;
        }
        // If the close fails, nothing is printed and the page is not reloaded.
        if (!Ui.Run(() => Shifts.Close(sh.Id, counted, f.S("note"))))
        {
            return;
        }
        // The report prints only after a successful close, so it carries the stored closing
        // figures.
        if (f.B("print"))
        {
            PrintShift(sh.Id);
        }
        // The success message repeats expected, counted and difference, then Load shows the
        // no-shift state or whatever Shifts.Current now returns.
        Ui.Success(Loc.T("cash.closed", Fmt.MoneyC(expected), Fmt.MoneyC(counted), Fmt.MoneyC(diff)));
        Load();
    }

    /// <summary>Z-report prints on a fixed black/white layout, sized from its own content.</summary>
    private static void PrintShift(long shiftId)
    {
        try
        {
            // The shift row is joined to users to get the username; the summary is computed
            // separately for the movement lines.
            var sh = Db.One<Shift>("SELECT s.*, u.username FROM shifts s LEFT JOIN users u ON u.id=s.user_id WHERE s.id=@shiftId", new { shiftId });
            var s = Shifts.Summary(shiftId);
            var roll = Printing.ReceiptPrinter.PaperWidth;
            // The panel is exactly the paper width and uses the current language's flow direction;
            // text defaults are set on the root so child blocks inherit them.
            var root = new StackPanel { Width = roll, Background = System.Windows.Media.Brushes.White, FlowDirection = Loc.I.Flow };
            System.Windows.Documents.TextElement.SetFontFamily(root, App.UiFont);
            System.Windows.Documents.TextElement.SetFontSize(root, 11.5);
            System.Windows.Documents.TextElement.SetForeground(root, System.Windows.Media.Brushes.Black);
            // Centered, wrapping header line helper for the report.
            TextBlock P(string t, double size = 11.5, bool b = false) => new()
            {
                Text = t, FontSize = size, FontWeight = b ? FontWeights.Bold : FontWeights.Normal,
                TextAlignment = TextAlignment.Center, Foreground = System.Windows.Media.Brushes.Black, TextWrapping = TextWrapping.Wrap,
            };
            void Bar(double h = 1, double m = 6) => root.Children.Add(new Border { Height = h, Background = System.Windows.Media.Brushes.Black, Margin = new Thickness(0, m, 0, m) });
            // Report row helper; a null value prints an empty amount, which is what counted and
            // difference show for a shift that is still open.
            void Row(string k, long? v, bool b = false)
            {
                var row = new DockPanel();
                var val = new TextBlock
                {
                    Text = v == null ? "" : Fmt.Money(v.Value),
                    FlowDirection = FlowDirection.LeftToRight,
                    FontWeight = b ? FontWeights.Bold : FontWeights.Normal,
                    Foreground = System.Windows.Media.Brushes.Black,
                };
                DockPanel.SetDock(val, Dock.Right);
                row.Children.Add(val);
                row.Children.Add(new TextBlock { Text = Loc.T(k), Foreground = System.Windows.Media.Brushes.Black, FontWeight = b ? FontWeights.Bold : FontWeights.Normal });
                root.Children.Add(row);
            }

            root.Children.Add(P(Settings.Get("market_name", "")!, 15, true));
            root.Children.Add(P(Loc.T("cash.z_report") + " #" + shiftId, 13, true));
            // An open shift has no ClosedAt, so an ellipsis stands in for the end time.
            root.Children.Add(P(sh!.OpenedAt + " → " + (sh.ClosedAt ?? "…"), 11.5));
            root.Children.Add(P(sh.Username!, 11.5));
            Bar();

            Row("cash.sales_count", s.SalesCount);
            Row("cash.sales_total", s.SalesTotal);
            Row("pay.CARD", s.CardSales);
            Row("pay.CREDIT", s.CreditSales);
            Bar();
            Row("col.opening_cash", s.Opening);
            Row("cash.SALE", s.CashSales);
            Row("cash.REFUND", s.Refunds);
            Row("cash.CUSTOMER_PAYMENT", s.CustomerPayments);
            Row("cash.CASH_IN", s.CashIn);
            Row("cash.CASH_OUT", s.CashOut);
            Row("cash.EXPENSE", s.Expenses);
            Row("cash.SUPPLIER_PAYMENT", s.SupplierPayments);
            Bar();
            // The stored expected amount is used when present; otherwise the live summary value
            // fills in.
            Row("col.expected", sh.ExpectedCash ?? s.Expected, true);
            Row("col.counted", sh.CountedCash, true);
            Row("col.difference", sh.Difference, true);
            root.Children.Add(P(DateTime.Now.ToString("yyyy-MM-dd HH:mm"), 9));

            // The panel is never placed in a window, so it is laid out here at the roll width
            // before PrintVisual renders it.
            Printing.PrintUtil.Measure(root, roll);
            var printer = Settings.Get("printer", "");
            var dlg = Printing.PrintUtil.DialogFor(printer);
            // A configured printer prints straight away; with no printer set, the user picks one
            // in the dialog, and cancelling ends without printing.
            if (string.IsNullOrWhiteSpace(printer) && dlg.ShowDialog() != true)
            {
                return;
            }
            dlg.PrintVisual(root, "Shift report");
        }
        catch (Exception ex)
        {
            Log.Error("shift print", ex);
            Ui.Error(Loc.T("print.failed") + "\n" + ex.Message);
        }
    }
}
