/*
 * Tracks an order from Pending through InProgress and Provisioning to Completed or Failed.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// The state of an order.
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class OrderStatus : Enumeration<OrderStatus>
{
    /// <summary>
    /// The Ids follow the order the statuses are declared, from 1 to 5, and each has a badge colour
    /// in MappersToCss.
    /// </summary>
    public static readonly OrderStatus Pending = new(1, nameof(Pending));
    public static readonly OrderStatus InProgress = new(2, nameof(InProgress));
    public static readonly OrderStatus Provisioning = new(3, nameof(Provisioning));
    public static readonly OrderStatus Completed = new(4, nameof(Completed));
    public static readonly OrderStatus Failed = new(5, nameof(Failed));

    private OrderStatus(int id, string name) : base(id, name) { }
}
