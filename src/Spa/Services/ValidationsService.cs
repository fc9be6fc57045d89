/*
 * Fetches country validation rules for a tenant and a country from the API, passing both as query
 * parameters and deserializing the JSON reply.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Models;
using Microsoft.AspNetCore.WebUtilities;

namespace Spa.Services
{
    public class ValidationsService : IValidationsService
    {
        private readonly IHttpClientFactory _clientFactory;

        public ValidationsService(IHttpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public async Task<CountryRules> GetCountryRules(string tenantId, string country, CancellationToken cancellationToken)
        {
            var httpClient = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");

            // Example: tenantId "t1" and country "PT" give
            // "/v1/Validations/CountryRules?tenantId=t1&country=PT", with both values URL-encoded
            // by AddQueryString.
            var queryStringParameters = new Dictionary<string, string>() {
                { "tenantId", tenantId },
                { "country", country }
            };

            return await httpClient.GetFromJsonAsync<CountryRules>(
                QueryHelpers.AddQueryString("/v1/Validations/CountryRules", queryStringParameters), cancellationToken);
        }
    }
}
