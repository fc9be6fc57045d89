using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// How a price margin is applied to the cost price.
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class MarginRule : Enumeration<MarginRule>
{
    /// <summary>Revenue price = cost price + Value % of the cost price.</summary>
    public static readonly MarginRule Markup = new(1, nameof(Markup));
    /// <summary>Value % of the revenue price is margin (revenue price = cost price / (1 - Value/100)); below 100.</summary>
    public static readonly MarginRule Margin = new(2, nameof(Margin));

    private MarginRule(int id, string name) : base(id, name) { }
}
