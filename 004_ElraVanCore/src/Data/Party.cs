/*
 * Customer and Supplier hold a party's contact data, active flag and running balance, with display
 * helpers over those values.
 */
namespace ElraVan.Core.Data;

public class Customer
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public long CreditLimit { get; set; }
    public long Balance { get; set; }
    public bool Active { get; set; } = true;
    public string? Notes { get; set; }
    public string CreatedAt { get; set; }
    public string BalanceText => Fmt.Money(Balance);
    /// <summary>
    /// A limit of zero or less shows a dash instead of an amount.
    /// </summary>
    public string CreditLimitText => CreditLimit > 0 ? Fmt.Money(CreditLimit) : "—";
    /// <summary>
    /// Phone is appended only when it has non-whitespace text; otherwise lists show the name alone.
    /// </summary>
    public override string ToString() => string.IsNullOrWhiteSpace(Phone) ? Name : $"{Name} — {Phone}";
}

public class Supplier
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public long Balance { get; set; }
    public bool Active { get; set; } = true;
    public string? Notes { get; set; }
    public string CreatedAt { get; set; }
    public string BalanceText => Fmt.Money(Balance);
    public override string ToString() => Name;
}
