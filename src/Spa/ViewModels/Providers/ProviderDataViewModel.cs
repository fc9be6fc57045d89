/*
 * Carries one tenant's settings as plain mutable properties: id and name, billing day and
 * currency, tier, a sandbox flag and country.
 */
using Microsoft.RazorClassLibrary.Enums;

namespace Spa.ViewModels.Providers;
public class ProviderDataViewModel
{
    public Guid TenantId { get; set; }
    public string TenantName { get; set; }
    /// <summary>
    /// Nullable, so a tenant may have no billing day.
    /// </summary>
    public int? BillingDay { get; set; }
    public string BillingCurrency { get; set; }
    public TenantTier Tier { get; set; }
    public bool isSandbox { get; set; }
    public string Country { get; set; }
}
