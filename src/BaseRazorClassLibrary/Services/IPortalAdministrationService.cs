using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared;

namespace BaseRazorClassLibrary.Services;

public interface IPortalAdministrationService
{
    /// <summary>The portal's branding; read before sign-in.</summary>
    Task<PortalBrandingViewModel> GetPortalBranding();

    /// <summary>Changes the portal's branding; an image without a file is left as it is.</summary>
    Task<HttpResponseMessage> UpdatePortalBranding(ImageFile companyLogo, ImageFile favicon, ImageFile loginPageFooterImage,
        bool loginPageFooterImageRemoved, string pageTitle, string themePrimaryColor, CancellationToken cancellationToken);

    /// <summary>The support widget's settings, without the HTTP error pages.</summary>
    Task<SupportWidgetSettingsViewModel> GetSupportWidgetSettingsNoErrorHandling();

    Task<SupportWidgetSettingsViewModel> GetSupportWidgetSettings(CancellationToken cancellationToken);

    Task<HttpResponseMessage> UpdateSupportWidgetSettings(SupportWidgetSettingsViewModel settings, CancellationToken cancellationToken);

    Task<PortalDefaultsViewModel> GetPortalDefaultsSettings(CancellationToken cancellationToken);

    Task<HttpResponseMessage> UpdatePortalDefaultsSettings(PortalDefaultsViewModel settings, CancellationToken cancellationToken);

    /// <summary>The distributor's invoice settings.</summary>
    Task<InvoiceSettings> GetInvoiceSettings(CancellationToken cancellationToken);

    Task<HttpResponseMessage> UpdateInvoiceSettings(InvoiceSettings settings, CancellationToken cancellationToken);

    /// <summary>The GDAP settings with the roles that can be chosen.</summary>
    Task<GdapSettingsViewModel> GetGdapSettings(CancellationToken cancellationToken);

    Task<HttpResponseMessage> UpdateGdapSettings(GdapSettingsViewModel settings, CancellationToken cancellationToken);
}
