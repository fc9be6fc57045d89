using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Offers;
using BaseRazorClassLibrary.ViewModels.Subscriptions.Manage;

namespace BaseRazorClassLibrary.ViewModels.Subscriptions;

/// <summary>
/// A customer's subscription, as its page shows and manages it.
/// </summary>
public class SubscriptionViewModel
{
    public Guid Id { get; set; }

    public Guid CustomerId { get; set; }

    /// <summary>The reseller the subscription is associated with, if any.</summary>
    public Guid? ResellerId { get; set; }

    public Guid ProviderInstanceId { get; set; }

    public string ProviderSubscriptionId { get; set; }

    public string Name { get; set; }

    public string InternalId { get; set; }

    public string PONumber { get; set; }

    public SubscriptionStatus Status { get; set; }

    public OfferViewModel Offer { get; set; }

    /// <summary>The offer's price for the subscription's term.</summary>
    public OfferPriceViewModel OfferPrice { get; set; }

    public Segment Segment { get; set; }

    public TermDuration TermDuration { get; set; }

    public BillingFrequency BillingFrequency { get; set; }

    /// <summary>A billing frequency change scheduled for later, if any.</summary>
    public ScheduledBillingFrequencyViewModel NextBillingFrequency { get; set; }

    public int Quantity { get; set; }

    public DateTime? EndDate { get; set; }

    /// <summary>The last moment the subscription can still be cancelled, if limited.</summary>
    public DateTime? CancellationAllowedUntil { get; set; }

    public bool AutoRenewEnabled { get; set; }

    public AutoRenewSettings AutoRenewSettings { get; set; }

    /// <summary>The subscription's own price margin, if it has one.</summary>
    public PriceMargin Margin { get; set; }
}
