using System.Net.Http.Json;
using BaseRazorClassLibrary.ViewModels.Dashboard;

namespace BaseRazorClassLibrary.Services;

public class DashboardService : IDashboardService
{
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
    public async Task<DashboardSummaryViewModel> GetDashboardSummary(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<DashboardSummaryViewModel>("/v1/Dashboard/Summary", cancellationToken);
    }
}
