/*
 * Names the four changes an order can make to a subscription: create it, update it, upgrade it or
 * cancel it.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// What an order does to a subscription.
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class OrderOperation : Enumeration<OrderOperation>
{
    /// <summary>
    /// Ids run from 1 to 4 in the order the operations are declared.
    /// </summary>
    public static readonly OrderOperation Create = new(1, nameof(Create));
    public static readonly OrderOperation Update = new(2, nameof(Update));
    public static readonly OrderOperation Upgrade = new(3, nameof(Upgrade));
    public static readonly OrderOperation Cancel = new(4, nameof(Cancel));

    private OrderOperation(int id, string name) : base(id, name) { }
}
