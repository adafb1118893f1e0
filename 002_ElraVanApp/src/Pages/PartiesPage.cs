/*
 * Builds a two-pane WPF page for customers or suppliers, fixed by the constructor flag: a
 * filterable grid of parties on the left and the selected party's details, balance and ledger on
 * the right. Typing in the search box restarts a 250 ms timer whose tick calls Load, so the list
 * is re-queried only once typing pauses. The debtors box reloads at once. Selecting a row calls
 * ShowDetail, which re-reads that party by Id before filling the right pane. Edits, payments and
 * owner payment removals reload through Load and then put back the previous selection by list
 * position; payments also ask the main window to refresh its shift.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ElraVan.App.Views;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Pages;

/// <summary>
/// Customers / suppliers: a searchable list with running balance + statement (ledger) on the
/// right. Used for both screens — <paramref name="customers"/> toggles the wording, the
/// payment dialog and whether credit-limit matters.
/// </summary>
public class PartiesPage : UserControl, IPage
{
    /// <summary>
    /// Set once in the constructor. It picks the data source, the extra credit-limit column, the
    /// payment dialog and the export sheet for the page's whole life.
    /// </summary>
    private readonly bool _customers;
    private readonly TextBox _search = new();
    private readonly CheckBox _debtors = new();
    private readonly DataGrid _list = new();
    private readonly DataGrid _ledger = new();
    private readonly TextBlock _title = new(), _sub = new();
    private readonly TextBlock _balance = new() { FontSize = 26, FontWeight = FontWeights.Bold, FlowDirection = System.Windows.FlowDirection.LeftToRight };
    private readonly TextBlock _total = new();
    /// <summary>
    /// Starts disabled so pay, edit and delete cannot run before a row is picked. ShowDetail
    /// enables it whenever the list has a selection.
    /// </summary>
    private readonly StackPanel _actions = new() { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0), IsEnabled = false };
    /// <summary>
    /// Debounce timer for the search box. The Tick handler stops it, so it fires at most once per
    /// pause.
    /// </summary>
    private readonly DispatcherTimer _t = new() { Interval = System.TimeSpan.FromMilliseconds(250) };

    public PartiesPage(bool customers)
    {
        _customers = customers;
        _title.Style = (Style)Application.Current.FindResource("H2");
        _sub.Style = (Style)Application.Current.FindResource("MutedText");
        _total.Style = _sub.Style;
        _search.Tag = Loc.T(customers ? "cust.search" : "sup.search");
        _search.Width = 260;
        _debtors.Content = Loc.T("cust.only_debtors");
        _debtors.Margin = new Thickness(12, 0, 0, 0);
        _debtors.VerticalAlignment = VerticalAlignment.Center;

        // Stop followed by Start resets the countdown. If five characters are typed 100 ms apart,
        // only one Load runs, 250 ms after the last key.
        _search.TextChanged += (_, _) => { _t.Stop(); _t.Start(); };
        _debtors.Click += (_, _) => Load();
        // Stopping first makes the timer one-shot; without it Load would repeat every 250 ms.
        _t.Tick += (_, _) => { _t.Stop(); Load(); };

        var root = new Grid();
        // The list gets 1.2 star, then a 14 px gutter, then the detail 1 star. The left pane stays
        // in column 0 by default and the detail card is placed in column 2 further down.
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // ---- Left: list ----
        DockPanel left = new();
        var top = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
        var add = new Button { Content = Ui.IconText("\uE710", Loc.T(customers ? "cust.new" : "sup.new")), Style = (Style)Application.Current.FindResource("Primary") };
        // The editor returns null when cancelled, so the list reloads only after a save.
        add.Click += (_, _) => { if ((customers ? PartyForms.EditCustomer(null) != null : PartyForms.EditSupplier(null) != null)) Load(); };
        var export = new Button { Content = Loc.T("btn.export_excel"), Margin = new Thickness(0, 0, 6, 0) };
        export.Click += (_, _) => Export();
        var acts = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        acts.Children.Add(export); acts.Children.Add(add);
        DockPanel.SetDock(acts, Dock.Right);
        top.Children.Add(acts);

        var filters = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        filters.Children.Add(_search);
        if (customers) filters.Children.Add(_debtors);
        top.Children.Add(filters);
        DockPanel.SetDock(top, Dock.Top);
        left.Children.Add(top);
        // Docked children must be added before the list's Border. DockPanel gives the remaining
        // space to its last child.
        DockPanel.SetDock(_total, Dock.Bottom);
        _total.Margin = new Thickness(4, 8, 0, 0);
        left.Children.Add(_total);

        _list.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.name"), Binding = new Binding("Name"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
        _list.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.phone"), Binding = new Binding("Phone"), Width = new DataGridLength(1.2, DataGridLengthUnitType.Star) });
        // Credit limit is meaningful for customers only.
        if (customers)
            _list.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.credit_limit"), Binding = new Binding("CreditLimitText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = (Style)Application.Current.FindResource("NumCell") });
        // The cell shows formatted text, but SortMemberPath sorts on the numeric Balance. A debt
        // of 1,000 therefore sorts after 900 rather than by string order.
        _list.Columns.Add(new DataGridTextColumn { Header = Loc.T(customers ? "cust.debt" : "sup.due"), Binding = new Binding("BalanceText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), SortMemberPath = "Balance", ElementStyle = (Style)Application.Current.FindResource("NumCell") });
        _list.SelectionChanged += (_, _) => ShowDetail();
        _list.MouseDoubleClick += (_, _) => EditSelected();
        left.Children.Add(new Border { Style = (Style)Application.Current.FindResource("Card"), Padding = new Thickness(8), Child = _list });
        root.Children.Add(left);

        // ---- Right: detail + ledger ----
        DockPanel right = new();
        var head = new StackPanel();
        head.Children.Add(_title);
        head.Children.Add(_sub);
        var balanceCard = new Border
        {
            CornerRadius = new CornerRadius(12), Padding = new Thickness(16, 10, 16, 10),
            Margin = new Thickness(0, 12, 0, 0),
        };
        // A resource reference, unlike a one-time FindResource, lets the background follow later
        // changes to the AccentSoft resource.
        balanceCard.SetResourceReference(Border.BackgroundProperty, "AccentSoft");
        balanceCard.Child = new StackPanel { Children = { new TextBlock { Text = Loc.T(customers ? "cust.debt" : "sup.due"), Style = (Style)Application.Current.FindResource("Label") }, _balance } };
        head.Children.Add(balanceCard);
        var pay = new Button { Content = Ui.IconText("\uE8C7", Loc.T(customers ? "cust.receive" : "sup.pay")), Style = (Style)Application.Current.FindResource("Primary") };
        pay.Click += (_, _) => Payment();
        var edit = new Button { Content = Loc.T("btn.edit"), Margin = new Thickness(8, 0, 0, 0) };
        edit.Click += (_, _) => EditSelected();
        var del = new Button { Content = Loc.T("btn.delete"), Style = (Style)Application.Current.FindResource("DangerBtn"), Margin = new Thickness(8, 0, 0, 0) };
        del.Click += (_, _) => Delete();
        _actions.Children.Add(pay); _actions.Children.Add(edit); _actions.Children.Add(del);
        head.Children.Add(_actions);
        head.Children.Add(new TextBlock { Text = Loc.T("cust.statement"), Style = (Style)Application.Current.FindResource("H2"), Margin = new Thickness(0, 18, 0, 8) });
        DockPanel.SetDock(head, Dock.Top);
        right.Children.Add(head);

        _ledger.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.date"), Binding = new Binding("Date"), Width = new DataGridLength(1.3, DataGridLengthUnitType.Star) });
        // The converter affects only the displayed text. The raw Kind value stays on the row and
        // is compared with "PAYMENT" in the owner menu.
        _ledger.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.type"), Binding = new Binding("Kind") { Converter = KeyConverter.Ledger }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        _ledger.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.ref"), Binding = new Binding("Ref"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        _ledger.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.debit"), Binding = new Binding("DebitText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = (Style)Application.Current.FindResource("NumCell") });
        _ledger.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.credit_col"), Binding = new Binding("CreditText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = (Style)Application.Current.FindResource("NumCell") });
        _ledger.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.balance"), Binding = new Binding("RunningText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = (Style)Application.Current.FindResource("NumCell") });
        right.Children.Add(_ledger);

        // Owner can strike a mistaken payment off the ledger (balance recalculates).
        if (Core.Services.Session.User?.Role == "OWNER")
        {
            var delPayment = new MenuItem { Header = Loc.T("ceo.delete_payment") };
            delPayment.Click += (_, _) =>
            {
                // Only PAYMENT lines whose Ref is a number, with or without a leading '#',
                // qualify. For example, "#42" gives pid 42, while a null or non-numeric Ref shows
                // the toast and stops.
                if (_ledger.SelectedItem is not LedgerLine l || l.Kind != "PAYMENT" || !long.TryParse((l.Ref ?? "").TrimStart('#'), out var pid))
                { Ui.Toast(Loc.T("ceo.only_payments"), false); return; }
                if (!Ui.Confirm(Loc.T("ceo.delete_payment_confirm", Core.Fmt.Money(l.Credit)))) return;
                // The page, customers or suppliers, decides which payment routine runs.
                if (Ui.Run(() => { if (_customers) Core.Services.OwnerTools.DeleteCustomerPayment(pid); else Core.Services.OwnerTools.DeleteSupplierPayment(pid); }))
                {
                    // Load replaces ItemsSource. Setting the old index again selects a row, so
                    // ShowDetail refreshes the balance and ledger after the payment is removed.
                    int keep = _list.SelectedIndex; Load(); _list.SelectedIndex = keep;
                    (Window.GetWindow(this) as MainWindow)?.RefreshShift();
                }
            };
            // The menu is attached only when the session role is OWNER, so other users have no
            // route to this deletion.
            _ledger.ContextMenu = new ContextMenu { Items = { delPayment } };
            _ledger.ToolTip = Loc.T("ceo.right_click_hint");
        }

        var detailCard = new Border { Style = (Style)Application.Current.FindResource("Card"), Child = right };
        Grid.SetColumn(detailCard, 2);
        root.Children.Add(detailCard);
        Content = root;
        _title.Text = Loc.T("sales.select");
    }

    /// <summary>
    /// The list reloads every time the page is shown, picking up changes made on other pages.
    /// </summary>
    public void OnShown() => Load();

    /// <summary>
    /// Re-queries the parties and replaces the grid source. The footer sums only positive balances:
    /// rows with 500, -200 and 300 show a count of 3 and a total of 800.
    /// </summary>
    private void Load()
    {
        if (_customers)
        {
            // IsChecked is a nullable bool, so the comparison treats both null and false as
            // unchecked.
            var rows = Customers.List(_search.Text, _debtors.IsChecked == true);
            _list.ItemsSource = rows;
            _total.Text = Loc.T("cust.total_debt", rows.Count,
                Fmt.MoneyC(rows.Where(c => c.Balance > 0).Sum(c => c.Balance)));
        }
        else
        {
            var rows = Suppliers.List(_search.Text);
            _list.ItemsSource = rows;
            _total.Text = Loc.T("sup.total_due", rows.Count,
                Fmt.MoneyC(rows.Where(c => c.Balance > 0).Sum(c => c.Balance)));
        }
    }

    private void ShowDetail()
    {
        // Actions follow the presence of a selection; the branches below fill the pane only for a
        // Customer or a Supplier row.
        _actions.IsEnabled = _list.SelectedItem != null;
        if (_list.SelectedItem is Customer cs)
        {
            // Re-fetched by Id so the balance and contact details come from the store, not from
            // the row object loaded with the list.
            cs = Customers.Get(cs.Id)!;
            _title.Text = cs.Name;
            // Blank parts are dropped before joining. A party with only a phone shows just the
            // phone, with no separator.
            _sub.Text = string.Join("  ·  ", new[] { cs.Phone, cs.Address }.Where(x => !string.IsNullOrWhiteSpace(x)));
            _balance.Text = Fmt.MoneyC(cs.Balance);
            _ledger.ItemsSource = Customers.Ledger(cs.Id);
        }
        else if (_list.SelectedItem is Supplier sp)
        {
            sp = Suppliers.Get(sp.Id)!;
            _title.Text = sp.Name;
            _sub.Text = string.Join("  ·  ", new[] { sp.Phone, sp.Address }.Where(x => !string.IsNullOrWhiteSpace(x)));
            _balance.Text = Fmt.MoneyC(sp.Balance);
            _ledger.ItemsSource = Suppliers.Ledger(sp.Id);
        }
    }

    private void EditSelected()
    {
        // The dialog gets a freshly read record. The result is null when nothing is selected or
        // the dialog returns null, and then nothing reloads.
        object? changed = _list.SelectedItem switch
        {
            Customer c => PartyForms.EditCustomer(Customers.Get(c.Id)),
            Supplier s => PartyForms.EditSupplier(Suppliers.Get(s.Id)),
            _ => null,
        };
        if (changed != null)
        {
            int keep = _list.SelectedIndex;
            Load();
            _list.SelectedIndex = keep;
        }
    }

    private void Delete()
    {
        // The name comes from whichever party type is selected. A null name means no selection,
        // and the method returns before asking for confirmation.
        string? name = (_list.SelectedItem as Customer)?.Name ?? (_list.SelectedItem as Supplier)?.Name;
        if (name == null || !Ui.Confirm(Loc.T("cust.delete_confirm", name))) return;
        if (Ui.Run(() =>
        {
            // Parties are deactivated through the service, not removed here. The selection is not
            // put back after this reload.
            if (_list.SelectedItem is Customer c) Customers.Deactivate(c.Id);
            else if (_list.SelectedItem is Supplier s) Suppliers.Deactivate(s.Id);
        }))
            Load();
    }

    private void Payment()
    {
        if (_list.SelectedItem is Customer c)
        {
            c = Customers.Get(c.Id)!;
            // The amount is pre-filled with the current debt only when it is positive. A zero or
            // negative balance leaves the field empty.
            var f = new FormDialog(Loc.T("cust.receive") + " — " + c.Name, 420)
                .Note(Loc.T("cust.current_debt", Fmt.MoneyC(c.Balance)))
                .Number("amt", Loc.T("col.amount"), c.Balance > 0 ? c.Balance : null, true, false, true)
                .Combo("m", Loc.T("col.payment"), new[] { new KeyValuePair<string, string>("CASH", Loc.T("pay.CASH")), new KeyValuePair<string, string>("CARD", Loc.T("pay.CARD")) })
                .Text("note", Loc.T("col.note"));
            if (!f.Ask()) return;
            // The list reloads and the shift refreshes only when Ui.Run reports true.
            if (Ui.Run(() => Customers.ReceivePayment(c.Id, f.L("amt"), f.S("m"), f.S("note"))))
            {
                Ui.Toast(Loc.T("msg.saved"), true);
                int keep = _list.SelectedIndex;
                Load();
                _list.SelectedIndex = keep;
                (Window.GetWindow(this) as MainWindow)?.RefreshShift();
            }
        }
        else if (_list.SelectedItem is Supplier s)
        {
            s = Suppliers.Get(s.Id)!;
            // Suppliers get a paid-from-drawer checkbox, which defaults to unchecked, instead of
            // the cash/card choice given to customers.
            var f = new FormDialog(Loc.T("sup.pay") + " — " + s.Name, 420)
                .Note(Loc.T("sup.current_due", Fmt.MoneyC(s.Balance)))
                .Number("amt", Loc.T("col.amount"), s.Balance > 0 ? s.Balance : null, true, false, true)
                .Check("drawer", Loc.T("pur.paid_from_drawer"), false)
                .Text("note", Loc.T("col.note"));
            if (!f.Ask()) return;
            if (Ui.Run(() => Suppliers.Pay(s.Id, f.L("amt"), f.B("drawer"), f.S("note"))))
            {
                Ui.Toast(Loc.T("msg.saved"), true);
                int keep = _list.SelectedIndex;
                Load();
                _list.SelectedIndex = keep;
                (Window.GetWindow(this) as MainWindow)?.RefreshShift();
            }
        }
    }

    private void Export()
    {
        // The suggested name is the party kind plus today's date in yyyyMMdd form. A null path
        // means the save dialog was dismissed.
        string? path = Ui.SaveFile($"{(_customers ? "customers" : "suppliers")}-{System.DateTime.Now:yyyyMMdd}.xlsx", "Excel|*.xlsx");
        if (path == null) return;
        // The export queries again with no search text and no debtor filter, so it covers every
        // listed party regardless of the screen's filters. Suppliers get 0 for credit limit so
        // both sheets keep the same five columns.
        IEnumerable<object[]> rows = _customers
            ? Customers.List(null, false).Select(c => new object[] { c.Name, c.Phone ?? "", c.Address ?? "", c.CreditLimit, c.Balance })
            : Suppliers.List(null).Select(s => new object[] { s.Name, s.Phone ?? "", s.Address ?? "", 0L, s.Balance });
        // The file's folder is opened only when the write reports success.
        if (Ui.Run(() => MiniXlsx.Write(path, _customers ? "Customers" : "Suppliers",
            new[] { Loc.T("col.name"), Loc.T("col.phone"), Loc.T("set.address"), Loc.T("col.credit_limit"), Loc.T("col.balance") },
            rows, Loc.I.Lang != "en")))
            Ui.OpenInExplorer(path);
    }
}
