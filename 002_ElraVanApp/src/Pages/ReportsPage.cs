/*
 * Builds a reports screen with a list of report kinds on the left and, on the right, date filters,
 * quick-range buttons, Excel/PDF/print buttons, a title, a summary line and a data grid. Choosing
 * a kind, pressing show or a quick-range button calls Run, which builds the report through
 * Reports.Build and stores it in _current before filling the title, summary and grid. Export and
 * print read _current, so they do nothing until a build has succeeded. The first build comes from
 * OnShown.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ElraVan.App.Printing;
using ElraVan.App.Views;
using ElraVan.Core.Services;
using static ElraVan.App.Loc;

// ── شاشة التقارير:«شاشة واحدة + قائمة خيارات يسار» كـ Windows فعلياً ─
namespace ElraVan.App.Pages;

public class ReportsPage : UserControl, IPage
{
    /// <summary>
    /// Last successfully built report, shared by Run, Export and the print button; it stays null
    /// until a build completes.
    /// </summary>
    private ReportTable? _current;

    public ReportsPage()
    {
        // Both pickers start on today, so the first report covers a single day.
        _from.SelectedDate = DateTime.Today; _to.SelectedDate = DateTime.Today;
        _title.Style = P.S("H2"); _summary.Style = P.S("MutedText");
        var grid = new Grid();
        // Three columns: 250 for the kind list, a 14-wide gap, and the rest for the report area.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());

        // قائمة التقارير
        _kinds.ItemsSource = Reports.Kinds.Select(k => new KeyValuePair<string, string>(k, T("rep." + k))).ToList();
        _kinds.DisplayMemberPath = nameof(KeyValuePair<string, string>.Value);
        _kinds.SelectedValuePath = nameof(KeyValuePair<string, string>.Key);
        // The first kind is selected before the handler below is attached, so constructing the
        // page does not build a report.
        _kinds.SelectedIndex = 0;
        _kinds.SelectionChanged += (_, _) => Run();
        grid.Children.Add(new Border { Style = P.S("Card"), Padding = new Thickness(8), Child = _kinds });

        var right = new DockPanel();
        var exportBar = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
        var actions = new StackPanel { Orientation = Orientation.Horizontal };
        var xl = new Button { Content = Ui.IconText("\uE9F9", "Excel") };
        xl.Click += (_, _) => Export("xlsx");
        var pdf = new Button { Content = Ui.IconText("\uEA90", "PDF"), Margin = new Thickness(6, 0, 0, 0) };
        pdf.Click += (_, _) => Export("pdf");
        var prt = new Button { Content = Ui.IconText("\uE749", T("btn.print")), Margin = new Thickness(6, 0, 0, 0) };
        prt.Click += (_, _) => { if (_current != null) Ui.Run(() => ReportDoc.Print(_current)); };
        actions.Children.Add(xl); actions.Children.Add(pdf); actions.Children.Add(prt);
        DockPanel.SetDock(actions, Dock.Right);
        exportBar.Children.Add(actions);

        var filters = new WrapPanel();
        filters.Children.Add(_from); filters.Children.Add(_to);
        var show = new Button { Content = T("btn.show"), Style = P.S("Primary"), Margin = new Thickness(8, 0, 0, 0) };
        show.Click += (_, _) => Run();
        filters.Children.Add(show);
        // Quick ranges are computed at click time. For this_week, DayOfWeek counts from Sunday as
        // 0, so on a Wednesday (3) the start goes back three days to Sunday. For last_month, a day
        // in March gives February 1 through March 1 minus one day, and in January the start rolls
        // back to December of the previous year.
        foreach (var (key, range) in new (string key, Func<(DateTime, DateTime)> range)[]
        {
            ("rep.today", () => (DateTime.Today, DateTime.Today)),
            ("rep.this_week", () => (DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek), DateTime.Today)),
            ("rep.this_month", () => (new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), DateTime.Today)),
            ("rep.last_month", () => { var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
                return (first, first.AddMonths(1).AddDays(-1)); })
        })
        {
            var b = new Button { Content = T(key), Style = P.S("Ghost"), Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(10, 4, 10, 4) };
            b.Click += (_, _) => { var (a, z) = range(); _from.SelectedDate = a; _to.SelectedDate = z; Run(); };
            filters.Children.Add(b);
        }
        exportBar.Children.Add(filters);
        DockPanel.SetDock(exportBar, Dock.Top);
        right.Children.Add(exportBar);

        var heading = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
        heading.Children.Add(_title); heading.Children.Add(_summary);
        DockPanel.SetDock(heading, Dock.Top); right.Children.Add(heading);
        // As the last child of the DockPanel, the grid card fills whatever space the docked bars
        // leave.
        right.Children.Add(new Border { Style = P.S("Card"), Padding = new Thickness(8), Child = _grid });
        Grid.SetColumn(right, 2); grid.Children.Add(right);
        Content = grid;
    }

    public void OnShown() => Run();

    /// <summary>
    /// Field initializers run before the constructor body, so these controls already exist when it
    /// uses them.
    /// </summary>
    private readonly ListBox _kinds = new();
    private readonly DatePicker _from = new() { Width = 150, Margin = new Thickness(0, 0, 0, 6) }, _to = new() { Width = 150, Margin = new Thickness(8, 0, 0, 6) };
    private readonly DataGrid _grid = new();
    private readonly TextBlock _title = new(), _summary = new() { TextWrapping = TextWrapping.Wrap };

    private void Run()
    {
        // Nothing is built while no kind is selected.
        if (_kinds.SelectedValue is not string kind) return;
        // _current is assigned only if Build returns; when Ui.Run reports false, the grid keeps
        // its previous content. An empty picker counts as today.
        if (!Ui.Run(() => _current = Reports.Build(kind, _from.SelectedDate ?? DateTime.Today, _to.SelectedDate ?? DateTime.Today))) return;
        _title.Text = T(_current!.TitleKey);
        // Each summary label gets a leading '@' unless it already has one before going through
        // Cell, and the pairs are joined with five spaces.
        _summary.Text = string.Join("     ", _current.Summary.Select(s => Cell(s.Item1.StartsWith('@') ? s.Item1 : "@" + s.Item1) + ": " + s.Item2));
        _grid.Columns.Clear();
        for (int c = 0; c < _current.Columns.Count; c++)
        {
            _grid.Columns.Add(new DataGridTextColumn
            {
                Header = T(_current.Columns[c]),
                Binding = new System.Windows.Data.Binding($"[{c}]"),
                Width = new DataGridLength(c == 0 ? 2 : 1, DataGridLengthUnitType.Star),
                ElementStyle = _current.Numeric[c] ? P.S("NumCell") : null
            });
        }
        // Non-string values in numeric columns go through ReportDoc.FormatNum. Every other value
        // goes through Cell.
        var rows = _current.Rows.Select(r => r.Select((v, i) => _current.Numeric[i] && v is not string ? ReportDoc.FormatNum(v) : Cell(v)).ToArray()).ToList();
        // The totals row, when present, is formatted the same way and appended as the last grid
        // row.
        if (_current.Totals != null) rows.Add(_current.Totals.Select((v, i) => _current.Numeric[i] && v is not string ? ReportDoc.FormatNum(v) : Cell(v)).ToArray());
        _grid.ItemsSource = rows;
    }

    private void Export(string ext)
    {
        if (_current == null) return;
        // The name is the title key without "rep." plus both dates as yyyyMMdd. An empty picker
        // leaves its part blank.
        var name = $"{_current.TitleKey.Replace("rep.", "")}-{_from.SelectedDate:yyyyMMdd}-{_to.SelectedDate:yyyyMMdd}.{ext}";
        var path = Ui.SaveFile(name, ext == "pdf" ? "PDF|*.pdf" : "Excel|*.xlsx");
        // A null path ends the export without writing anything.
        if (path == null) return;
        if (Ui.Run(() => { if (ext == "pdf") ReportDoc.ExportPdf(_current, path); else ReportDoc.ExportExcel(_current, path); }))
        {
            // Auditing, the toast and opening the folder happen only after the export succeeds.
            Audit.Write("report.export", Path.GetFileName(path));
            Ui.Toast(T("msg.exported"));
            Ui.OpenInExplorer(path);
        }
    }
}
