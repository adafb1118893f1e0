/*
 * Records for a cash shift and the cash movements logged against it, with money text helpers.
 */
using System;
namespace ElraVan.Core.Data;

public class Shift
{
    public long Id { get; set; }
    public long UserId { get; set; }
    public string? Username { get; set; }
    public string OpenedAt { get; set; }
    public string? ClosedAt { get; set; }
    public long OpeningCash { get; set; }
    /// <summary>
    /// ExpectedCash, CountedCash and Difference are nullable and have no column default. Their
    /// texts stay empty while they are null.
    /// </summary>
    public long? ExpectedCash { get; set; }
    public long? CountedCash { get; set; }
    public long? Difference { get; set; }
    public string? Note { get; set; }
    public string Status { get; set; }
    public string OpeningText => Fmt.Money(OpeningCash);
    public string ExpectedText => ExpectedCash is long v ? Fmt.Money(v) : "";
    public string CountedText => CountedCash is long v ? Fmt.Money(v) : "";
    public string DifferenceText => Difference is long v ? Fmt.Money(v) : "";
}

public class CashMove
{
    public long Id { get; set; }
    public long ShiftId { get; set; }
    public string Type { get; set; }
    public long Amount { get; set; }
    public string? RefType { get; set; }
    public long? RefId { get; set; }
    public string? Note { get; set; }
    public string? Username { get; set; }
    public string CreatedAt { get; set; }
    /// <summary>
    /// Positive amounts get a leading plus sign; others are shown as Fmt.Money returns them.
    /// </summary>
    public string AmountText => (Amount > 0 ? "+" : "") + Fmt.Money(Amount);
}
