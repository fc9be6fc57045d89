namespace Microsoft.RazorClassLibrary.ViewModels;

/// <summary>
/// The Microsoft data of a reseller (a provider reseller's ResellerProviderData JSON).
/// </summary>
public class MicrosoftReseller
{
    /// <summary>The reseller's id as an indirect reseller of a Tier 2 tenant; null when it has none.</summary>
    public string IndirectResellerId { get; set; }
}
