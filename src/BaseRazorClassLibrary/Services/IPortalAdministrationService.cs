using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.Services;

public interface IPortalAdministrationService
{
    /// <summary>The portal's branding; read before sign-in.</summary>
    Task<PortalBrandingViewModel> GetPortalBranding();

    /// <summary>The support widget's settings, without the HTTP error pages.</summary>
    Task<SupportWidgetSettingsViewModel> GetSupportWidgetSettingsNoErrorHandling();
}
