/*
 * Manages backups: the action bar creates manual backups in the default location or a chosen
 * folder, restores from a picked file, opens the backups folder and sends a backup to Google
 * Drive. For the owner, while demo data exists, it can also delete that data after a safety
 * backup. A grid lists existing backups with a restore button in each row. OnShown refills the
 * grid and summary from BackupService.List, and it runs again after each successful backup. Every
 * action goes through Ui.Run, and follow-up steps happen only when it returns true.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElraVan.App.Views;
using ElraVan.Core;
using ElraVan.Core.Services;

namespace ElraVan.App.Pages;

public class BackupPage : UserControl, IPage
{
    /// <summary>
    /// Both fields are filled by OnShown, not by the constructor, so they are empty until the host
    /// calls OnShown or a backup succeeds.
    /// </summary>
    private readonly DataGrid _grid = new();
    private readonly TextBlock _info = new();

    public BackupPage()
    {
        _info.Style = P.S("MutedText");
        var root = new DockPanel();

        var bar = new Border { Style = P.S("Card"), Margin = new Thickness(0, 0, 0, 14) };
        var panel = new StackPanel();
        panel.Children.Add(P.H2("backup.title"));
        panel.Children.Add(_info);
        var actions = new WrapPanel { Margin = new Thickness(0, 14, 0, 0) };

        var now = new Button { Content = Ui.IconText("\uE74E", Loc.T("backup.now")), Style = P.S("Primary"), Margin = new Thickness(0, 0, 8, 8) };
        // A null folder is passed straight through to BackupService.CreateBackup.
        now.Click += (_, _) => Create(null);
        var toUsb = new Button { Content = Ui.IconText("\uE88E", Loc.T("backup.to_usb")), Margin = new Thickness(0, 0, 8, 8) };
        toUsb.Click += (_, _) =>
        {
            var dir = Ui.PickFolder(Loc.T("backup.pick_folder"));
            if (dir != null) Create(dir);
        };
        var restore = new Button { Content = Ui.IconText("\uE777", Loc.T("backup.restore_file")), Style = P.S("DangerBtn"), Margin = new Thickness(0, 0, 8, 8) };
        restore.Click += (_, _) =>
        {
            var f = Ui.OpenFile("ElraVan backup|*.sdb|All|*.*");
            if (f != null) Restore(f);
        };
        var folder = new Button { Content = Ui.IconText("\uE838", Loc.T("backup.open_folder")), Margin = new Thickness(0, 0, 8, 8) };
        folder.Click += (_, _) => Ui.OpenInExplorer(AppPaths.Backups);
        actions.Children.Add(now);
        actions.Children.Add(toUsb);
        actions.Children.Add(restore);
        actions.Children.Add(folder);

        // Cloud backup (Google Drive)
        var drive = new Button { Content = Ui.IconText("\uE753", Loc.T("gd.now")), Margin = new Thickness(0, 0, 8, 8) };
        drive.Click += (_, _) =>
        {
            // The success message is shown inside the action, and the list is reloaded only when
            // Ui.Run returns true.
            if (Ui.Run(() =>
            {
                var path = BackupService.BackupToGoogleDrive();
                Ui.Success(Loc.T("backup.saved_to", path));
            })) OnShown();
        };
        actions.Children.Add(drive);

        // Demo data: owner can remove it (safety backup first)
        if (DemoData.Exists && Session.User?.Role == "OWNER")
        {
            var demo = new Button { Content = Ui.IconText("\uE74D", Loc.T("demo.delete")), Style = P.S("DangerBtn"), Margin = new Thickness(0, 0, 8, 8) };
            demo.Click += (_, _) =>
            {
                if (!Ui.Confirm(Loc.T("demo.delete_confirm"), true)) return;
                // The safety backup runs before the deletion in the same action. If creating the
                // backup throws, DemoData.Delete is never reached.
                if (Ui.Run(() => { BackupService.CreateBackup("safety"); DemoData.Delete(); }))
                {
                    demo.Visibility = Visibility.Collapsed;
                    Ui.Toast(Loc.T("demo.deleted"));
                }
            };
            actions.Children.Add(demo);
        }
        panel.Children.Add(actions);
        bar.Child = panel;
        DockPanel.SetDock(bar, Dock.Top);
        root.Children.Add(bar);

        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.name"), Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(2.4, DataGridLengthUnitType.Star) });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.date"), Binding = new System.Windows.Data.Binding("CreatedText"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        // Kind values are passed through a KeyConverter built with the "backup.kind_" prefix.
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("col.type"), Binding = new System.Windows.Data.Binding("Kind") { Converter = new KeyConverter("backup.kind_") }, Width = new DataGridLength(0.8, DataGridLengthUnitType.Star) });
        _grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("backup.size"), Binding = new System.Windows.Data.Binding("SizeText"), Width = new DataGridLength(0.7, DataGridLengthUnitType.Star) });
        var col = new DataGridTemplateColumn { Width = new DataGridLength(130) };
        // The template creates one restore button per row. The handler takes the file from the
        // row's DataContext and ignores any row that is not a BackupFile.
        var btn = new FrameworkElementFactory(typeof(Button));
        btn.SetValue(ContentProperty, Loc.T("backup.restore"));
        btn.SetValue(MinHeightProperty, 30.0);
        btn.SetValue(PaddingProperty, new Thickness(10, 2, 10, 2));
        btn.AddHandler(Button.ClickEvent, new RoutedEventHandler((s, _) =>
        {
            if (((FrameworkElement)s).DataContext is BackupFile bf) Restore(bf.Path);
        }));
        col.CellTemplate = new DataTemplate { VisualTree = btn };
        _grid.Columns.Add(col);

        var host = new Border { Style = P.S("Card"), Padding = new Thickness(8) };
        host.Child = _grid;
        root.Children.Add(host);
        Content = root;
    }

    public void OnShown()
    {
        // The summary shows the date of the first listed file, or a dash when there are no
        // backups.
        var files = BackupService.List();
        _grid.ItemsSource = files;
        _info.Text = Loc.T("backup.info", AppPaths.Backups, files.Count,
            files.FirstOrDefault()?.CreatedText ?? "—");
    }

    private void Create(string? folder)
    {
        string? file = null;
        // The file is assigned inside the action. The audit entry and the message use it only
        // after Ui.Run reports success.
        if (Ui.Run(() => file = BackupService.CreateBackup("manual", folder)))
        {
            Audit.Write("backup.create", file);
            Ui.Success(Loc.T("backup.saved_to", file));
            OnShown();
        }
    }

    /// <summary>
    /// The order is user confirmation, then supervisor approval for BACKUP, then the restore, then
    /// an application restart. Declining either check returns before any data is touched, and the
    /// restart only follows a successful restore.
    /// </summary>
    private void Restore(string file)
    {
        if (!Ui.Confirm(Loc.T("backup.restore_confirm"), true)) return;
        if (!Supervisor.Allow("BACKUP")) return;
        if (!Ui.Run(() =>
        {
            BackupService.Restore(file);
        })) return;
        Ui.Success(Loc.T("backup.restored_restart"));
        Ui.Restart();
    }

}
