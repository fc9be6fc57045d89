using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.Interfaces;

/// <summary>
/// A provider's part of the reseller forms (Microsoft, Generic...), which the page validates before it submits.
/// </summary>
public interface IProviderReseller
{
    ProviderReseller ProviderReseller { get; set; }

    Task<bool> IsFormValid();
}
