/*
 * Defines the role and permission key strings and the starting permission set each role receives.
 */
using System.Linq;

namespace ElraVan.Core.Data;

public static class Roles
{
    public const string Owner = "OWNER";
    public const string Manager = "MANAGER";
    public const string Accountant = "ACCOUNTANT";
    public const string Cashier = "CASHIER";
    public static readonly string[] All = [Owner, Manager, Accountant, Cashier];
}

/// <summary>Capabilities assignable to a user (all apply to Owner regardless).</summary>
public static class Perm
{
    /// <summary>
    /// These values are matched exactly against the comma-separated Permissions text in User.Has.
    /// </summary>
    public const string Pos = "POS", Discount = "DISCOUNT", EditPrice = "EDIT_PRICE", Returns = "RETURNS";
    public const string Products = "PRODUCTS", Inventory = "INVENTORY", Purchases = "PURCHASES";
    public const string Customers = "CUSTOMERS", Suppliers = "SUPPLIERS", Expenses = "EXPENSES";
    public const string Cash = "CASH", Reports = "REPORTS", ViewCost = "VIEW_COST", Users = "USERS", Settings = "SETTINGS", Backup = "BACKUP";
    public const string CreditSale = "CREDIT_SALE";
    /// <summary>
    /// All holds every key once. Defaults hands Owner this same array instance and Manager a copy
    /// without Users. Any role other than Owner, Manager or Accountant, including Cashier or an
    /// unknown string, gets Pos, Customers, Cash and CreditSale.
    /// </summary>
    public static readonly string[] All = [Pos, Discount, EditPrice, CreditSale, Returns, Products, Inventory, Purchases,
        Customers, Suppliers, Expenses, Cash, Reports, ViewCost, Users, Settings, Backup];

    /// <summary>Default capability sets per role.</summary>
    public static string[] Defaults(string role) => role switch
    {
        Roles.Owner => All,
        Roles.Manager => All.Where(p => p != Users).ToArray(),
        Roles.Accountant => [Purchases, Customers, Suppliers, Expenses, Cash, Reports, ViewCost, Inventory, Products],
        _ => [Pos, Customers, Cash, CreditSale]
    };
}
