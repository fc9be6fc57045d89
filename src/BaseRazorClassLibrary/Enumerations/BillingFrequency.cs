using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// How often a subscription is billed.
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class BillingFrequency : Enumeration<BillingFrequency>
{
    public static readonly BillingFrequency None = new(1, nameof(None), 0);
    public static readonly BillingFrequency OneTime = new(2, nameof(OneTime), 0);
    public static readonly BillingFrequency Monthly = new(3, nameof(Monthly), 1);
    public static readonly BillingFrequency Annual = new(4, nameof(Annual), 12);
    public static readonly BillingFrequency Biennial = new(5, nameof(Biennial), 24);
    public static readonly BillingFrequency Triennial = new(6, nameof(Triennial), 36);

    private BillingFrequency(int id, string name, int months) : base(id, name)
    {
        Months = months;
    }

    /// <summary>The months one billing period covers (0 when billed once or not at all).</summary>
    internal int Months { get; }
}
