/*
 * Holds the four states of a subscription, each given a badge colour in MappersToCss.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// The state of a subscription.
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class SubscriptionStatus : Enumeration<SubscriptionStatus>
{
    /// <summary>
    /// AvailableList returns List unchanged, so every status here, Deleted included, is offered as
    /// a filter.
    /// </summary>
    public static readonly SubscriptionStatus Active = new(1, nameof(Active));
    public static readonly SubscriptionStatus Pending = new(2, nameof(Pending));
    public static readonly SubscriptionStatus Suspended = new(3, nameof(Suspended));
    public static readonly SubscriptionStatus Deleted = new(4, nameof(Deleted));

    private SubscriptionStatus(int id, string name) : base(id, name) { }

    /// <summary>The statuses a user can filter by.</summary>
    public static IEnumerable<SubscriptionStatus> AvailableList() => List();
}
