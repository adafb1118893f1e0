/*
 * Supplies layout helpers and click handlers for the settings page: a two-column grid, a titled
 * card and a padded checkbox, plus handlers that forward to the page's Save, TestPrint and
 * GdStatus or fill a folder box from a picker. The drawer test and Drive sync handlers persist the
 * form with Save before they act.
 */
using System.Windows;
using System.Windows.Controls;
using ElraVan.App.Printing;
using ElraVan.Core;
using ElraVan.Core.Services;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;

namespace ElraVan.App.Pages;

public partial class SettingsPage
{
    /// <summary>
    /// Only b is moved, to column 2; a stays in column 0, and column 1 is a fixed 14-unit gutter
    /// between them.
    /// </summary>
    internal static Grid TwoColumns(FrameworkElement a, FrameworkElement b)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition());
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
        g.ColumnDefinitions.Add(new ColumnDefinition());
        Grid.SetColumn(b, 2);
        g.Children.Add(a);
        g.Children.Add(b);
        return g;
    }

    /// <summary>
    /// The heading comes first, then els in the order passed; the 14-unit bottom margin spaces
    /// consecutive cards apart.
    /// </summary>
    internal static Border Section(string title, params UIElement[] els)
    {
        var p = new StackPanel();
        p.Children.Add(P.H2(title));
        foreach (var e in els) p.Children.Add(e);
        var card = new Border { Style = P.S("Card") };
        card.Child = p;
        card.Margin = new Thickness(0, 0, 0, 14);
        return card;
    }

    internal static CheckBox Padded(CheckBox c) { c.Margin = new Thickness(0, 4, 0, 12); return c; }

    void TestPrint_Click(object sender, RoutedEventArgs e) => TestPrint();
    void PickExtraFolder_Click(object sender, RoutedEventArgs e) { var d = Ui.PickFolder(Loc.T("backup.pick_folder")); if (d != null) _extra.Text = d; }
    void PickLogo_Click(object sender, RoutedEventArgs e)
    {
        var path = Ui.OpenFile("Images|*.png;*.jpg;*.jpeg;*.bmp;*.webp");
        if (path == null) return;
        // If conversion or storage throws, the message is shown and the preview refresh, audit
        // entry and toast are all skipped.
        try { Brand.SetMarketLogo(Brand.ToPng(path)); ShowLogo(); Audit.Write("settings.logo"); Ui.Toast(Loc.T("msg.saved"), true); }
        catch (Exception ex) { Ui.Error(ex.Message); }
    }
    void ResetLogo_Click(object sender, RoutedEventArgs e) { Brand.SetMarketLogo(null); ShowLogo(); }
    void TestDrawer_Click(object sender, RoutedEventArgs e)
    {
        Save();
        if (CashDrawer.Open(out var err)) Ui.Toast(Loc.T("drawer.opened"), true);
        else Ui.Error(Loc.T("drawer.failed") + "\n" + err);
    }
    void HardwareGuide_Click(object sender, RoutedEventArgs e) => new Views.HardwareGuide { Owner = Window.GetWindow(this) }.ShowDialog();
    void PickGdFolder_Click(object sender, RoutedEventArgs e) { var d = Ui.PickFolder(Loc.T("gd.pick")); if (d != null) _gdFolder.Text = d; }
    void SyncNow_Click(object sender, RoutedEventArgs e)
    {
        Save();
        // GdStatus is refreshed only when Ui.Run returns true.
        if (Ui.Run(() => { var d = BackupService.BackupToGoogleDrive(); Ui.Success(Loc.T("backup.saved_to", d)); })) GdStatus();
    }
    void Save_Click(object sender, RoutedEventArgs e) => Save();
}
