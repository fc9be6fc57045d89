using System.ComponentModel.DataAnnotations;
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Subscriptions;

/// <summary>
/// An offer a subscription can be upgraded to, and (as the upgrade's body) the chosen term, frequency and quantity.
/// </summary>
public class SubscriptionTransitionViewModel
{
    public Guid OfferId { get; set; }

    public string OfferName { get; set; }

    public string ImageUrl { get; set; }

    [Required]
    public int? Quantity { get; set; }

    [Required]
    public TermDuration TermDuration { get; set; }

    [Required]
    public BillingFrequency BillingFrequency { get; set; }

    /// <summary>An existing subscription of the new offer to move the licenses to, if any.</summary>
    public Guid? DestinationSubscriptionId { get; set; }

    public string GetImageUrl() => ImageUrl ?? string.Empty;
}
