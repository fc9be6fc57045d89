using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// How a subscription is charged: per license (quantity) or by usage.
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class BillingType : Enumeration<BillingType>
{
    public static readonly BillingType License = new(1, nameof(License));
    public static readonly BillingType Usage = new(2, nameof(Usage));

    private BillingType(int id, string name) : base(id, name) { }
}
