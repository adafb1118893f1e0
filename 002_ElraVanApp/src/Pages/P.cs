/*
 * Builds admin page elements from localized text keys: S fetches a named Style from application
 * resources, H2 and Label apply those styles, and Field stacks a label above an input with a
 * bottom margin.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElraVan.App.Pages;

/// <summary>Small UI-building helpers shared by admin pages: styles, label+field stacks.</summary>
internal static class P
{
    /// <summary>
    /// FindResource throws when the key is missing, and the cast fails if the resource isn't a
    /// Style.
    /// </summary>
    public static Style S(string k) => (Style)System.Windows.Application.Current.FindResource(k);

    public static TextBlock H2(string key) => new() { Text = Loc.T(key), Style = S("H2"), Margin = new Thickness(0, 0, 0, 12) };
    public static TextBlock Label(string key) => new() { Text = Loc.T(key), Style = S("Label") };

    public static FrameworkElement Field(string key, FrameworkElement input, double bottom = 12)
    {
        var sp = new StackPanel { Margin = new Thickness(0, 0, 0, bottom) };
        sp.Children.Add(Label(key));
        sp.Children.Add(input);
        return sp;
    }
}
