using System.ComponentModel;
using System.Text.Json.Serialization;
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Products;

/// <summary>
/// The state of a product request (an order) at the provider, as the order notifications report it.
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class ProductRequestStatus : Enumeration<ProductRequestStatus>
{
    /// <summary>Completed, or waiting for the customer to accept the plan agreement.</summary>
    public static readonly ProductRequestStatus PendingCompletion = new(1, nameof(PendingCompletion));
    public static readonly ProductRequestStatus Failed = new(2, nameof(Failed));
    public static readonly ProductRequestStatus Timeout = new(3, nameof(Timeout));
    public static readonly ProductRequestStatus InProgress = new(4, nameof(InProgress));
    /// <summary>Completed, while the resources are still being provisioned.</summary>
    public static readonly ProductRequestStatus SubscriptionCreationPending = new(5, nameof(SubscriptionCreationPending));

    private ProductRequestStatus(int id, string name) : base(id, name) { }
}
