using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.ViewModels.Subscriptions;

/// <summary>
/// A subscription as a row of a customer's subscriptions list.
/// </summary>
public class SubscriptionListItem
{
    public Guid Id { get; set; }

    public Guid ProviderInstanceId { get; set; }

    public string ProviderSubscriptionId { get; set; }

    public string InternalId { get; set; }

    /// <summary>The subscription this one is an add-on of (or, for an Azure plan entitlement, its plan).</summary>
    public Guid? ParentSubscriptionId { get; set; }

    public string SubscriptionName { get; set; }

    public string OfferName { get; set; }

    public OfferType OfferType { get; set; }

    public bool IsAddonOffer { get; set; }

    public SubscriptionStatus SubscriptionStatus { get; set; }

    public DateTime StartDate { get; set; }

    /// <summary>The last day of the term (<see cref="DateTime.MaxValue"/> when it has no end).</summary>
    public DateTime EndDate { get; set; }

    public DateTime? CancellationAllowedUntil { get; set; }

    public TermDuration TermDuration { get; set; }

    public BillingFrequency BillingFrequency { get; set; }

    public BillingType BillingType { get; set; }

    public int Quantity { get; set; }

    /// <summary>How many of the licenses are assigned to users, when known.</summary>
    public int? AssignedLicenses { get; set; }

    public bool AutoRenewal { get; set; }

    public AutoRenewSettings AutoRenewSettings { get; set; }

    /// <summary>The price for the customer, for the whole term.</summary>
    public PriceViewModel ListPrice { get; set; }

    /// <summary>The price with the seller's margin, for the whole term.</summary>
    public PriceViewModel RevenuePrice { get; set; }
}
