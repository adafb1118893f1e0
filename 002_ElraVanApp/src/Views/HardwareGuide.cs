/*
 * Builds a help window entirely in code. A heading and intro sit at the top, a close button is
 * docked at the bottom, and a scrolling list fills the rest. The list holds six cards, one per
 * kind of hardware, each with an icon, a title from a Loc key and advice from the same key plus
 * "_tip", followed by a highlighted note.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElraVan.App.Views;

/// <summary>Which scanners, printers, drawers, label printers, scales and screens work, and how to set them up.</summary>
public class HardwareGuide : SdWindow
{
    public HardwareGuide()
    {
        Title = Loc.T("hw.guide"); Width = 720; Height = 680;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // The window centres on its owner and has no taskbar entry of its own.
        ShowInTaskbar = false;
        var root = new DockPanel { Margin = new Thickness(24, 20, 24, 20) };

        var head = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
        head.Children.Add(new TextBlock { Text = Loc.T("hw.guide"), Style = (Style)FindResource("H2"), Margin = new Thickness(0, 0, 0, 6) });
        head.Children.Add(new TextBlock { Text = Loc.T("hw.intro"), Style = (Style)FindResource("MutedText"), TextWrapping = TextWrapping.Wrap });
        // Docked children must be added before the ScrollViewer. As the DockPanel's last child,
        // the ScrollViewer takes the remaining space.
        DockPanel.SetDock(head, Dock.Top);
        root.Children.Add(head);

        // Esc and Enter both press this button.
        var close = new Button { Content = Loc.T("btn.close"), IsCancel = true, IsDefault = true, MinWidth = 110,
            HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 14, 0, 0) };
        DockPanel.SetDock(close, Dock.Bottom);
        root.Children.Add(close);

        var list = new StackPanel();
        // (glyph, key): the title is the key's text, the advice its "_tip" text.
        foreach (var (glyph, key) in new[] { ("\uE8FE", "hw.scanners"), ("\uE749", "hw.printers"), ("\uE8C7", "hw.drawers"),
                     ("\uE8EC", "hw.labels"), ("\uE8EF", "hw.scales"), ("\uE7F4", "hw.screens") })
        {
            var item = new DockPanel();
            var icon = Ui.Icon(glyph, 20);
            icon.VerticalAlignment = VerticalAlignment.Top;
            icon.Margin = new Thickness(0, 2, 14, 0);
            // A resource reference, unlike a one-time lookup, follows later changes to the
            // "Accent" brush.
            icon.SetResourceReference(TextBlock.ForegroundProperty, "Accent");
            DockPanel.SetDock(icon, Dock.Left);
            item.Children.Add(icon);
            var text = new StackPanel();
            text.Children.Add(new TextBlock { Text = Loc.T(key), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });
            text.Children.Add(new TextBlock { Text = Loc.T(key + "_tip"), TextWrapping = TextWrapping.Wrap });
            item.Children.Add(text);
            // FindResource throws when a style key such as "Card" is missing from the resources.
            list.Children.Add(new Border { Style = (Style)FindResource("Card"), Child = item, Margin = new Thickness(0, 0, 0, 10) });
        }
        var note = new Border { CornerRadius = new CornerRadius(10), Padding = new Thickness(14, 10, 14, 10) };
        // Tinted with the "WarningSoft" brush so the closing note stands apart from the cards.
        note.SetResourceReference(Border.BackgroundProperty, "WarningSoft");
        note.Child = new TextBlock { Text = Loc.T("hw.note"), TextWrapping = TextWrapping.Wrap };
        list.Children.Add(note);
        // Added last, so it fills the space left between the header and the close button.
        root.Children.Add(new ScrollViewer { Content = list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

        Content = root;
    }
}
