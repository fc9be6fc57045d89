/*
 * Reads and writes the portal-wide settings held by the API: branding, support widget, portal
 * defaults, invoice settings and GDAP settings. Each setting has a JSON GET and a PUT that returns
 * the raw response. The exception is branding, whose update is a multipart form built from
 * optional images through AddImage plus text fields. The branding read and the support-widget read
 * without error handling each use their own named client and take no cancellation token. All other
 * calls share one named client.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared;

namespace BaseRazorClassLibrary.Services;

public class PortalAdministrationService : IPortalAdministrationService
{
    private const string Route = "/v1/PortalAdministration";

    /// <summary>The largest branding image accepted for upload, in bytes.</summary>
    private const long MaxImageSize = 512000;

    private readonly IHttpClientFactory _clientFactory;

    public PortalAdministrationService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<PortalBrandingViewModel> GetPortalBranding()
    {
        // This uses a different named client from the other methods and takes no cancellation
        // token, so the caller cannot cancel the request.
        var client = _clientFactory.CreateClient("CloudCockpitAPIUnauthenticatedClient");
        return await client.GetFromJsonAsync<PortalBrandingViewModel>($"{Route}/Branding");
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdatePortalBranding(ImageFile companyLogo, ImageFile favicon, ImageFile loginPageFooterImage,
        bool loginPageFooterImageRemoved, string pageTitle, string themePrimaryColor, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Disposing the form after the PUT also disposes each image part and its browser stream.
        using var content = new MultipartFormDataContent();
        // Each image is added only when it carries a file, so images with no file are left out of
        // the form.
        AddImage(content, companyLogo, "companyLogo", cancellationToken);
        AddImage(content, favicon, "favicon", cancellationToken);
        AddImage(content, loginPageFooterImage, "loginPageFooterImage", cancellationToken);
        // This field is always sent, as "True" or "False" from bool.ToString, unlike the optional
        // parts around it.
        content.Add(new StringContent(loginPageFooterImageRemoved.ToString()), "loginPageFooterImageRemoved");
        // A blank or whitespace-only title or colour is left out of the form rather than sent as
        // an empty value.
        if (!string.IsNullOrWhiteSpace(pageTitle))
        {
            content.Add(new StringContent(pageTitle), "pageTitle");
        }
        if (!string.IsNullOrWhiteSpace(themePrimaryColor))
        {
            content.Add(new StringContent(themePrimaryColor), "themePrimaryColor");
        }
        return await client.PutAsync($"{Route}/Branding", content, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<SupportWidgetSettingsViewModel> GetSupportWidgetSettingsNoErrorHandling()
    {
        // Same endpoint as GetSupportWidgetSettings, but through its own named client and without
        // a cancellation token.
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedNoErrorHandlingClient");
        return await client.GetFromJsonAsync<SupportWidgetSettingsViewModel>($"{Route}/SupportWidget");
    }

    /// <inheritdoc />
    public async Task<SupportWidgetSettingsViewModel> GetSupportWidgetSettings(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<SupportWidgetSettingsViewModel>($"{Route}/SupportWidget", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateSupportWidgetSettings(SupportWidgetSettingsViewModel settings, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.PutAsJsonAsync($"{Route}/SupportWidget", settings, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PortalDefaultsViewModel> GetPortalDefaultsSettings(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<PortalDefaultsViewModel>($"{Route}/PortalDefaults", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdatePortalDefaultsSettings(PortalDefaultsViewModel settings, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.PutAsJsonAsync($"{Route}/PortalDefaults", settings, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<InvoiceSettings> GetInvoiceSettings(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<InvoiceSettings>($"{Route}/InvoiceSettings", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateInvoiceSettings(InvoiceSettings settings, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.PutAsJsonAsync($"{Route}/InvoiceSettings", settings, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<GdapSettingsViewModel> GetGdapSettings(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<GdapSettingsViewModel>($"{Route}/GdapSettings", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateGdapSettings(GdapSettingsViewModel settings, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.PutAsJsonAsync($"{Route}/GdapSettings", settings, cancellationToken);
    }

    /// <summary>
    /// Does nothing for a null image or an image without a file. Otherwise it streams the file,
    /// capped at MaxImageSize, as a form part under the given field name, using the file's own name
    /// and content type.
    /// </summary>
    private static void AddImage(MultipartFormDataContent content, ImageFile image, string name, CancellationToken cancellationToken)
    {
        if (image?.File is null)
        {
            return;
        }
        var file = new StreamContent(image.File.OpenReadStream(MaxImageSize, cancellationToken));
        file.Headers.ContentType = new MediaTypeHeaderValue(image.File.ContentType);
        content.Add(file, name, image.File.Name);
    }
}
