namespace Microsoft.RazorClassLibrary.Enums;

/// <summary>
/// How a Microsoft provider instance's tenant sells: directly to customers, or through indirect resellers.
/// </summary>
public enum TenantTier
{
    Direct,
    Tier2
}
