using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.ViewModels;

/// <summary>
/// A customer's account on one provider instance: its state, its margins and the provider's own data.
/// </summary>
public class ProviderCustomerViewModel
{
    public ProviderCustomerViewModel()
    {
    }

    public ProviderCustomerViewModel(Guid providerInstanceId, string instanceProviderId)
    {
        ProviderInstanceId = providerInstanceId;
        InstanceProviderId = instanceProviderId;
    }

    public Guid ProviderInstanceId { get; set; }

    /// <summary>
    /// The provider's own id of the instance (e.g. the partner tenant id).
    /// </summary>
    public string InstanceProviderId { get; set; }

    public EntityStatus Status { get; set; }

    /// <summary>
    /// Why the creation on the provider failed, when <see cref="Status"/> is <see cref="EntityStatus.Failed"/>.
    /// </summary>
    public CustomerCreationError CustomerCreationError { get; set; }

    /// <summary>
    /// The margin in the current context, or null when the context has no relationship with the customer.
    /// </summary>
    public PriceMargin Margin { get; set; }

    /// <summary>
    /// Offer type name -> its margin.
    /// </summary>
    public Dictionary<string, PriceMargin> OfferTypeMargins { get; set; }

    /// <summary>
    /// The provider's own data of the customer, as JSON.
    /// </summary>
    public string ProviderCustomerData { get; set; }
}
