/*
 * Lists the application's user accounts in a grid and opens modal dialogs to add or edit a user,
 * change the signed-in user's own password, and view the last 30 days of audit entries. The grid
 * is filled only in OnShown, which re-reads Auth.Users(). The Edit method also calls OnShown after
 * each save attempt, so the grid always shows the stored state. The Edit and OwnPassword dialogs
 * pass their results to the Auth service, wrapped in Ui.Run.
 */
using System.Windows;
using System.Windows.Controls;
using ElraVan.App.Views;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Pages;

public class UsersPage : UserControl, IPage
{
    private readonly DataGrid _grid = new();
    /// <summary>
    /// Builds a toolbar docked at the top, with the grid filling the rest of the panel. Columns
    /// bind by property-name strings, so renaming a User property silently empties its column.
    /// </summary>
    public UsersPage()
    {
        var panel = new DockPanel();
        var bar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };
        var add = new Button { Content = Ui.IconText("\uE710", Loc.T("usr.add")), Style = P.S("Primary") };
        add.Click += (_, _) => Edit(null);
        var edit = new Button { Content = Loc.T("btn.edit"), Margin = new Thickness(8, 0, 0, 0) };
        // Edit and double-click act only when a row is selected; otherwise they do nothing.
        edit.Click += (_, _) => { if (_grid.SelectedItem is User u) Edit(u); };
        var pwd = new Button { Content = Loc.T("usr.change_own_password"), Margin = new Thickness(8, 0, 0, 0) };
        pwd.Click += (_, _) => OwnPassword();
        var audit = new Button { Content = Loc.T("usr.audit"), Margin = new Thickness(8, 0, 0, 0) };
        audit.Click += (_, _) => ShowAudit();
        bar.Children.Add(add); bar.Children.Add(edit); bar.Children.Add(pwd); bar.Children.Add(audit);
        DockPanel.SetDock(bar, Dock.Top); panel.Children.Add(bar);
        _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = Loc.T("usr.full_name"), Binding = new System.Windows.Data.Binding("FullName"), Width = new DataGridLength(1.5, DataGridLengthUnitType.Star) });
        _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = Loc.T("login.username"), Binding = new System.Windows.Data.Binding("Username"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = Loc.T("usr.role"), Binding = new System.Windows.Data.Binding("Role") { Converter = ElraVan.App.KeyConverter.Role }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        _grid.Columns.Add(new System.Windows.Controls.DataGridCheckBoxColumn { Header = Loc.T("prod.active"), Binding = new System.Windows.Data.Binding("Active"), Width = new DataGridLength(0.6, DataGridLengthUnitType.Star) });
        _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = Loc.T("usr.last_login"), Binding = new System.Windows.Data.Binding("LastLogin"), Width = new DataGridLength(1.2, DataGridLengthUnitType.Star) });
        _grid.MouseDoubleClick += (_, _) => { if (_grid.SelectedItem is User u) Edit(u); };
        panel.Children.Add(new System.Windows.Controls.Border { Style = P.S("Card"), Padding = new Thickness(8), Child = _grid });
        Content = panel;
    }

    public void OnShown() => _grid.ItemsSource = Auth.Users();

    /// <summary>
    /// A null argument means a new user; an existing user object is modified in place before
    /// saving.
    /// </summary>
    private void Edit(User? u)
    {
        bool isNew = u == null;
        var meOwner = Session.User?.Role == "OWNER";
        // Only an OWNER may open another OWNER's account.
        if (u != null && u.Role == "OWNER" && !meOwner) { Ui.Error(Loc.T("err.owner_locked")); return; }
        // The account named by Auth.FirstOwner keeps its role, name, username and active flag,
        // because those controls are disabled or read-only below.
        bool isFirstOwner = u != null && u.Username == Auth.FirstOwner();
        // A new user starts as an active CASHIER with that role's default permissions ticked.
        u ??= new User { Role = "CASHIER", Active = true, Permissions = string.Join(",", Perm.Defaults("CASHIER")) };
        // A missing license or a MaxUsers of 0 means no limit. For example, with MaxUsers 5 and
        // five active users, adding a sixth is refused. This check applies only when adding.
        var lic = App.License?.Info?.MaxUsers ?? 0;
        if (isNew && lic > 0 && Auth.Users().Count(x => x.Active) >= lic) { Ui.Error(Loc.T("usr.license_limit", lic)); return; }
        // Non-owners are never offered the OWNER role. Each item's Key holds the stored role code
        // and its Value holds the localized label.
        var role = new System.Windows.Controls.ComboBox
        {
            IsEnabled = !isFirstOwner,
            ItemsSource = Roles.All.Where(r => meOwner || r != "OWNER")
                .Select(r => new KeyValuePair<string, string>(r, Loc.T("role." + r))).ToList(),
            DisplayMemberPath = "Value", SelectedValuePath = "Key", SelectedValue = u.Role
        };
        var checksPanel = new WrapPanel();
        // One checkbox per known permission, initially ticked according to the user's current
        // grants.
        var boxes = Perm.All.ToDictionary(p => p, p => new System.Windows.Controls.CheckBox
        {
            Content = Loc.T("perm." + p),
            IsChecked = u.Has(p),
            Margin = new Thickness(0, 0, 16, 10),
            MinWidth = 180
        });
        foreach (var c in boxes.Values) checksPanel.Children.Add(c);
        // Changing the role replaces every tick with that role's defaults, discarding manual
        // changes made before the switch.
        role.SelectionChanged += (_, _) =>
        {
            var def = Perm.Defaults((string)role.SelectedValue!);
            foreach (var (p, cb) in boxes) cb.IsChecked = def.Contains(p);
        };

        var dlg = new FormDialog(isNew ? Loc.T("usr.add") : Loc.T("usr.edit"), 620)
            .Text("name", Loc.T("usr.full_name"), u.FullName, required: true)
            .Text("user", Loc.T("login.username"), u.Username, required: true)
            .Password("pwd", isNew ? Loc.T("login.password") : Loc.T("usr.new_password_optional"), required: isNew)
            .Custom(Loc.T("usr.role"), role)
            .Custom(Loc.T("usr.permissions"), checksPanel)
            .Check("active", Loc.T("prod.active"), u.Active);
        dlg.Get<System.Windows.Controls.TextBox>("user").FlowDirection = System.Windows.FlowDirection.LeftToRight;
        if (isFirstOwner)
        {
            dlg.Get<System.Windows.Controls.TextBox>("user").IsReadOnly = true;
            dlg.Get<System.Windows.Controls.TextBox>("name").IsReadOnly = true;
            dlg.Get<System.Windows.Controls.CheckBox>("active").IsEnabled = false;
        }
        if (!dlg.Ask()) return;
        u.FullName = dlg.S("name");
        u.Username = dlg.S("user");
        u.Role = (string)role.SelectedValue!;
        u.Active = dlg.B("active");
        // Permissions are stored as a comma-separated list of the ticked permission keys.
        u.Permissions = string.Join(",", boxes.Where(b => b.Value.IsChecked == true).Select(b => b.Key));
        // The grid is reloaded either way, so a failed save leaves no unsaved edits on show; the
        // toast only when the save succeeds.
        if (Ui.Run(() => Auth.Save(u, dlg.S("pwd")))) { OnShown(); Ui.Toast(Loc.T("msg.saved"), true); }
        else OnShown();
    }

    private void OwnPassword()
    {
        var dlg = new FormDialog(Loc.T("usr.change_own_password"), 400)
            .Password("old", Loc.T("usr.old_password"), required: true)
            .Password("new", Loc.T("usr.new_password"), required: true)
            .Password("new2", Loc.T("usr.password_again"), required: true);
        if (!dlg.Ask()) return;
        // The match is checked only after the dialog closes, so on a mismatch the user must reopen
        // it and type everything again.
        if (dlg.S("new") != dlg.S("new2")) { Ui.Error(Loc.T("err.password_mismatch")); return; }
        // Verifying the old password is left to Auth.ChangeOwnPassword; a success message appears
        // only when Ui.Run reports success.
        if (Ui.Run(() => Auth.ChangeOwnPassword(dlg.S("old"), dlg.S("new")))) Ui.Success(Loc.T("msg.saved"));
    }

    private void ShowAudit()
    {
        var g = new DataGrid { Height = 520 };
        g.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = Loc.T("col.date"), Binding = new System.Windows.Data.Binding("CreatedAt"), Width = new DataGridLength(1.1, DataGridLengthUnitType.Star) });
        g.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = Loc.T("col.user"), Binding = new System.Windows.Data.Binding("Username"), Width = new DataGridLength(0.8, DataGridLengthUnitType.Star) });
        g.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = Loc.T("col.type"), Binding = new System.Windows.Data.Binding("Action"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        g.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = Loc.T("col.note"), Binding = new System.Windows.Data.Binding("Details"), Width = new DataGridLength(2.5, DataGridLengthUnitType.Star) });
        // Both bounds are midnight values, from 30 days before today up to the start of today.
        g.ItemsSource = Audit.List(DateTime.Today.AddDays(-30), DateTime.Today);
        // The dialog is read-only and shows a Close button; its result is ignored.
        new FormDialog(Loc.T("usr.audit"), 1000, Loc.T("btn.close")).Custom(null!, g).Ask();
    }
}
