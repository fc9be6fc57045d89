using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// The commitment term of a subscription (ISO 8601 durations: P1M, P1Y, P3Y), or no term.
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class TermDuration : Enumeration<TermDuration>
{
    public static readonly TermDuration NoTerm = new(0, nameof(NoTerm), 0);
    public static readonly TermDuration P1M = new(1, nameof(P1M), 1);
    public static readonly TermDuration P1Y = new(2, nameof(P1Y), 12);
    public static readonly TermDuration P3Y = new(3, nameof(P3Y), 36);

    private TermDuration(int id, string name, int months) : base(id, name)
    {
        Months = months;
    }

    /// <summary>The months the term lasts (0 for no term).</summary>
    internal int Months { get; }

    /// <summary>
    /// The price of one billing period, from the price of the whole term: a P1Y price of 120 billed
    /// monthly is 10. Without a term, or when billed once, the price stays as it is.
    /// </summary>
    public decimal CalculatePriceWithBillingFrequency(decimal termPrice, BillingFrequency billingFrequency)
    {
        if (billingFrequency is null || Months == 0 || billingFrequency.Months == 0)
        {
            return termPrice;
        }

        return Math.Round(termPrice * billingFrequency.Months / Months, 2);
    }

    /// <summary>
    /// Whether one billing period of a frequency covers the whole term (P1M monthly, P1Y annual, P3Y triennial).
    /// </summary>
    public bool IsEquivalentBillingFrequency(BillingFrequency billingFrequency) =>
        billingFrequency is not null && Months > 0 && billingFrequency.Months == Months;
}
