using Microsoft.RazorClassLibrary.Enums;

namespace Microsoft.RazorClassLibrary.ViewModels;

/// <summary>
/// The Microsoft data of a provider instance (the instance's ProviderData JSON).
/// </summary>
public class ProviderInstanceViewModel
{
    public TenantTier Tier { get; set; }

    public string Country { get; set; }
}
