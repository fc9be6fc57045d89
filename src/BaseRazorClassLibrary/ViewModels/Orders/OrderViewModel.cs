using System.ComponentModel.DataAnnotations;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.ViewModels.Orders;

/// <summary>
/// An order of an offer for a customer (the body that creates it, and an order as listed).
/// </summary>
public class OrderViewModel
{
    public Guid CustomerId { get; set; }

    public Guid? ResellerId { get; set; }

    public Guid ProviderInstanceId { get; set; }

    public Guid OfferId { get; set; }

    /// <summary>The subscription the ordered add-on belongs to, if any.</summary>
    public Guid? ParentSubscriptionId { get; set; }

    public Segment Segment { get; set; }

    [Required]
    public string SubscriptionName { get; set; }

    public string SubscriptionInternalId { get; set; }

    public string PONumber { get; set; }

    [Required]
    public int? Quantity { get; set; }

    [Required]
    public TermDuration TermDuration { get; set; }

    [Required]
    public BillingFrequency BillingFrequency { get; set; }

    public bool AutoRenewEnabled { get; set; }

    /// <summary>The price margin for the new subscription, if it gets its own.</summary>
    public PriceMargin SubscriptionMargin { get; set; }

    /// <summary>The revenue price of one unit for the chosen term and frequency.</summary>
    public PriceViewModel Price { get; set; }

    /// <summary>The provider's own order data, as JSON (see <see cref="OrderProviderDataViewModel"/>).</summary>
    public string ProviderData { get; set; }

    public OrderOperation Operation { get; set; }

    public OrderStatus Status { get; set; }

    public DateTime CreatedDate { get; set; }

    public string ErrorMessage { get; set; }
}
