using System.Net.Http.Json;
using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.Services;

public class PortalAdministrationService : IPortalAdministrationService
{
    private readonly IHttpClientFactory _clientFactory;

    public PortalAdministrationService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<PortalBrandingViewModel> GetPortalBranding()
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIUnauthenticatedClient");
        return await client.GetFromJsonAsync<PortalBrandingViewModel>("/v1/PortalAdministration/Branding");
    }

    /// <inheritdoc />
    public async Task<SupportWidgetSettingsViewModel> GetSupportWidgetSettingsNoErrorHandling()
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedNoErrorHandlingClient");
        return await client.GetFromJsonAsync<SupportWidgetSettingsViewModel>("/v1/PortalAdministration/SupportWidget");
    }
}
