using System.Net.Http.Json;
using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.Services;

public class AlertsService : IAlertsService
{
    private readonly IHttpClientFactory _clientFactory;

    public AlertsService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<List<AlertSeverityCountModel>> GetAlertsBySeverityCount(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<List<AlertSeverityCountModel>>("/v1/Alerts/SeverityCount", cancellationToken);
    }
}
