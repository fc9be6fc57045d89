/*
 * Reads the dashboard carousel and summary from the API and replaces the carousel with a multipart
 * form upload. The reads throw on an error status. The update returns the raw response, since
 * PutAsync does not throw on an error status, so the caller must check it.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using BaseRazorClassLibrary.ViewModels.Dashboard;

namespace BaseRazorClassLibrary.Services;

public class DashboardService : IDashboardService
{
    /// <summary>The largest carousel image accepted for upload, in bytes.</summary>
    private const long MaxImageSize = 5 * 1024 * 1024;

    private readonly IHttpClientFactory _clientFactory;

    public DashboardService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<List<CarouselPanelViewModel>> GetDashboardCarousel(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<List<CarouselPanelViewModel>>("/v1/Dashboard/Carousel", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<CarouselPanelViewModel>> GetDashboardEditableCarousel(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<List<CarouselPanelViewModel>>("/v1/Dashboard/Carousel/Editable", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateDashboardCarousel(List<CarouselPanelUpdateViewModel> panels, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        using var content = new MultipartFormDataContent();
        // Each panel's fields are named by its list position, so the third panel's link is sent as
        // panels[2].link and the list order is the order the request carries.
        for (var index = 0; index < panels.Count; index++)
        {
            var panel = panels[index];
            var prefix = $"panels[{index}]";
            // A panel without an Id sends no id field at all, rather than an empty one.
            if (panel.Id.HasValue)
            {
                content.Add(new StringContent(panel.Id.Value.ToString()), $"{prefix}.id");
            }
            content.Add(new StringContent(panel.Link ?? string.Empty), $"{prefix}.link");
            // bool.ToString yields "True" or "False" for these fields.
            content.Add(new StringContent(panel.ResellerAccess.ToString()), $"{prefix}.resellerAccess");
            content.Add(new StringContent(panel.CustomerAccess.ToString()), $"{prefix}.customerAccess");
            if (panel.ImageFile is not null)
            {
                // OpenReadStream is given MaxImageSize, 5 × 1024 × 1024 = 5,242,880 bytes, as the
                // largest size it may read.
                var image = new StreamContent(panel.ImageFile.OpenReadStream(MaxImageSize, cancellationToken));
                image.Headers.ContentType = new MediaTypeHeaderValue(panel.ImageFile.ContentType);
                // The file's own name is sent as the part's file name, next to the content type
                // set above.
                content.Add(image, $"{prefix}.image", panel.ImageFile.Name);
            }
        }
        // The using declaration disposes the form, together with its parts and image streams, only
        // after PutAsync has sent it.
        return await client.PutAsync("/v1/Dashboard/Carousel", content, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<DashboardSummaryViewModel> GetDashboardSummary(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<DashboardSummaryViewModel>("/v1/Dashboard/Summary", cancellationToken);
    }
}
