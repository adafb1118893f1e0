/*
 * A WPF dialog, with its whole layout built in code, that adds a new product or edits an existing
 * one, together with its unit barcodes, opening stock and image. The constructor fills the
 * controls from the product, or from a fresh active Product when none is given, and loads the
 * stored barcodes into an observable list of BarcodeRow objects. Refresh redraws one grid row per
 * entry, and each text box writes its text back into its row object. CodeEntered checks a scanned
 * code against the other rows and the database. Save validates the form, resolves or creates the
 * category, then hands the product, barcodes, opening stock and expiry to Products.Save, and
 * stores the image only after that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Views;

/// <summary>Add/edit product.</summary>
public class ProductDialog : SdWindow
{
    /// <summary>
    /// Product being edited; Save writes the form values onto this same instance before passing it
    /// to Products.Save.
    /// </summary>
    private readonly Product _p;
    private readonly TextBox _name, _sku, _unit, _price, _cost, _min, _scale, _notes, _open, _margin;
    private readonly ComboBox _cat;
    private readonly CheckBox _weighted, _expiry, _active;
    private readonly DatePicker _openExp;
    // ── barcode rows ──
    public class BarcodeRow
    {
        /// <summary>
        /// Each property holds the raw text from the matching box of one row, so invalid input
        /// survives a Refresh; parsing happens only in Save.
        /// </summary>
        public string Barcode { get; set; } = "";
        public string UnitLabel { get; set; } = "";
        public string Qty { get; set; } = "1";
        /// <summary>
        /// Save turns this into null when it does not parse or is not above zero, and otherwise
        /// rounds it to a whole number.
        /// </summary>
        public string Price { get; set; } = "";   // الباركود — السعر الافتراضي للعبوة (0 = سعر المنتج)
    }
    /// <summary>
    /// Refresh rebuilds the row UI from this list, so it is the source of truth; the constructor
    /// and the delete button keep at least one row in it.
    /// </summary>
    private readonly ObservableCollection<BarcodeRow> _codes = new();
    private readonly bool _scanFirst;             // جاي من «منتج جديد» → أول باركود هيدوس عليه سكان الأول
    /// <summary>
    /// Set by Refresh to the barcode box of the first row; the Loaded handler focuses it when
    /// _scanFirst is true.
    /// </summary>
    private TextBox? _firstCode;
    /// <summary>
    /// Numeric boxes are forced left-to-right so digits keep their order inside a right-to-left
    /// layout.
    /// </summary>
    private static TextBox Num() => new() { FlowDirection = System.Windows.FlowDirection.LeftToRight, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
    /// <summary>
    /// Assigned in the constructor before the first Refresh call; Refresh must not run before that.
    /// </summary>
    private StackPanel _codesHost = null!;

    /// <summary>true لو المستخدم ضغط «حفظ وإضافة منتج تاني».</summary>
    public bool AddAnother { get; private set; }

    public ProductDialog(Product? p, string? barcode = null)
    {
        _p = p ?? new Product { Active = true };
        // Id 0 means the product has not been saved yet; the same test also controls the save-next
        // button, the opening-stock fields and the scan hint.
        Title = _p.Id == 0 ? Loc.T("prod.add") : Loc.T("prod.edit");
        Width = 900; Height = 760; MinHeight = 600;
        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        _weighted = new CheckBox { Content = Loc.T("prod.weighted") };
        _expiry = new CheckBox { Content = Loc.T("prod.track_expiry") };
        _active = new CheckBox { Content = Loc.T("prod.active") };
        _openExp = new DatePicker { FlowDirection = System.Windows.FlowDirection.LeftToRight };
        _cat = new ComboBox { DisplayMemberPath = "Name", IsEditable = true, ItemsSource = Products.Categories() };
        _name = new TextBox { Text = _p.Name ?? "" };
        _sku = new TextBox { Text = _p.Sku ?? "" };
        _unit = new TextBox { Text = _p.UnitName ?? "" };
        // A price of zero or less shows an empty box, so the user has to type a price, which Save
        // requires.
        _price = Num() ; _price.Text = _p.Price > 0 ? _p.Price.ToString() : "";
        _cost = Num(); _cost.Text = _p.Cost > 0 ? Math.Round(_p.Cost, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) : "";
        _min = Num(); _min.Text = _p.MinStock > 0 ? Fmt.Qty(_p.MinStock) : "";
        _scale = new TextBox { Text = _p.ScaleCode ?? "" };
        _notes = new TextBox { Text = _p.Notes ?? "" };
        _open = Num();
        _margin = new TextBox { IsReadOnly = true };
        _weighted.IsChecked = _p.IsWeighted; _expiry.IsChecked = _p.TrackExpiry; _active.IsChecked = _p.Active;
        // Selects the category with a matching id; if none matches, the combo stays empty.
        if (_p.CategoryId is long cid) _cat.SelectedItem = ((List<Category>)_cat.ItemsSource).FirstOrDefault(c => c.Id == cid);
        // A new product skips the lookup; stored factors are formatted with Fmt.Qty, and a missing
        // pack price becomes empty text.
        foreach (var b in _p.Id == 0 ? [] : Products.Barcodes(_p.Id))
            _codes.Add(new BarcodeRow { Barcode = b.Barcode, UnitLabel = b.UnitLabel, Qty = Fmt.Qty(b.Factor), Price = b.Price?.ToString() ?? "" });
        // Guarantees one starting row, prefilled with the trimmed barcode passed in, if any.
        if (_codes.Count == 0) _codes.Add(new BarcodeRow { Barcode = barcode?.Trim() ?? "" });
        // The first barcode box gets focus only for a new product opened without a barcode.
        _scanFirst = _p.Id == 0 && string.IsNullOrWhiteSpace(barcode);
        // The margin is recalculated on every keystroke in either the price or the cost box.
        _price.TextChanged += (_, _) => UpdateMargin();
        _cost.TextChanged += (_, _) => UpdateMargin();

        var root = new DockPanel { Margin = new System.Windows.Thickness(26, 20, 26, 20) };
        var head = new TextBlock { Text = Title, Style = (System.Windows.Style)FindResource("H2"), Margin = new System.Windows.Thickness(0, 0, 0, 14) };
        DockPanel.SetDock(head, System.Windows.Controls.Dock.Top); root.Children.Add(head);

        // أزرار الحفظ — Dock Bottom عشان تفضل ظاهرة مهما كبر المحتوى.
        var buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new System.Windows.Thickness(0, 14, 0, 0) };
        // IsDefault lets Enter trigger Save, except in barcode boxes, which mark Enter as handled
        // in PreviewKeyDown.
        var ok = new Button { Content = Loc.T("btn.save"), Style = (System.Windows.Style)FindResource("Primary"), MinWidth = 130, IsDefault = true };
        ok.Click += (_, _) => Save();
        var okNew = new Button { Content = Loc.T("prod.save_next"), MinWidth = 130, Margin = new System.Windows.Thickness(8, 0, 0, 0), Visibility = _p.Id == 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed };
        // AddAnother is set before Save so the caller can read it after the dialog closes, and it
        // is cleared again if validation fails or the save does not go through.
        okNew.Click += (_, _) => { AddAnother = true; Save(); if (DialogResult != true) AddAnother = false; };
        var cancel = new Button { Content = Loc.T("btn.cancel"), IsCancel = true, MinWidth = 100, Margin = new System.Windows.Thickness(8, 0, 0, 0) };
        buttons.Children.Add(ok); buttons.Children.Add(okNew); buttons.Children.Add(cancel);
        // Docked before the ScrollViewer is added, so the buttons stay visible while the last
        // child fills the remaining space.
        DockPanel.SetDock(buttons, System.Windows.Controls.Dock.Bottom); root.Children.Add(buttons);

        var body = new StackPanel();

        // باركودات الوحدات — فوق الفورم عشان تبان علطول.
        var codeBox = new StackPanel { Margin = new System.Windows.Thickness(0, 0, 0, 10) };
        var codeHead = new DockPanel { Margin = new System.Windows.Thickness(0, 6, 0, 8) };
        var genBtn = new Button { Content = Loc.T("prod.generate_barcode"), MinHeight = 32, Padding = new System.Windows.Thickness(12, 4, 12, 4) };
        // Fills the first row whose barcode is blank before adding a new one, so the empty starter
        // row gets the generated code; Refresh is needed because BarcodeRow raises no change
        // notifications.
        genBtn.Click += (_, _) => { var empty = _codes.FirstOrDefault(c => string.IsNullOrWhiteSpace(c.Barcode)); var bc = Products.NewInternalBarcode(); if (empty is not null) empty.Barcode = bc; else _codes.Add(new BarcodeRow { Barcode = bc });  Refresh(); };
        var addBtn = new Button { Content = Ui.IconText("\uE710", Loc.T("prod.add_barcode")), MinHeight = 32, Padding = new System.Windows.Thickness(12, 4, 12, 4), Margin = new System.Windows.Thickness(8, 0, 0, 0) };
        addBtn.Click += (_, _) => { _codes.Add(new BarcodeRow()); Refresh(); };
        var codeBtns = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        codeBtns.Children.Add(genBtn); codeBtns.Children.Add(addBtn);
        DockPanel.SetDock(codeBtns, System.Windows.Controls.Dock.Right);
        codeHead.Children.Add(codeBtns);
        codeHead.Children.Add(new TextBlock { Text = Loc.T("prod.barcodes"), Style = (System.Windows.Style)FindResource("H2"), VerticalAlignment = System.Windows.VerticalAlignment.Center });
        codeBox.Children.Add(codeHead);
        // The scan-first hint line is shown only for a new product.
        codeBox.Children.Add(new TextBlock { Text = (_p.Id == 0 ? Loc.T("prod.scan_first") + "\n" : "") + Loc.T("prod.barcodes_hint"), Style = (System.Windows.Style)FindResource("MutedText"), FontSize = 12, Margin = new System.Windows.Thickness(0, 0, 0, 8), TextWrapping = System.Windows.TextWrapping.Wrap });
        _codesHost = new StackPanel();
        codeBox.Children.Add(_codesHost);
        body.Children.Add(new System.Windows.Controls.Border { Style = (System.Windows.Style)FindResource("Card"), Child = codeBox, Margin = new System.Windows.Thickness(0, 0, 0, 14) });

        // شبكة ديناميكية.
        var g = new Grid();
        // Builds five columns, three for content and two 14-pixel gaps; field column c maps to
        // grid column 2c, and a span s covers 2s−1 grid columns. For example, column 0 with span 2
        // covers grid columns 0 to 2.
        for (int i = 0; i < 3; i++) { g.ColumnDefinitions.Add(new ColumnDefinition()); if (i < 2) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(14) }); }
        // Captured by the local Field function, so each row++ below moves the fields that follow
        // onto the next grid row.
        int row = 0;
        void Field(string label, System.Windows.UIElement el, int col, int span = 1)
        {
            while (g.RowDefinitions.Count <= row) g.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            var sp = new StackPanel { Margin = new System.Windows.Thickness(0, 0, 0, 12) };
            // Callers pass null! to place a control with no caption above it.
            if (label is not null) sp.Children.Add(new TextBlock { Text = label, Style = (System.Windows.Style)FindResource("Label") });
            sp.Children.Add(el);
            Grid.SetRow(sp, row); Grid.SetColumn(sp, col * 2); Grid.SetColumnSpan(sp, span * 2 - 1);
            g.Children.Add(sp);
        }
        Field(Loc.T("col.name") + " *", _name, 0, 2); Field(Loc.T("col.sku"), _sku, 2);
        row++; Field(Loc.T("col.category"), _cat, 0); Field(Loc.T("prod.unit_name"), _unit, 1); Field(Loc.T("prod.scale_code"), _scale, 2);
        row++; Field(Loc.T("col.price") + " *", _price, 0);
        // Cost and margin appear only with the VIEW_COST permission; Save writes Cost back only
        // under the same check.
        if (Session.Can("VIEW_COST")) { Field(Loc.T("col.cost"), _cost, 1); Field(Loc.T("col.margin"), _margin, 2); }
        row++; Field(Loc.T("col.min_stock"), _min, 0);
        // New products get opening-stock inputs; existing products show their stock read-only next
        // to a hint.
        if (_p.Id == 0) { Field(Loc.T("prod.opening_stock"), _open, 1); Field(Loc.T("prod.opening_expiry"), _openExp, 2); }
        else { var stk = new TextBox { Text = Fmt.Qty(_p.Stock, _p.IsWeighted), IsReadOnly = true, FlowDirection = System.Windows.FlowDirection.LeftToRight }; Field(Loc.T("col.stock"), stk, 1); Field(null!, new TextBlock { Text = Loc.T("prod.stock_hint"), Style = (System.Windows.Style)FindResource("MutedText"), FontSize = 12, Margin = new System.Windows.Thickness(0, 22, 0, 0) }, 2); }
        row++; var flags = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        foreach (var cb in new[] { _weighted, _expiry, _active }) { cb.Margin = new System.Windows.Thickness(0, 0, 22, 0); flags.Children.Add(cb); }
        // Span 3 stretches the checkbox strip across all five grid columns.
        Field(null!, flags, 0, 3);
        body.Children.Add(g);
        NotesField(body);

        // صورة المنتج.
        body.Children.Add(ImageBlock());

        // Added last, so the DockPanel lets it fill the space between the header and the buttons.
        root.Children.Add(new ScrollViewer { Content = body, VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto });
        Content = root;
        // Refresh builds the rows and sets _firstCode before Loaded runs, and UpdateMargin shows
        // the starting margin.
        Refresh(); UpdateMargin();
        Loaded += (_, _) => { if (_scanFirst && _firstCode is not null) _firstCode.Focus(); else _name.Focus(); };
    }

    private void NotesField(StackPanel body)
    {
        body.Children.Add(new TextBlock { Text = Loc.T("col.note"), Style = (System.Windows.Style)FindResource("Label"), Margin = new System.Windows.Thickness(2, 12, 2, 4) });
        // Multi-line notes, with Enter inserting a line break.
        _notes.AcceptsReturn = true; _notes.MinHeight = 60;
        body.Children.Add(_notes);
    }

    /// <summary>سكان/إدخال باركود في صف: لو مكرر في الصفوف أو تابع لمنتج تاني يطلع خطأ، وإلا التركيز يروح للاسم أو السعر.</summary>
    private void CodeEntered(TextBox box)
    {
        // Digits are normalised and the result trimmed, then written back to the box; that write
        // raises TextChanged, which updates the row object.
        var code = Fmt.NormalizeDigits(box.Text ?? "").Trim();
        box.Text = code;
        // Pressing Enter on an empty box just moves focus to the name.
        if (code.Length == 0) { _name.Focus(); return; }
        // The current row always matches itself, so a count above one means another row holds the
        // same trimmed code.
        if (_codes.Count(c => c.Barcode?.Trim() == code) > 1)
        { Ui.Error(Loc.T("err.barcode_dup", code)); box.SelectAll(); return; }
        // A code that already belongs to this same product is accepted when editing.
        var existing = Products.FindByBarcode(code);
        if (existing is not null && existing.Id != _p.Id)
        { Ui.Error(Loc.T("prod.barcode_exists", code, existing.Name)); box.SelectAll(); return; }
        // Focus goes to the name if it is empty, otherwise to the price if that is empty, and
        // otherwise back to the name.
        if (string.IsNullOrWhiteSpace(_name.Text)) _name.Focus();
        else if (string.IsNullOrWhiteSpace(_price.Text)) _price.Focus();
        else _name.Focus();
    }

    /// <summary>يرسم صفوف الباركودات — كل صف: الباركود + الوحدة + معامل التحويل ليها.</summary>
    private void Refresh()
    {
        // The rows are rebuilt from scratch after every add, remove or generate, because the row
        // objects do not notify the UI.
        _codesHost.Children.Clear();
        _firstCode = null;
        // عريض: الباركود (Enter من الماسح ⇒ CodeEntered) · الوحدة · الكمية · السعر الافتراضي للعبوة.
        foreach (var c in _codes.ToList())
        {
            var g = new Grid { Margin = new System.Windows.Thickness(0, 0, 0, 6) };
            // Star widths 2.2, 1.3, 0.8 and 1.0 size barcode, unit, quantity and pack price,
            // followed by a fixed 44-pixel delete column.
            foreach (var w in (double[])[2.2, 1.3, 0.8, 1.0])
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(w, System.Windows.GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(44) });
            var code = new TextBox { Text = c.Barcode, Tag = Loc.T("col.barcode"), FlowDirection = System.Windows.FlowDirection.LeftToRight, Margin = new System.Windows.Thickness(0, 0, 6, 0) };
            // Hand-written one-way binding: every edit is copied into the row object that Save
            // reads.
            code.TextChanged += (_, _) => c.Barcode = code.Text;
            code.FontFamily = new System.Windows.Media.FontFamily("Consolas"); code.FontSize = 16;
            // PreviewKeyDown catches the Enter a scanner sends before the default button sees it,
            // so a scan runs CodeEntered instead of saving.
            code.PreviewKeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Enter) { e.Handled = true; CodeEntered(code); } };
            if (_firstCode is null) _firstCode = code;
            var lbl = new TextBox { Text = c.UnitLabel, Tag = Loc.T("prod.pack_label"), Margin = new System.Windows.Thickness(0, 0, 6, 0) };
            lbl.TextChanged += (_, _) => c.UnitLabel = lbl.Text;
            var qty = new TextBox { Text = c.Qty, Tag = Loc.T("prod.pack_qty"), FlowDirection = System.Windows.FlowDirection.LeftToRight, Margin = new System.Windows.Thickness(0, 0, 6, 0), ToolTip = Loc.T("prod.pack_qty") };
            qty.TextChanged += (_, _) => c.Qty = qty.Text;
            var price = new TextBox { Text = c.Price, Tag = Loc.T("prod.pack_price"), FlowDirection = System.Windows.FlowDirection.LeftToRight, Margin = new System.Windows.Thickness(0, 0, 6, 0), ToolTip = Loc.T("prod.pack_price") };
            price.TextChanged += (_, _) => c.Price = price.Text;
            var del = new Button { Content = "\uE74D", Style = (System.Windows.Style)FindResource("IconButton") };
            del.SetResourceReference(Control.ForegroundProperty, "Danger");
            // Removing the last row adds a blank one, so there is always a box to scan into.
            del.Click += (_, _) => { _codes.Remove(c); if (_codes.Count == 0) _codes.Add(new BarcodeRow()); Refresh(); };
            Grid.SetColumn(lbl, 1); Grid.SetColumn(qty, 2); Grid.SetColumn(price, 3); Grid.SetColumn(del, 4);
            g.Children.Add(code); g.Children.Add(lbl); g.Children.Add(qty); g.Children.Add(price); g.Children.Add(del);
            _codesHost.Children.Add(g);
        }
    }

    /// <summary>
    /// Margin as a percentage of price, plus the absolute difference; for example, price 100 and
    /// cost 75 give "25.0%" and Fmt.Money(25).
    /// </summary>
    private void UpdateMargin()
    {
        var price = Fmt.ParseMoney(_price.Text);
        // Clears the margin when the cost does not parse or the price is not positive, which also
        // avoids dividing by zero.
        if (!Fmt.TryParseNumber(_cost.Text, out var cost) || price <= 0) { _margin.Text = ""; return; }
        var m = (price - cost) * 100.0 / price;
        _margin.Text = $"{m:0.0}%   ({Fmt.Money(price - cost)})";
    }

    private void Save()
    {
        if (string.IsNullOrWhiteSpace(_name.Text)) { Ui.Error(Loc.T("err.required_field", Loc.T("col.name"))); _name.Focus(); return; }
        // Price must parse and not be negative; zero is accepted.
        if (!Fmt.TryParseNumber(_price.Text, out var price) || price < 0) { Ui.Error(Loc.T("err.invalid_number", Loc.T("col.price"))); _price.Focus(); return; }
        // The success flags for cost and minimum stock are ignored; whatever value the out
        // parameter holds is used.
        Fmt.TryParseNumber(_cost.Text, out var cost);
        Fmt.TryParseNumber(_min.Text, out var minSt);
        // The confirmation appears only when the user can see cost and the cost exceeds a positive
        // price; declining stops the save.
        if (Session.Can("VIEW_COST") && cost > price && price > 0 && !Ui.Confirm(Loc.T("prod.cost_above_price"))) return;
        long? catId = null;
        var catText = _cat.Text?.Trim();
        if (!string.IsNullOrEmpty(catText))
        {
            // An existing category is matched case-insensitively; otherwise a new one is saved and
            // looked up again by exact name to obtain its id.
            var existing = Products.Categories().FirstOrDefault(c => string.Equals(c.Name, catText, StringComparison.OrdinalIgnoreCase));
            if (existing is not null) catId = existing.Id;
            else { Products.SaveCategory(new Category { Name = catText }); catId = Products.Categories().First(c => c.Name == catText).Id; }
        }
        _p.Name = _name.Text.Trim(); _p.Sku = string.IsNullOrWhiteSpace(_sku.Text) ? null : _sku.Text.Trim();
        _p.CategoryId = catId; _p.UnitName = _unit.Text.Trim(); _p.IsWeighted = _weighted.IsChecked == true;
        // Price is stored as a whole number using Math.Round's default to-even rounding, so 12.5
        // becomes 12. Without VIEW_COST the product's existing cost is left untouched.
        _p.Price = (long)Math.Round(price); if (Session.Can("VIEW_COST")) _p.Cost = cost;
        // Minimum stock goes through Fmt.ToMilli, the same conversion used below for barcode
        // factors and opening stock.
        _p.MinStock = Fmt.ToMilli(minSt); _p.TrackExpiry = _expiry.IsChecked == true; _p.Active = _active.IsChecked == true;
        _p.ScaleCode = string.IsNullOrWhiteSpace(_scale.Text) ? null : _scale.Text.Trim(); _p.Notes = _notes.Text.Trim();
        // Blank rows are dropped; a quantity that is unparsable or not positive becomes 1, and a
        // pack price becomes null unless it is above zero.
        var codes = _codes.Where(c => !string.IsNullOrWhiteSpace(c.Barcode))
            .Select(c => { Fmt.TryParseNumber(c.Qty, out var q); if (q <= 0) q = 1; return new ProductBarcode { Barcode = c.Barcode.Trim(), UnitLabel = c.UnitLabel?.Trim() ?? "", Factor = Fmt.ToMilli(q), Price = Fmt.TryParseNumber(c.Price, out var bp) && bp > 0 ? (long?)Math.Round(bp) : null }; }).ToList();
        Fmt.TryParseNumber(_open.Text, out var open);
        // The expiry day is formatted by Clock.Day only when a date has been picked.
        string? expDay = _openExp.SelectedDate is { } d ? Core.Clock.Day(d) : null;
        // The image is written only after Products.Save returns the id, and only if it changed;
        // DialogResult is set true, closing the dialog, only when Ui.Run reports success.
        if (Ui.Run(() => { var id = Products.Save(_p, codes, Fmt.ToMilli(open), expDay); if (_imgChanged) ProductImages.Set(id, _img); })) DialogResult = true;
    }

    // ── صورة المنتج (اختيار / إزالة / معاينة) ──
    private byte[]? _img; private bool _imgChanged;
    /// <summary>
    /// Assigned in ImageBlock, which the constructor calls before anything uses it.
    /// </summary>
    private System.Windows.Controls.Image _pic = null!;

    private System.Windows.FrameworkElement ImageBlock()
    {
        _pic = new System.Windows.Controls.Image { Width = 96, Height = 96, Stretch = System.Windows.Media.Stretch.UniformToFill };
        var frame = new System.Windows.Controls.Border { Width = 96, Height = 96, CornerRadius = new System.Windows.CornerRadius(14), ClipToBounds = true, Child = _pic };
        frame.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "Panel2");
        // A failure loading the stored image is swallowed, leaving the preview empty.
        if (_p.Id > 0) { try { _img = ProductImages.Get(_p.Id); } catch { } }
        // The preview is decoded from the held bytes at size 192, or cleared when there are none.
        void Show() => _pic.Source = _img is null ? null : Brand.FromBytes(_img, 192);
        Show();
        var choose = new Button { Content = Ui.IconText("\uEB9F", Loc.T("prod.image_choose")), MinHeight = 34 };
        var remove = new Button { Content = Loc.T("prod.image_remove"), MinHeight = 34, Margin = new System.Windows.Thickness(8, 0, 0, 0) };
        choose.Click += (_, _) =>
        {
            var f = Ui.OpenFile("Images|*.png;*.jpg;*.jpeg;*.bmp;*.webp;*.gif"); if (f is null) return;
            // The chosen file is shrunk to a thumbnail at size 320; on error the message is shown
            // and the previous image stays.
            try { _img = Brand.ToThumb(f, 320); _imgChanged = true; Show(); } catch (Exception ex) { Ui.Error(ex.Message); }
        };
        // Removing sets the bytes to null and marks them changed, so Save passes null to
        // ProductImages.Set.
        remove.Click += (_, _) => { _img = null; _imgChanged = true; Show(); };
        var texts = new StackPanel { Margin = new System.Windows.Thickness(16, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center };
        texts.Children.Add(new TextBlock { Text = Loc.T("prod.image"), Style = (System.Windows.Style)FindResource("H2") });
        texts.Children.Add(new TextBlock { Text = Loc.T("prod.image_hint"), Style = (System.Windows.Style)FindResource("MutedText"), FontSize = 12, TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(0, 2, 0, 8) });
        var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal }; row.Children.Add(choose); row.Children.Add(remove);
        texts.Children.Add(row);
        var g = new DockPanel();
        // Docking the frame left lets the text column fill the rest of the card.
        DockPanel.SetDock(frame, System.Windows.Controls.Dock.Left);
        g.Children.Add(frame); g.Children.Add(texts);
        return new System.Windows.Controls.Border { Style = (System.Windows.Style)FindResource("Card"), Child = g, Margin = new System.Windows.Thickness(0, 14, 0, 0) };
    }
}
