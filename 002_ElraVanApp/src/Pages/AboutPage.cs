using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ElraVan.App.Views;
using ElraVan.Core;
using ElraVan.Core.Services;
using ElraVan.Licensing;

namespace ElraVan.App.Pages;

public class AboutPage : UserControl, IPage
{
    public AboutPage()
    {
        var info = App.License?.Info;
        var root = new StackPanel { MaxWidth = 760, HorizontalAlignment = HorizontalAlignment.Left };

        var logo = new Image { Height = 64, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 10) };
        logo.SetResourceReference(Image.SourceProperty, "LogoImage");
        root.Children.Add(logo);
        root.Children.Add(new TextBlock { Text = Loc.T("app.slogan"), Style = P.S("MutedText"), FontSize = 15, Margin = new Thickness(0, 0, 0, 18) });

        var licCard = new StackPanel();
        licCard.Children.Add(P.H2("about.license"));
        // Without license info, a trial shows a trial text with the days left, and anything else
        // shows a dash.
        Kv("about.licensee", info?.Licensee ?? (App.IsTrial ? Loc.T("trial.short", App.TrialState.DaysLeft) : "—"), ref licCard);
        Kv("about.edition", info?.Edition ?? "—", ref licCard);
        Kv("about.license_id", info?.LicenseId ?? "—", ref licCard);
        Kv("about.issued", info?.IssuedAt ?? "—", ref licCard);
        // The App.License! dereference is only reached when info is non-null, and info can only be
        // non-null when App.License is.
        Kv("about.expires", info is null ? "—" : info.IsPerpetual ? Loc.T("about.perpetual") : $"{info.ExpiresAt}  ({Loc.T("lic.days_left", App.License!.DaysLeft)})", ref licCard);
        // A MaxUsers of 0 counts as unlimited, and so does missing license info.
        Kv("about.max_users", info is null || info.MaxUsers == 0 ? Loc.T("about.unlimited") : info.MaxUsers.ToString(), ref licCard);
        Kv("act.machine_code", App.MachineCode, ref licCard);
        var changeBtn = new Button { Content = Loc.T("about.replace_license"), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 12, 0, 0) };
        changeBtn.Click += (_, _) =>
        {
            // Without the SETTINGS permission the click does nothing, although the button is still
            // shown.
            if (!Session.Can("SETTINGS")) return;
            var win = new ActivationWindow { Owner = Window.GetWindow(this) };
            // The success message appears only when the dialog returns true. The license card is
            // not rebuilt, so it keeps the old values until the page is constructed again.
            if (win.ShowDialog() == true) Ui.Success(Loc.T("about.license_updated"));
        };
        licCard.Children.Add(changeBtn);
        root.Children.Add(new Border { Style = P.S("Card"), Child = licCard, Margin = new Thickness(0, 0, 0, 14) });

        var sysCard = new StackPanel();
        sysCard.Children.Add(P.H2("about.system"));
        // The version is shown with three parts, and "1.0.0" is used when the assembly has no
        // version.
        KvWrapped("about.version", typeof(App).Assembly.GetName().Version?.ToString(3) ?? "1.0.0", ref sysCard);
        KvWrapped("about.data_folder", AppPaths.Root, ref sysCard);
        // The size adds the "-wal" companion file when it exists. For example, 3,145,728 +
        // 1,048,576 bytes gives 4,194,304 / 1024 / 1024 = "4.00 MB". A missing database file shows
        // a dash.
        KvWrapped("about.db_size", File.Exists(AppPaths.Database)
            ? $"{(new FileInfo(AppPaths.Database).Length + (File.Exists(AppPaths.Database + "-wal") ? new FileInfo(AppPaths.Database + "-wal").Length : 0)) / 1024.0 / 1024.0:0.00} MB"
            : "—", ref sysCard);
        var open = new Button { Content = Loc.T("about.open_folder"), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 12, 0, 0) };
        open.Click += (_, _) => Ui.OpenInExplorer(AppPaths.Root);
        // The button is only visible for the OWNER or MANAGER role. With no signed-in user it
        // stays collapsed.
        var updBtn = new Button { Content = Ui.IconText("\uE777", Loc.T("upd.install")), Margin = new Thickness(8, 12, 0, 0), Visibility = Session.User?.Role is "OWNER" or "MANAGER" ? Visibility.Visible : Visibility.Collapsed };
        updBtn.Click += (_, _) =>
        {
            var newer = Updater.FindNewer();
            // Item1 of Updater.FindNewer's result is used as the installer path. When that is null
            // the user picks a file, and cancelling leaves path null so nothing is installed.
            var path = newer?.Item1 ?? Ui.OpenFile("ElraVan Setup|ElraVan-Setup*.exe;*.exe");
            if (path != null) Updater.Install(path, Window.GetWindow(this));
        };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal };
        buttons.Children.Add(open);
        buttons.Children.Add(updBtn);
        sysCard.Children.Add(buttons);
        sysCard.Children.Add(new TextBlock { Text = Loc.T("upd.hint"), Style = P.S("MutedText"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) });
        root.Children.Add(new Border { Style = P.S("Card"), Child = sysCard, Margin = new Thickness(0, 0, 0, 14) });

        var keys = new StackPanel();
        keys.Children.Add(P.H2("about.shortcuts"));
        keys.Children.Add(new TextBlock { Text = Loc.T("about.shortcuts_text"), TextWrapping = TextWrapping.Wrap, LineHeight = 26, TextTrimming = TextTrimming.None });
        root.Children.Add(new Border { Style = P.S("Card"), Child = keys });

        // Support & contact
        var contact = new StackPanel();
        contact.Children.Add(P.H2("about.contact"));
        contact.Children.Add(new TextBlock { Text = Loc.T("about.contact_text"), Style = P.S("MutedText"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) });
        var links = new WrapPanel();
        var site = new Button { Content = Ui.IconText("\uE774", "www.vendor-site.example"), Margin = new Thickness(0, 0, 8, 8) };
        site.Click += (_, _) => Brand.OpenWebsite();
        var phone = new Button { Content = Ui.IconText("\uE717", "0700 000 0000"), Margin = new Thickness(0, 0, 8, 8), FlowDirection = FlowDirection.LeftToRight, ToolTip = Loc.T("btn.copy") };
        phone.Click += (_, _) =>
        {
            // The number is copied with its spaces removed. Any clipboard exception is swallowed,
            // and in that case no toast is shown.
            try { Clipboard.SetText("0700 000 0000".Replace(" ", "")); Ui.Toast(Loc.T("act.copied_phone")); } catch { }
        };
        links.Children.Add(site);
        links.Children.Add(phone);
        contact.Children.Add(links);
        root.Children.Add(new Border { Style = P.S("Card"), Child = contact, Margin = new Thickness(0, 14, 0, 0) });

        var copyright = Brand.Copyright(12.5);
        copyright.HorizontalAlignment = HorizontalAlignment.Left;
        copyright.Margin = new Thickness(0, 16, 0, 0);
        root.Children.Add(copyright);

        // The ScrollViewer lets the fixed-width stack scroll vertically when the window is shorter
        // than its content.
        Content = new ScrollViewer { Content = root, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    public void OnShown() { }

    /// <summary>
    /// The value is docked right and added first, so the label added last fills the remaining space
    /// on the left. The card is only appended to, never reassigned through ref.
    /// </summary>
    private static void Kv(string key, string value, ref StackPanel card)
    {
        var dock = new DockPanel { Margin = new Thickness(0, 5, 0, 5) };
        var v = new TextBlock { Text = value, FontWeight = FontWeights.SemiBold };
        DockPanel.SetDock(v, Dock.Right);
        dock.Children.Add(v);
        dock.Children.Add(new TextBlock { Text = Loc.T(key), Style = P.S("MutedText") });
        card.Children.Add(dock);
    }

    /// <summary>
    /// The label has a fixed width of 170 and is docked left. The value fills the rest and wraps,
    /// which keeps long paths readable.
    /// </summary>
    private static void KvWrapped(string key, string value, ref StackPanel card)
    {
        var dock = new DockPanel { Margin = new Thickness(0, 5, 0, 5) };
        var k = new TextBlock { Text = Loc.T(key), Style = P.S("MutedText"), Width = 170 };
        DockPanel.SetDock(k, Dock.Left);
        dock.Children.Add(k);
        dock.Children.Add(new TextBlock { Text = value, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Left });
        card.Children.Add(dock);
    }
}
