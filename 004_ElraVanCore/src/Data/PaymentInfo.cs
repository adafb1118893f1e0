/*
 * Splits one payment into cash, card and credit parts. Method is MIXED when two or more parts are
 * positive, and CASH when none is.
 */
namespace ElraVan.Core.Data;

public class PaymentInfo
{
    public long Cash { get; set; }
    public long Card { get; set; }
    public long Credit { get; set; }
    public long Tendered { get; set; }
    public long Change { get; set; }
    public long? CustomerId { get; set; }

    public string Method => (Cash > 0 ? 1 : 0) + (Card > 0 ? 1 : 0) + (Credit > 0 ? 1 : 0) > 1
        ? "MIXED" : (Card > 0 ? "CARD" : (Credit > 0 ? "CREDIT" : "CASH"));
}
