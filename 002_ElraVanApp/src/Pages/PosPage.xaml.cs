/*
 * Runs the point-of-sale screen: scanning or searching products into an observable cart, editing
 * lines, discounts, the bill-to customer, parking and resuming carts, and taking payment.
 * Quantities, the pending multiplier and pack factors are kept in thousandths (1000 = one unit),
 * while prices and discounts are integer money amounts. Every change to the cart or to one of its
 * lines flows through UpdateTotals, which rewrites the totals panel. The page's own PreviewKeyDown
 * handler sees keys before the scan box does, so function keys work from any focused control. Most
 * actions end by refocusing the scan box so the next scan lands there.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ElraVan.App.Printing;
using ElraVan.App.Views;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Pages;

public partial class PosPage : UserControl, IPage
{
    /// <summary>
    /// Reports whether the cart has lines, letting the host ask before leaving the page or parking
    /// the cart.
    /// </summary>
    public bool HasItems => _cart.Count > 0;

    /// <summary>
    /// The bill being built; the grid binds to it directly, so adding or removing here updates the
    /// view.
    /// </summary>
    private readonly ObservableCollection<CartLine> _cart = new();
    /// <summary>
    /// Whole-bill discount, applied after line totals and clamped to the subtotal in UpdateTotals.
    /// </summary>
    private long _invoiceDiscount;
    /// <summary>
    /// Debounce for text search: each keystroke restarts it, so a search runs only after 220 ms
    /// without typing.
    /// </summary>
    private readonly DispatcherTimer _searchTimer = new() { Interval = TimeSpan.FromMilliseconds(220) };
    /// <summary>
    /// Thousandths again, so 1000 means ×1; it is reset to 1000 after each add and on cart reset.
    /// </summary>
    private long _multiplier = 1000;   // pending "3*" multiplier
    private Customer? _customer;            // optional bill-to
    /// <summary>
    /// Selected quick-tile category; positive values are category ids.
    /// </summary>
    private long _cat = -1;                 // -1 = best sellers, 0 = all
    /// <summary>
    /// Id of the sale completed on this page; 0 until one is done, which makes Reprint fall back to
    /// a database lookup.
    /// </summary>
    private long _lastSaleId;
    private const string BrowserKey = "pos_browser";

    public PosPage()
    {
        // The CollectionChanged hook below must exist before anything is added to the cart.
        InitializeComponent();
        CartGrid.ItemsSource = _cart;
        // The serial number is set only when a row is created, so the Items.Refresh below is what
        // renumbers rows after a removal.
        CartGrid.LoadingRow += (_, e) => e.Row.Tag = e.Row.GetIndex() + 1;   // serial column
        _cart.CollectionChanged += (_, e) =>
        {
            // Subscribing to each new line means in-place edits (Qty, UnitPrice, Discount) also
            // refresh the totals, not just adds and removes.
            if (e.NewItems != null)
                foreach (CartLine l in e.NewItems) l.PropertyChanged += (_, _) => UpdateTotals();
            UpdateTotals();
            CartGrid.Items.Refresh();
        };
        _searchTimer.Tick += (_, _) => { _searchTimer.Stop(); RunSearch(); };
        PreviewKeyDown += OnKeys;
        // Fills the totals panel and customer label once so the empty state shows before any
        // change event fires.
        UpdateTotals();
        SetCustomer(null);
    }

    /// <summary>
    /// Called each time the page is shown: reloads tiles and the held-cart count, focuses the scan
    /// box once input processing allows, then offers to open a shift.
    /// </summary>
    public void OnShown()
    {
        LoadQuickItems();
        UpdateResumeCount();
        // Deferred to Input priority so focus is set after the page has been laid out and shown.
        Dispatcher.BeginInvoke(FocusScan, DispatcherPriority.Input);
        EnsureShift();
    }

    private void FocusScan()
    {
        ScanBox.Focus();
        // Both calls are made so the box gets logical focus and keyboard focus.
        Keyboard.Focus(ScanBox);
    }

    /// Asks to open a shift if none is open; entering POS is never blocked because of a shift.
    private bool EnsureShift()
    {
        // Returns true at once when a shift is open; otherwise asks for opening cash and returns
        // false if the cashier cancels or opening fails. OnShown ignores the result, while Pay
        // stops on false.
        if (Shifts.Current() != null) return true;
        var f = new FormDialog(Loc.T("shift.open_title"), 420, Loc.T("shift.open_btn"))
            .Note(Loc.T("shift.open_note"))
            .Number("cash", Loc.T("shift.opening_cash"), 0, integer: true);
        if (!f.Ask()) return false;
        bool ok = Ui.Run(() => Shifts.Open(f.L("cash")));
        (Window.GetWindow(this) as Views.MainWindow)?.RefreshShift();
        return ok;
    }

    // ---------- quick tiles ----------

    private void LoadQuickItems()
    {
        // The browser panel's visibility is a persisted setting, default shown; when hidden, its
        // column and the gap collapse to zero width and no queries run.
        bool visible = Settings.GetBool(BrowserKey, true);
        QuickBorder.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        BrowserCol.Width = visible ? new GridLength(1.25, GridUnitType.Star) : new GridLength(0);
        BrowserGap.Width = new GridLength(visible ? 14 : 0);
        if (!visible) return;

        try
        {
            // Chips are rebuilt on every load so the highlighted one follows _cat; a chip click
            // sets _cat and reloads this method.
            CatChips.Children.Clear();
            void Chip(long id, string text)
            {
                var b = new Button { Content = text, Margin = new Thickness(0, 0, 8, 0),
                    Padding = new Thickness(14, 4, 14, 4), MinHeight = 36, Focusable = false };
                if (id == _cat) b.Style = (Style)FindResource("Primary");
                b.Click += (_, _) => { _cat = id; LoadQuickItems(); FocusScan(); };
                CatChips.Children.Add(b);
            }
            Chip(-1, "★ " + Loc.T("pos.best_sellers"));
            Chip(0, Loc.T("pos.all"));
            foreach (Category c in Products.Categories()) Chip(c.Id, c.Name);

            // Each query attaches one barcode per product via a LIMIT 1 subquery. Best sellers are
            // the 60 products with the largest summed sale quantity; "all" and a single category
            // are name-ordered and capped at 300.
            var items = _cat switch
            {
                -1 => Db.Query<Product>("SELECT p.*, (SELECT barcode FROM product_barcodes b WHERE b.product_id=p.id LIMIT 1) AS barcode FROM products p JOIN (SELECT product_id, SUM(qty) q FROM sale_items GROUP BY product_id ORDER BY q DESC LIMIT 60) t ON t.product_id=p.id WHERE p.active=1 ORDER BY t.q DESC"),
                0 => Db.Query<Product>("SELECT p.*, (SELECT barcode FROM product_barcodes b WHERE b.product_id=p.id LIMIT 1) AS barcode FROM products p WHERE p.active=1 ORDER BY p.name LIMIT 300"),
                _ => Db.Query<Product>("SELECT p.*, (SELECT barcode FROM product_barcodes b WHERE b.product_id=p.id LIMIT 1) AS barcode FROM products p WHERE p.active=1 AND p.category_id=@c ORDER BY p.name LIMIT 300", new { c = _cat }),
            };
            // With no sales yet the best-seller join is empty, so the 60 newest active products
            // are shown instead.
            if (_cat == -1 && items.Count == 0)   // fresh shop: fall back to recent products
                items = Db.Query<Product>("SELECT p.*, (SELECT barcode FROM product_barcodes b WHERE b.product_id=p.id LIMIT 1) AS barcode FROM products p WHERE p.active=1 ORDER BY p.id DESC LIMIT 60");

            // Images are fetched in one call for all tiles and decoded at size 180; products
            // without an image get a null Img and the tile shows its initial.
            var imgs = ProductImages.ForProducts(items.Select(p => p.Id));
            QuickItems.ItemsSource = items.Select(p => new Tile
            {
                P = p,
                Img = imgs.TryGetValue(p.Id, out var b) ? Brand.FromBytes(b, 180) : null,
            }).ToList();
            NoTiles.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        catch (Exception ex) { Log.Error("pos.browser", ex); }
    }

    /// <summary>
    /// Flips the persisted browser setting and reapplies the layout at once.
    /// </summary>
    private void Browse_Click(object s, RoutedEventArgs e)
    {
        Settings.Set(BrowserKey, !Settings.GetBool(BrowserKey, true));
        LoadQuickItems();
        FocusScan();
    }

    private void Drawer_Click(object s, RoutedEventArgs e)
    {
        // Needs supervisor approval for POS; the drawer open is audited only on success, and the
        // error text is shown otherwise.
        if (!Supervisor.Allow("POS")) return;
        if (CashDrawer.Open(out string err))
        {
            Audit.Write("drawer.open", "manual");
            Ui.Toast(Loc.T("drawer.opened"), true);
        }
        else Ui.Error(Loc.T("drawer.failed") + "\n" + err);
        FocusScan();
    }

    private void UpdateResumeCount()
    {
        // Shows the number of parked carts beside the Resume label, omitted when there are none.
        int n = Sales.HeldCarts().Count;
        ResumeText.Text = Loc.T("pos.resume") + (n > 0 ? $" ({n})" : "");
    }

    // ---------- totals ----------

    private long Subtotal => _cart.Sum(l => l.Total);
    /// <summary>
    /// Floored at zero so a discount can never make the bill negative.
    /// </summary>
    private long Total => Math.Max(0, Subtotal - _invoiceDiscount);

    private void UpdateTotals()
    {
        // Clamping here keeps the invoice discount valid after lines are removed: a 500 discount
        // on a bill that drops to 300 becomes 300.
        _invoiceDiscount = Math.Min(_invoiceDiscount, Subtotal);
        // The shown discount adds line discounts (each capped at its line's gross) to the invoice
        // discount, while the shown subtotal is the gross sum, so subtotal minus discount reads as
        // the bill.
        long discount = _cart.Sum(l => Math.Min(l.Discount, l.Gross)) + _invoiceDiscount;
        ItemsCount.Text = _cart.Count.ToString();
        CartCount.Text = _cart.Count.ToString();
        SubtotalText.Text = Fmt.Money(_cart.Sum(l => l.Gross));
        DiscountText.Text = discount > 0 ? "-" + Fmt.Money(discount) : "0";
        TotalText.Text = Fmt.MoneyC(Total);
        EmptyCart.Visibility = _cart.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    // ---------- scanning / search ----------

    private void Scan_TextChanged(object s, TextChangedEventArgs e)
    {
        // Text that is all digits (ASCII or Arabic-Indic) looks like a barcode being typed or
        // scanned, so it does not open the search popup; Enter handles it instead.
        string t = ScanBox.Text.Trim();
        // "3*" = next item x3: do not trigger a search
        if (t.Length >= 2 && !t.All(c => char.IsDigit(c) || (c is >= '٠' and <= '٩'))
            && !t.EndsWith('*'))
        {
            // Stop then Start restarts the debounce interval.
            _searchTimer.Stop();
            _searchTimer.Start();
        }
        else SearchPopup.IsOpen = false;
    }

    private void RunSearch()
    {
        string q = ScanBox.Text.Trim();
        // Rechecks length because the text may have changed since the timer started.
        if (q.Length < 2) { SearchPopup.IsOpen = false; return; }
        List<Product> hits = Products.Search(q, limit: 30);
        SearchList.ItemsSource = hits;
        SearchPopup.IsOpen = hits.Count > 0;
        // Preselects the first hit so Enter adds it without arrowing down.
        if (hits.Count > 0) SearchList.SelectedIndex = 0;
    }

    private void Scan_PreviewKeyDown(object s, KeyEventArgs e)
    {
        // Moves keyboard focus into the popup list at the selected item so arrow keys and Enter
        // work there; OnKeys lets Down through while the popup is open.
        if (e.Key == Key.Down && SearchPopup.IsOpen)
        {
            SearchList.Focus();
            if (SearchList.ItemContainerGenerator.ContainerFromIndex(SearchList.SelectedIndex) is ListBoxItem li) li.Focus();
            e.Handled = true;
            return;
        }
        if (e.Key != Key.Enter) return;
        e.Handled = true;
        // Digits are normalized first, so Arabic-Indic input matches stored barcodes.
        string code = Fmt.NormalizeDigits(ScanBox.Text.Trim());
        if (code.Length == 0)
        {
            // Enter on an empty box with a non-empty cart is a shortcut for cash payment, like
            // F12.
            if (_cart.Count > 0) PayCash_Click(null, null);
            return;
        }

        // multiplier "3*" = next item x3
        if (code.EndsWith('*') && Fmt.TryParseNumber(code.TrimEnd('*'), out double qmul) && qmul > 0)
        {
            _multiplier = Fmt.ToMilli(qmul);
            MultText.Text = "× " + Fmt.Qty(_multiplier, false);
            MultBadge.Visibility = Visibility.Visible;
            ScanBox.Clear();
            return;
        }

        // User explicitly chose a product from the dropdown → add it
        if (SearchPopup.IsOpen && SearchList.SelectedItem is Product picked)
        {
            AddProduct(picked, null);
            return;
        }

        // Exact lookup first; the result can carry scale weight, pack quantity and price.
        ScanResult? r = Products.Scan(code);
        if (r != null)
        {
            AddScan(r);
            return;
        }

        // Not an exact barcode and only one product matches the text → just add it
        List<Product> hits = Products.Search(code, limit: 2);
        if (hits.Count == 1)
        {
            AddProduct(hits[0], null);
            return;
        }
        // Several matches → show the dropdown and let the cashier pick
        if (hits.Count > 1)
        {
            RunSearch();
            return;
        }

        // Beeps for every unmatched code, whether or not the create offer follows.
        System.Media.SystemSounds.Hand.Play();
        // A numeric code nothing matches — offer to create that product, but only to users
        // who may edit products.
        if (code.Length >= 4 && code.All(char.IsDigit)
            && Session.Can("PRODUCTS")
            && Ui.Confirm(Loc.T("pos.not_found_add", code), danger: false))
        {
            // The unknown code is passed in so the new product starts with it.
            var dlg = new ProductDialog(null, code) { Owner = Window.GetWindow(this) };
            if (dlg.ShowDialog() == true)
            {
                ScanBox.Clear();
                // Scans the code again so the new product enters the cart through the normal path;
                // nothing is added if the dialog saved it under another code.
                if (Products.Scan(code) is { } added) AddScan(added);
                LoadQuickItems();
            }
            FocusScan();
            return;
        }
        Ui.Toast(Loc.T("pos.not_found", code), false);
        // Selecting the text lets the next scan overwrite it.
        ScanBox.SelectAll();
    }

    private void SearchList_Key(object s, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && SearchList.SelectedItem is Product p)
        {
            AddProduct(p, null);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            // Escape is handled here because OnKeys lets it through while the popup is open.
            SearchPopup.IsOpen = false;
            FocusScan();
            e.Handled = true;
        }
    }

    private void SearchList_Pick(object s, MouseButtonEventArgs e)
    {
        if (SearchList.SelectedItem is Product p) AddProduct(p, null);
    }

    private void Quick_Click(object s, RoutedEventArgs e)
    {
        // Re-reads the product by id so the cart line uses stored values, not the copy loaded when
        // the tiles were built.
        if (((Button)s).Tag is Product p) AddProduct(Products.Get(p.Id)!, null);
    }

    // ---------- add to cart ----------

    private void AddProduct(Product p, string? barcode)
        => AddScan(new ScanResult { Product = p, Barcode = barcode ?? p.Barcode, Qty = 1000 });

    /// <summary>
    /// Adds a scan result to the cart, turning it into a quantity and unit price, checking stock,
    /// then merging with an equal line or appending a new one. Cancelling any prompt returns with
    /// nothing added.
    /// </summary>
    private void AddScan(ScanResult r)
    {
        SearchPopup.IsOpen = false;
        Product p = r.Product;

        // quantity
        long qty = r.Qty;
        // Weighed items not read from a scale always ask for a weight; a pending multiplier is
        // offered as the default kilograms, e.g. 2500 shows 2.5.
        if (p.IsWeighted && !r.FromScale)
        {
            var f = new FormDialog(Loc.T("pos.enter_weight", p.Name), 380, Loc.T("btn.add"))
                .Number("w", Loc.T("pos.weight_kg"), _multiplier == 1000 ? null : _multiplier / 1000.0, integer: false, zeroOk: false, focus: true);
            if (!f.Ask()) { FocusScan(); return; }
            qty = Fmt.ToMilli(f.D("w"));
        }
        else if (!r.FromScale)
            qty = qty * _multiplier / 1000;   // "3*" => 3 of it

        // Pack: a barcode with an embedded pack ("code+5" / a box code) adds those
        // many units at one locked price; the cashier's count never reprices/undoes it.
        bool isPack = r.Qty != 1000 && !r.FromScale && !p.IsWeighted;
        long packFactor = isPack ? r.Qty : 0;
        long packPrice = isPack ? r.Price ?? Fmt.LineTotal(p.Price, r.Qty) : 0;
        long unitPrice = isPack ? (long)Math.Round(packPrice * 1000d / r.Qty) : r.Price ?? p.Price;

        // price — asked only when neither the scan nor the catalog has one
        if ((r.Price ?? p.Price) <= 0 && p.Price <= 0)
        {
            var f = new FormDialog(Loc.T("pos.enter_price", p.Name), 380, Loc.T("btn.add"))
                .Number("p", Loc.T("col.price"), null, integer: true, zeroOk: false, focus: true);
            if (!f.Ask()) { FocusScan(); return; }
            unitPrice = f.L("p");
        }

        // stock check vs what's already on the bill
        if (!Settings.GetBool("allow_negative_stock", true))
        {
            // Counts what is already in the cart so scanning the same item repeatedly cannot
            // exceed stock in total.
            long inCart = _cart.Where(l => l.ProductId == p.Id).Sum(l => l.Qty);
            if (p.Stock - inCart - qty < 0)
            {
                Ui.Error(Loc.T("err.no_stock", p.Name, Fmt.Qty(p.Stock, p.IsWeighted)));
                FocusScan();
                return;
            }
        }
        else if (p.Stock - qty < 0 && p.Stock <= 0)
            Ui.Toast(Loc.T("pos.stock_warning", p.Name), false);   // soft warning, but not on a full shelf

        // merge with the existing row (but not if the price was typed — that's a separate position)
        CartLine? existing = p.IsWeighted ? null :
            _cart.FirstOrDefault(l => l.ProductId == p.Id && l.UnitPrice == unitPrice
                                   && l.PackFactor == packFactor && l.Discount == 0);
        if (existing != null)
        {
            existing.Qty += qty;
            CartGrid.SelectedItem = existing;
        }
        else
        {
            var line = new CartLine
            {
                ProductId = p.Id,
                Name = p.Name + (string.IsNullOrEmpty(r.UnitLabel) ? "" : $" ({r.UnitLabel})"),
                Barcode = r.Barcode,
                IsWeighted = p.IsWeighted,
                UnitPrice = unitPrice, OriginalPrice = p.Price,
                PackFactor = packFactor, PackPrice = packPrice,
                Qty = qty, UnitCost = p.Cost,
            };
            _cart.Add(line);
            CartGrid.SelectedItem = line;
        }
        CartGrid.ScrollIntoView(CartGrid.SelectedItem);
        // The multiplier is used up by this add and the badge is hidden.
        _multiplier = 1000;
        MultBadge.Visibility = Visibility.Collapsed;
        ScanBox.Clear();
        FocusScan();
    }

    // ---------- cart editing ----------

    private CartLine? Selected => (CartGrid.SelectedItem as CartLine) ?? _cart.LastOrDefault();

    private void Cart_SelectionChanged(object s, SelectionChangedEventArgs e) { }

    private void RemoveLine_Click(object s, RoutedEventArgs e)
    {
        if (((FrameworkElement)s).DataContext is CartLine l) _cart.Remove(l);
        FocusScan();
    }

    private void Qty_Click(object s, RoutedEventArgs e)
    {
        CartLine? l = Selected;
        if (l == null) return;
        // Quantity is edited in packs for pack lines and in units otherwise: a 6-pack line (factor
        // 6000) holding 12000 shows 2, and typing 3 stores 18000.
        long step = l.PackFactor > 0 ? l.PackFactor : 1000;
        var f = new FormDialog(Loc.T("pos.change_qty", l.Name), 380).Number("q",
            l.IsWeighted ? Loc.T("pos.weight_kg") : Loc.T("col.qty"),
            (double)l.Qty / step, integer: !l.IsWeighted, zeroOk: false, focus: true);
        if (f.Ask()) l.Qty = (long)Math.Round(f.D("q") * step);
        FocusScan();
    }

    private void Price_Click(object s, RoutedEventArgs e)
    {
        CartLine? l = Selected;
        if (l == null) return;
        // Needs EDIT_PRICE supervisor approval.
        if (!Supervisor.Allow("EDIT_PRICE")) { FocusScan(); return; }
        var f = new FormDialog(Loc.T("pos.change_price", l.Name), 380).Number("p",
            Loc.T("col.price"), l.PackFactor > 0 ? l.PackPrice : l.UnitPrice, integer: true, zeroOk: false, focus: false);
        if (f.Ask())
        {
            // Pack lines edit the bundle price: a bundle of 6000 priced 3600 gives a unit price of
            // 3600 × 1000 / 6000 = 600.
            if (l.PackFactor > 0) // keep unit price consistent with the typed bundle price
            {
                l.PackPrice = f.L("p");
                l.UnitPrice = (long)Math.Round(l.PackPrice * 1000d / l.PackFactor);
            }
            else l.UnitPrice = f.L("p");
            l.PriceOverridden = true;   // typed (e.g. 0 = gift) — do not reset to catalog
        }
        FocusScan();
    }

    private void LineDiscount_Click(object s, RoutedEventArgs e)
    {
        CartLine? l = Selected;
        if (l == null) return;
        // Needs DISCOUNT supervisor approval; the base offered is the line's gross amount.
        if (!Supervisor.Allow("DISCOUNT")) { FocusScan(); return; }
        long? d = AskDiscount(l.Name, l.Gross, l.Discount);
        if (d != null) l.Discount = d.Value;
        FocusScan();
    }

    private void InvoiceDiscount_Click(object s, RoutedEventArgs e)
    {
        if (_cart.Count == 0) return;
        if (!Supervisor.Allow("DISCOUNT")) { FocusScan(); return; }
        // Uses the post-line-discount subtotal as the base; UpdateTotals is called explicitly
        // since this field has no change event.
        long? d = AskDiscount(Loc.T("pos.invoice_discount"), Subtotal, _invoiceDiscount);
        if (d != null) { _invoiceDiscount = d.Value; UpdateTotals(); }
        FocusScan();
    }

    /// Returns the discount amount: either typed directly or as a percent of the base.
    private static long? AskDiscount(string title, long baseAmount, long current)
    {
        var f = new FormDialog(Loc.T("pos.discount_for", title), 400)
            .Note(Loc.T("pos.discount_base", Fmt.Money(baseAmount)))
            .Number("amt", Loc.T("pos.discount_amount"), current <= 0 ? null : current, integer: false, zeroOk: false)
            .Number("pct", Loc.T("pos.discount_percent"), null, integer: false, zeroOk: false);
        if (!f.Ask()) return null;
        return Math.Clamp(f.S("pct").Length > 0 ? (long)Math.Round(baseAmount * f.D("pct") / 100.0) : f.L("amt"),
            0, baseAmount);
    }

    private void Clear_Click(object s, RoutedEventArgs e)
    {
        if (_cart.Count == 0) return;
        if (!Ui.Confirm(Loc.T("pos.clear_confirm"))) return;
        // Records line count and total before the cart is cleared.
        Audit.Write("pos.clear", $"{_cart.Count} lines, {Total}");
        ResetCart();
    }

    /// <summary>
    /// Puts the page back to a new walk-in sale; Pay, HoldAs and Clear rely on this to reset
    /// discount, multiplier and customer too.
    /// </summary>
    private void ResetCart()
    {
        _cart.Clear();
        _invoiceDiscount = 0;
        _multiplier = 1000;
        MultBadge.Visibility = Visibility.Collapsed;
        SetCustomer(null);
        UpdateTotals();
        FocusScan();
    }

    // ---------- customer ----------

    private void SetCustomer(Customer? c)
    {
        _customer = c;
        CustomerText.Text = c == null ? Loc.T("pos.walk_in") : c.Name;
        CustomerDebt.Visibility = c is { Balance: > 0 } ? Visibility.Visible : Visibility.Collapsed;
        if (c != null) CustomerDebt.Text = Loc.T("pos.customer_debt", Fmt.Money(c.Balance));
    }

    private void Customer_Click(object s, RoutedEventArgs e)
    {
        // The picker returns a nullable pair; a null result means cancelled and leaves the current
        // customer unchanged.
        var picked = CustomerPicker.Pick(_customer);
        if (picked != null) SetCustomer(picked.Value.customer);
        FocusScan();
    }

    private void Hold_Click(object s, RoutedEventArgs e)
    {
        if (_cart.Count == 0) return;
        var f = new FormDialog(Loc.T("pos.hold"), 380)
            .Text("label", Loc.T("pos.hold_label"), _customer?.Name ?? DateTime.Now.ToString("HH:mm"));
        if (!f.Ask()) return;
        HoldAs(f.S("label"));
        Ui.Toast(Loc.T("pos.held"), true);
    }

    /// Parks the cart under the given label without asking.
    public void HoldAs(string label)
    {
        if (_cart.Count == 0) return;
        // The property names d and lines are the ones Resume_Click reads back, so renaming either
        // would break resuming. Unit cost is not stored and is re-read from the product on resume.
        string data = JsonSerializer.Serialize(new
        {
            d = _invoiceDiscount,
            lines = _cart.Select(l => new HeldLine(l.ProductId, l.Name, l.Barcode, l.IsWeighted,
                l.Qty, l.UnitPrice, l.Discount, l.OriginalPrice, l.PriceOverridden, l.PackFactor, l.PackPrice)),
        });
        Sales.Hold(label, _customer?.Id, data);
        // The cart is cleared only after Sales.Hold returns, so a thrown exception there leaves
        // the bill on screen.
        ResetCart();
        UpdateResumeCount();
    }

    private record HeldLine(long ProductId, string Name, string? Barcode, bool IsWeighted,
        long Qty, long UnitPrice, long Discount, long OriginalPrice, bool PriceOverridden,
        long PackFactor, long PackPrice);

    private void Resume_Click(object s, RoutedEventArgs e)
    {
        List<HeldCart> held = Sales.HeldCarts();
        if (held.Count == 0) { Ui.Toast(Loc.T("pos.no_held"), false); return; }
        // Resuming into a non-empty cart is refused so two bills are never mixed.
        if (_cart.Count > 0) { Ui.Error(Loc.T("pos.finish_current")); return; }

        var lb = new ListBox
        {
            ItemsSource = held.Select(h => new KeyValuePair<long, string>(h.Id, $"{h.Label}   ·   {Clock.Parse(h.CreatedAt):HH:mm}")).ToList(),
            DisplayMemberPath = "Value",
            MinHeight = 200, MaxHeight = 380, SelectedIndex = 0,
        };
        var f = new FormDialog(Loc.T("pos.resume"), 440, Loc.T("pos.resume")).Custom(null, lb);
        // Double-clicking an entry confirms the dialog like the button.
        lb.MouseDoubleClick += (_, _) => f.DialogResult = true;
        if (!f.Ask() || lb.SelectedItem is not KeyValuePair<long, string> kv) return;

        HeldCart hc = held.First(x => x.Id == kv.Key);
        using JsonDocument doc = JsonDocument.Parse(hc.Data);
        // The saved discount is restored after the lines are added, since the adds run
        // UpdateTotals, which clamps the discount to the subtotal at that moment.
        long discount = doc.RootElement.GetProperty("d").GetInt64();
        foreach (HeldLine? l in JsonSerializer.Deserialize<List<HeldLine>>(doc.RootElement.GetProperty("lines")))
        {
            // Cost comes from the current product and becomes 0 if that product no longer exists.
            Product? p = Products.Get(l!.ProductId);
            _cart.Add(new CartLine
            {
                ProductId = l.ProductId, Name = l.Name, Barcode = l.Barcode, IsWeighted = l.IsWeighted,
                Qty = l.Qty, UnitPrice = l.UnitPrice, Discount = l.Discount,
                OriginalPrice = l.OriginalPrice, PriceOverridden = l.PriceOverridden,
                PackFactor = l.PackFactor, PackPrice = l.PackPrice,
                UnitCost = p?.Cost ?? 0,
            });
        }
        _invoiceDiscount = discount;
        if (hc.CustomerId is long cid) SetCustomer(Customers.Get(cid));
        // The parked cart is deleted only once its lines are back in the cart.
        Sales.DeleteHeld(hc.Id);
        UpdateTotals();
        UpdateResumeCount();
        FocusScan();
    }

    // ---------- payment ----------

    private void PayCash_Click(object s, RoutedEventArgs e) => Pay("CASH");
    private void PayCard_Click(object s, RoutedEventArgs e) => Pay("CARD");
    private void PayCredit_Click(object s, RoutedEventArgs e) => Pay("CREDIT");

    /// <summary>
    /// Takes payment for the whole cart: ensures a shift is open, gathers credit prerequisites,
    /// collects payment details, completes the sale, then prints and resets. Any cancellation or
    /// failure before completion leaves the cart as it was.
    /// </summary>
    private void Pay(string mode)
    {
        if (_cart.Count == 0) { FocusScan(); return; }
        if (!EnsureShift()) return;

        if (mode == "CREDIT")
        {
            // Credit sales need CREDIT_SALE approval and a customer; with none chosen the picker
            // is shown, and a cancel aborts.
            if (!Supervisor.Allow("CREDIT_SALE")) return;
            if (_customer == null)
            {
                var picked = CustomerPicker.Pick(null);
                if (picked?.customer == null) return;
                SetCustomer(picked.Value.customer);
            }
        }

        PaymentDialog dlg = new(Total, mode, _customer) { Owner = Window.GetWindow(this) };
        if (dlg.ShowDialog() != true) { FocusScan(); return; }

        PaymentInfo pay = dlg.Result;
        // The credit-limit check applies only when a limit greater than zero is set; exceeding it
        // needs confirmation. Example: balance 800, limit 1000, credit 300 gives 1100 and asks.
        if (pay.Credit > 0 && _customer != null && _customer.CreditLimit > 0
            && _customer.Balance + pay.Credit > _customer.CreditLimit
            && !Ui.Confirm(Loc.T("pos.over_limit", _customer.Name, Fmt.Money(_customer.CreditLimit))))
            return;

        Sale? sale = null;
        // Ui.Run reports failure as false, and the cart stays intact for another try; a copy of
        // the line list is passed.
        if (!Ui.Run(() => sale = Sales.Complete(_cart.ToList(), _invoiceDiscount, pay)))
            return;

        _lastSaleId = sale!.Id;
        (Window.GetWindow(this) as Views.MainWindow)?.RefreshShift();
        // The drawer is opened only when the sale took cash.
        if (sale.CashAmount > 0) CashDrawer.AfterCashSale();
        if (dlg.PrintReceipt) ReceiptPrinter.TryPrint(sale.Id, copy: false);

        ResetCart();
        // Reloaded because the sale changes best-seller ranking and stock badges.
        LoadQuickItems();
        Ui.Toast(pay.Change > 0 ? Loc.T("pos.sale_done_change", sale.InvoiceNo, Fmt.MoneyC(pay.Change)) : Loc.T("pos.sale_done", sale.InvoiceNo), true);
    }

    private void Reprint_Click(object s, RoutedEventArgs e)
    {
        long id = _lastSaleId;
        // With no sale completed here yet, the current user's most recent sale is used.
        if (id == 0) id = Db.Scalar<long?>("SELECT id FROM sales WHERE user_id=@u ORDER BY id DESC LIMIT 1",
            new { u = Session.UserId }) ?? 0;
        if (id == 0) { Ui.Toast(Loc.T("pos.no_last_sale"), false); return; }
        ReceiptPrinter.TryPrint(id, copy: true);
        FocusScan();
    }

    private void Return_Click(object s, RoutedEventArgs e)
    {
        if (!Supervisor.Allow("RETURNS")) return;
        var f = new FormDialog(Loc.T("ret.title"), 400, Loc.T("btn.next"))
            .Text("no", Loc.T("ret.invoice_no"), "", true, placeholder: "S26-000001");
        if (!f.Ask()) return;
        Sale? sale = Sales.GetByNo(f.S("no"));
        if (sale == null) { Ui.Error(Loc.T("ret.not_found")); return; }
        if (new ReturnDialog(sale) { Owner = Window.GetWindow(this) }.ShowDialog() == true)
            (Window.GetWindow(this) as Views.MainWindow)?.RefreshShift();
        FocusScan();
    }

    // ---------- keyboard ----------

    private void OnKeys(object s, KeyEventArgs e)
    {
        // Cases that run an action fall to e.Handled below; cases that return leave the key for
        // the focused control.
        switch (e.Key) {
            case Key.F2: FocusScan(); break;
            case Key.F4: Qty_Click(null, null); break;
            case Key.F6: Price_Click(null, null); break;
            case Key.F7: LineDiscount_Click(null, null); break;
            case Key.F8: InvoiceDiscount_Click(null, null); break;
            case Key.F9: Hold_Click(null, null); break;
            case Key.F10: Resume_Click(null, null); break;
            case Key.F11: Drawer_Click(null, null); break;
            case Key.F12: PayCash_Click(null, null); break;
            case Key.Escape:
                // While the popup is open, Escape is left to SearchList_Key; otherwise it first
                // clears typed text and only on an empty box asks to clear the cart.
                if (SearchPopup.IsOpen) return;
                else if (ScanBox.Text.Length > 0) { ScanBox.Clear(); break; }
                Clear_Click(null, null); break;

            case Key.Delete:
                // Delete edits the text while the scan box has input; otherwise it removes the
                // selected or last line.
                if (ReferenceEquals(Keyboard.FocusedElement, ScanBox) && ScanBox.Text.Length != 0) return;
                if (Selected != null) _cart.Remove(Selected);
                break;
            case Key.Add:
                if (ScanBox.Text.Length != 0) return;   // "+"/"-" stay plain text while the box has input
                // Numpad plus adds one unit, or one whole pack on pack lines; weighed lines are
                // skipped.
                if (Selected is { IsWeighted: false } a) a.Qty += a.PackFactor > 0 ? a.PackFactor : 1000;
                break;
            case Key.Subtract:
                if (ScanBox.Text.Length != 0) return;
                // Minus never goes below one step: a line of 1000 stays at 1000, and removing it
                // is left to Delete.
                if (Selected is { IsWeighted: false } b && b.Qty > (b.PackFactor > 0 ? b.PackFactor : 1000))
                    b.Qty -= b.PackFactor > 0 ? b.PackFactor : 1000;
                break;
            case Key.Up:
                // Up and Down move the cart selection only from the scan box with no popup open,
                // so the popup and other controls keep their own arrow keys.
                if (!ReferenceEquals(Keyboard.FocusedElement, ScanBox) || SearchPopup.IsOpen || _cart.Count <= 0) return;
                // With nothing selected, Up jumps to the last row.
                CartGrid.SelectedIndex = Math.Max(0, (CartGrid.SelectedIndex < 0 ? _cart.Count : CartGrid.SelectedIndex) - 1);
                break;
            case Key.Down:
                if (!ReferenceEquals(Keyboard.FocusedElement, ScanBox) || SearchPopup.IsOpen || _cart.Count <= 0) return;
                // With nothing selected (index -1), Down selects the first row.
                CartGrid.SelectedIndex = Math.Min(_cart.Count - 1, CartGrid.SelectedIndex + 1);
                break;
            default: return;
        }
        e.Handled = true;
    }

    // ---------- view model for the quick tiles ----------

    public sealed class Tile
    {
        /// <summary>
        /// P is null only if a tile is built without a product; the quick-tile query always sets
        /// it.
        /// </summary>
        public Product? P { get; init; }
        public ImageSource? Img { get; init; }
        /// First letter of the product name, uppercase, shown when no image.
        public string Initial => string.IsNullOrEmpty(P?.Name) ? "?" : P.Name.Trim()[..1].ToUpperInvariant();
        /// Out-of-stock badge; not shown for weighed products.
        public Visibility OutVisibility => P!.IsOut && !P.IsWeighted ? Visibility.Visible : Visibility.Collapsed;
    }
}
