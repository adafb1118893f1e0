/*
 * Helpers for WPF printing, each independent of the others. DialogFor returns a PrintDialog bound
 * to a queue found by its full name on the local print server. Barcode turns Code128 module widths
 * into black rectangles on a Canvas. Img loads a frozen bitmap from the application's Assets
 * resources. Measure lays out an off-screen element at a fixed width so it can be printed.
 */
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ElraVan.Core;

namespace ElraVan.App.Printing;

internal static class PrintUtil
{
    /// <summary>A print dialog bound to a specific printer queue (Settings/"receipt printer").
    /// Throws when that queue no longer exists.</summary>
    public static PrintDialog DialogFor(string? printerName)
    {
        var dlg = new PrintDialog();
        // A null, empty or whitespace name skips the lookup and leaves the dialog on its default
        // queue.
        if (!string.IsNullOrWhiteSpace(printerName))
        {
            using var server = new LocalPrintServer();
            // The match is an exact comparison against FullName, the same form
            // SetupWizard.Printers lists and stores as the "printer" setting.
            var q = server.GetPrintQueues().FirstOrDefault(x => x.FullName == printerName)
                    ?? throw new InvalidOperationException(Loc.T("print.not_found", printerName));
            dlg.PrintQueue = q;
        }
        return dlg;
    }

    /// <summary>Code128 barcode as vector bars (no image codec needed, prints crisp at any DPI).</summary>
    public static Canvas Barcode(string text, double height, double module)
    {
        List<int> w = Code128.Encode(text);
        var canvas = new Canvas
        {
            Height = height,
            Width = w.Sum() * module,
            FlowDirection = FlowDirection.LeftToRight
        };
        double x = 0;
        // The widths alternate bar, space, bar…, starting with a bar, so only every other width is
        // drawn and spaces just advance x. With widths [2,1,3] and module 1.5, bars land at x=0
        // (width 3) and x=4.5 (width 4.5), and the canvas is 9 wide.
        bool bar = true;
        foreach (int ww in w)
        {
            if (bar)
            {
                var rect = new System.Windows.Shapes.Rectangle { Width = ww * module, Height = height, Fill = Brushes.Black };
                Canvas.SetLeft(rect, x);
                canvas.Children.Add(rect);
            }
            x += ww * module;
            bar = !bar;
        }
        return canvas;
    }

    public static System.Windows.Media.Imaging.BitmapImage Img(string name)
    {
        var bi = new System.Windows.Media.Imaging.BitmapImage();
        bi.BeginInit();
        bi.UriSource = new Uri($"pack://application:,,,/Assets/{name}");
        bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        bi.EndInit();
        // OnLoad reads the whole image during EndInit, and Freeze makes the bitmap immutable so it
        // can be shared across threads.
        bi.Freeze();
        return bi;
    }

    /// <summary>Measure + arrange an off-screen visual at a given width (needed before printing).</summary>
    public static FrameworkElement Measure(FrameworkElement el, double width)
    {
        el.Measure(new Size(width, double.PositiveInfinity));
        // The arrange height is the height the element asked for when measured against unbounded
        // height at this width.
        el.Arrange(new Rect(0, 0, width, el.DesiredSize.Height));
        el.UpdateLayout();
        return el;
    }
}
