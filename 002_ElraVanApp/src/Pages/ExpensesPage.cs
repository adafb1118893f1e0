/*
 * Builds an expense page entirely in code: a date range with a show button, add and delete
 * actions, a grid of expenses and a count-and-total line. Load queries Expenses.List for the
 * chosen range and is rerun on showing the page, on the show button and after every successful add
 * or delete. Both add and delete also ask the hosting MainWindow to refresh its shift state.
 */
using System.Windows;
using System.Windows.Controls;
using ElraVan.App.Views;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Pages;

/// <summary>المصروفات — مصاريف تشغيلية متفرقة مع تمييز ما خُصم من الدرج.</summary>
public class ExpensesPage : UserControl, IPage
{
    /// <summary>
    /// Looks up a style in application resources. FindResource throws if the key is missing.
    /// </summary>
    private static Style S(string k) => (Style)Application.Current.FindResource(k);
    private readonly DataGrid _grid = new();
    private readonly DatePicker _from = new() { Width = 145, FlowDirection = FlowDirection.LeftToRight };
    private readonly DatePicker _to = new() { Width = 145, FlowDirection = FlowDirection.LeftToRight, Margin = new Thickness(8, 0, 0, 0) };
    private readonly TextBlock _sum = new();

    public ExpensesPage()
    {
        // The default range runs from the first day of the current month to today.
        _from.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        _to.SelectedDate = DateTime.Today;
        var dock = new DockPanel();
        var top = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
        var add = new Button { Content = Ui.IconText("\uE710", Loc.T("exp.add")), Style = S("Primary") };
        add.Click += (_, _) => Add();
        var del = new Button { Content = Loc.T("btn.delete"), Style = S("DangerBtn"), Margin = new Thickness(0, 0, 6, 0) };
        del.Click += (_, _) => Delete();
        var acts = new StackPanel { Orientation = Orientation.Horizontal };
        acts.Children.Add(del);
        acts.Children.Add(add);
        DockPanel.SetDock(acts, Dock.Right);
        top.Children.Add(acts);
        var fromP = new StackPanel { Orientation = Orientation.Horizontal };
        fromP.Children.Add(_from);
        fromP.Children.Add(_to);
        var show = new Button { Content = Loc.T("btn.show"), Margin = new Thickness(8, 0, 0, 0) };
        show.Click += (_, _) => Load();
        fromP.Children.Add(show);
        // The filter panel is added after the right-docked actions, so as the last child it takes
        // the remaining width.
        top.Children.Add(fromP);
        DockPanel.SetDock(top, Dock.Top);
        dock.Children.Add(top);
        _sum.Style = S("MutedText"); _sum.Margin = new Thickness(4, 8, 0, 0);
        // The total line is docked to the bottom before the grid card is added, which leaves the
        // card as the last child filling the rest.
        DockPanel.SetDock(_sum, Dock.Bottom);
        dock.Children.Add(_sum);
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.date"), Binding = new System.Windows.Data.Binding(nameof(Expense.CreatedAt)), Width = new DataGridLength(1.2, DataGridLengthUnitType.Star) });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.category"), Binding = new System.Windows.Data.Binding(nameof(Expense.Category)) { Converter = KeyConverter.Expense }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.amount"), Binding = new System.Windows.Data.Binding(nameof(Expense.AmountText)), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = S("NumCell") });
        _grid.Columns.Add(new DataGridCheckBoxColumn { Header = Loc.T("exp.from_drawer"), Binding = new System.Windows.Data.Binding(nameof(Expense.FromDrawer)), Width = new DataGridLength(0.8, DataGridLengthUnitType.Star) });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.note"), Binding = new System.Windows.Data.Binding(nameof(Expense.Note)), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.user"), Binding = new System.Windows.Data.Binding(nameof(Expense.Username)), Width = new DataGridLength(0.8, DataGridLengthUnitType.Star) });
        dock.Children.Add(new Border { Style = S("Card"), Padding = new Thickness(8), Child = _grid });
        Content = dock;
    }

    public void OnShown() => Load();

    private void Load()
    {
        // A cleared date picker falls back to today.
        var from = _from.SelectedDate ?? DateTime.Today;
        var to = _to.SelectedDate ?? DateTime.Today;
        var rows = Expenses.List(from, to);
        _grid.ItemsSource = rows;
        // With no rows, the summary reports a count of 0 and a zero total.
        _sum.Text = Loc.T("exp.summary", rows.Count, Fmt.MoneyC(rows.Sum(x => x.Amount)));
    }

    private void Add()
    {
        var f = new FormDialog(Loc.T("exp.add"))
            .Combo("cat", Loc.T("col.category"), Expenses.DefaultCategories.Select(c => new KeyValuePair<string, string>(c, Loc.T("exp." + c))))
            .Number("amt", Loc.T("col.amount"), null, true, false, true)
            .Check("drawer", Loc.T("exp.from_drawer"), Shifts.Current() != null)
            .Text("note", Loc.T("col.note"));
        // A cancelled dialog saves nothing.
        if (!f.Ask()) return;
        // Ui.Run's result gates the reload, toast and shift refresh, so they happen only when
        // Expenses.Add succeeds.
        if (Ui.Run(() => Expenses.Add(f.S("cat"), f.L("amt"), f.B("drawer"), f.S("note"))))
        {
            Load();
            Ui.Toast(Loc.T("msg.saved"), true);
            (Window.GetWindow(this) as MainWindow)?.RefreshShift();
        }
    }

    private void Delete()
    {
        // Nothing happens unless an Expense row is selected and the user confirms.
        if (_grid.SelectedItem is not Expense e || !Ui.Confirm(Loc.T("exp.delete_confirm"), true)) return;
        if (Ui.Run(() =>
        {
            // Users with the OWNER role delete through OwnerTools. Everyone else, including a null
            // user, goes through Expenses.Delete.
            if (Session.User?.Role == "OWNER") OwnerTools.DeleteExpense(e.Id);
            else Expenses.Delete(e.Id);
        })) { Load(); (Window.GetWindow(this) as MainWindow)?.RefreshShift(); }
    }
}
