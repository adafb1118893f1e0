/*
 * Builds the customer picker in code. A search box refreshes a list filled from Customers.List,
 * and buttons let the user create a customer or pick a walk-in sale. PartyForms holds the edit
 * dialogs for customers and suppliers; each writes the form values back, saves through Ui.Run and
 * returns the stored record. The picker uses EditCustomer to create customers.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Views;

/// <summary>
/// The outer nullable carries meaning: a null Picked? means cancelled, while Picked with a null
/// customer means a walk-in sale.
/// </summary>
public record struct Picked(Customer? customer);

public static class CustomerPicker
{
    public static Picked? Pick(Customer? current)
    {
        var search = new TextBox { Tag = Loc.T("cust.search") };
        var list = new ListBox { Height = 320, DisplayMemberPath = "Display" };
        // Every keystroke rebuilds the list from anonymous items. Display adds the balance only
        // when it is positive, so a customer with balance 0 shows just ToString().
        void Load() => list.ItemsSource = Customers.List(search.Text)
            .Select(c => new { C = c, Display = c.Balance > 0 ? $"{c}   ·   {Loc.T("col.balance")}: {Fmt.Money(c.Balance)}" : c.ToString() }).ToList();
        search.TextChanged += (_, _) => Load();
        Load();

        var f = new FormDialog(Loc.T("cust.pick"), 520, Loc.T("btn.select"));
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
        // A result set by the New or Walk-in button wins over any list selection when the dialog
        // closes.
        Picked? result = null;
        var newBtn = new Button { Content = Ui.IconText("\uE710", Loc.T("cust.new")) };
        newBtn.Click += (_, _) =>
        {
            var created = PartyForms.EditCustomer(null);
            // If creating a customer is cancelled, the picker stays open.
            if (created != null) { result = new Picked(created); f.DialogResult = true; }
        };
        var walkBtn = new Button { Content = Loc.T("pos.walk_in"), Margin = new Thickness(8, 0, 0, 0) };
        walkBtn.Click += (_, _) => { result = new Picked(null); f.DialogResult = true; };
        panel.Children.Add(newBtn);
        panel.Children.Add(walkBtn);

        var custom = new StackPanel();
        custom.Children.Add(search);
        custom.Children.Add(new Border { Height = 8 });
        custom.Children.Add(list);
        custom.Children.Add(panel);
        f.Custom(null, custom);
        // A double-click closes the dialog only over a selected item. Confirming with nothing
        // selected returns null further down.
        list.MouseDoubleClick += (_, _) => { if (list.SelectedItem != null) f.DialogResult = true; };
        // The Down arrow moves from the search box to the first list entry.
        search.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Down) { list.Focus(); list.SelectedIndex = 0; } };
        if (f.Ask() != true) return null;
        if (result != null) return result;
        // The list items are anonymous types, so dynamic is used to read the Customer stored in C.
        dynamic? item = list.SelectedItem;
        if (item == null) return null;
        return new Picked((Customer?)item.C);
    }
}

public static class PartyForms
{
    public static Customer? EditCustomer(Customer? c)
    {
        // A null argument starts a new customer, and Id 0 selects the "new" title.
        c ??= new Customer();
        var f = new FormDialog(c.Id == 0 ? Loc.T("cust.new") : Loc.T("cust.edit"))
            .Text("name", Loc.T("col.name"), c.Name, required: true)
            .Text("phone", Loc.T("col.phone"), c.Phone)
            .Text("address", Loc.T("set.address"), c.Address)
            .Number("limit", Loc.T("col.credit_limit"), c.CreditLimit > 0 ? c.CreditLimit : null)
            .Note(Loc.T("cust.limit_hint"), "Muted")
            .Text("notes", Loc.T("col.note"), c.Notes, false, true);
        // The phone box always runs left to right, whatever the form's flow direction.
        f.Get<TextBox>("phone").FlowDirection = System.Windows.FlowDirection.LeftToRight;
        if (f.Ask() != true) return null;
        c.Name = f.S("name"); c.Phone = f.S("phone"); c.Address = f.S("address");
        c.CreditLimit = f.L("limit"); c.Notes = f.S("notes");
        // A failed save returns null. Otherwise the record is read back by its Id.
        if (!Ui.Run(() => Customers.Save(c))) return null;
        return Customers.Get(c.Id);
    }

    public static Supplier? EditSupplier(Supplier? s)
    {
        s ??= new Supplier();
        var f = new FormDialog(s.Id == 0 ? Loc.T("sup.new") : Loc.T("sup.edit"))
            .Text("name", Loc.T("col.name"), s.Name, required: true)
            .Text("phone", Loc.T("col.phone"), s.Phone)
            .Text("address", Loc.T("set.address"), s.Address)
            .Text("notes", Loc.T("col.note"), s.Notes, false, true);
        f.Get<TextBox>("phone").FlowDirection = System.Windows.FlowDirection.LeftToRight;
        if (f.Ask() != true) return null;
        s.Name = f.S("name"); s.Phone = f.S("phone"); s.Address = f.S("address"); s.Notes = f.S("notes");
        // Works the same as for customers: null on failure, otherwise the stored supplier reloaded
        // by Id.
        if (!Ui.Run(() => Suppliers.Save(s))) return null;
        return Suppliers.Get(s.Id);
    }
}
