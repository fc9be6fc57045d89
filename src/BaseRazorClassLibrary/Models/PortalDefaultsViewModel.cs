namespace BaseRazorClassLibrary.Models;

/// <summary>
/// The portal's defaults for new entities.
/// </summary>
public class PortalDefaultsViewModel
{
    public PortalDefaultsViewModel() { }

    public PortalDefaultsViewModel(PortalDefaultsViewModel other)
    {
        DefaultCurrency = other.DefaultCurrency;
    }

    /// <summary>The ISO code of the default currency.</summary>
    public string DefaultCurrency { get; set; }
}
