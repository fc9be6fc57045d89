/*
 * Reads provider and provider-instance data from the API through a named HttpClient taken from the
 * factory, deserializing the JSON replies. The two "get all" methods walk a paged endpoint 25
 * items per page. They append each page with AddFromPagedCollection until a page reports no next
 * page or comes back null. GetProviderInstancesByContext picks its source by role: every instance
 * for CSP, one lookup per ID for Reseller, and an empty sequence for any other role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Extensions;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Routes;
using BaseRazorClassLibrary.ViewModels.Providers;
using Microsoft.AspNetCore.WebUtilities;
using Spa.ViewModels.Providers;

namespace Spa.Services
{
    public class ProvidersService : IProvidersService
    {
        private readonly IHttpClientFactory _clientFactory;

        public ProvidersService(IHttpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public async Task<List<ProviderViewModel>> GetAvailableProviders(CancellationToken cancellationToken)
        {
            // The path is relative, so it resolves against the base address of the named client.
            // GetFromJsonAsync throws on a non-success status code.
            var httpClient = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");

            return await httpClient.GetFromJsonAsync<List<ProviderViewModel>>("/v1/Providers", cancellationToken);
        }

        public async Task<IEnumerable<ProviderInstanceViewModel>> GetAllProviderInstances(CancellationToken cancellationToken)
        {
            // Starts as an empty sequence so the loop can append every page, including the first.
            var providerInstances = new List<ProviderInstanceViewModel>().AsEnumerable();

            PagedCollection<ProviderInstanceViewModel>? pagedCollection = null;
            var pageNumber = 1;
            const int pageSize = 25;

            // The do-while always requests page 1. Example: with 60 instances, pages 1, 2 and 3
            // are fetched, page 3 reports no next page, and 60 items are returned.
            do
            {
                pagedCollection = await GetProviderInstances(pageNumber, pageSize, cancellationToken);
                providerInstances = providerInstances.AddFromPagedCollection(pagedCollection);
                // pageNumber advances before the loop test, and a null page ends the loop without
                // a further request.
                pageNumber++;
            } while (pagedCollection is not null && pagedCollection.HasNextPage);

            return providerInstances;
        }

        public async Task<IEnumerable<ProviderInstanceViewModel>> GetAllInstancesThatSupportLicenseLegacyOfferType(CancellationToken cancellationToken)
        {
            var providerInstances = new List<ProviderInstanceViewModel>().AsEnumerable();

            PagedCollection<ProviderInstanceViewModel>? pagedCollection = null;
            var pageNumber = 1;
            const int pageSize = 25;

            // Same paging loop as GetAllProviderInstances, but against the endpoint for instances
            // that support the legacy license offer type.
            do
            {
                pagedCollection = await GetInstancesThatSupportLicenseLegacyOfferType(pageNumber, pageSize, cancellationToken);
                providerInstances = providerInstances.AddFromPagedCollection(pagedCollection);
                pageNumber++;
            } while (pagedCollection is not null && pagedCollection.HasNextPage);

            return providerInstances;
        }

        public async Task<ProviderInstanceViewModel> GetProviderInstanceById(Guid providerInstanceId, CancellationToken cancellationToken)
        {
            var httpClient = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");

            // A JSON null body deserializes to null, which the Reseller branch of
            // GetProviderInstancesByContext filters out.
            return await httpClient.GetFromJsonAsync<ProviderInstanceViewModel>(ProvidersEndpoints.GetProviderInstance(providerInstanceId), cancellationToken);
        }

        public async Task<PagedCollection<ProviderInstanceViewModel>> GetProviderInstances(int pageNumber, int pageSize, CancellationToken cancellationToken)
        {
            var httpClient = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");

            // Example: page 2 of size 25 gives "/v1/Providers/Instances?pageNumber=2&pageSize=25";
            // AddQueryString URL-encodes the values.
            var queryStringParameters = new Dictionary<string, string>() {
                { "pageNumber", pageNumber.ToString() },
                { "pageSize", pageSize.ToString() }
            };

            return await httpClient.GetFromJsonAsync<PagedCollection<ProviderInstanceViewModel>>(
                QueryHelpers.AddQueryString("/v1/Providers/Instances", queryStringParameters), cancellationToken);
        }

        public async Task<IEnumerable<ProviderInstanceViewModel>> GetProviderInstancesByContext(UserRole userRole, IEnumerable<Guid> resellerProviderInstanceIds, CancellationToken cancellationToken)
        {
            var providerInstances = Enumerable.Empty<ProviderInstanceViewModel>();
            // Roles other than CSP and Reseller fall through and return the empty sequence.
            if (userRole.Equals(UserRole.CSP))
            {
                providerInstances = await GetAllProviderInstances(cancellationToken);
            }
            else if (userRole.Equals(UserRole.Reseller))
            {
                var resellerProvidersInstances = new List<ProviderInstanceViewModel>();
                // The IDs are enumerated only for the Reseller role and must not be null there.
                // Lookups run one after another, one request per ID, and a duplicate ID yields a
                // duplicate entry.
                foreach (var resellerProviderInstanceId in resellerProviderInstanceIds)
                {
                    var resellerProviderInstance = await GetProviderInstanceById(resellerProviderInstanceId, cancellationToken);
                    if (resellerProviderInstance is not null)
                    {
                        resellerProvidersInstances.Add(resellerProviderInstance);
                    }
                }

                // The list is returned as built, so its order follows the order of the given IDs.
                providerInstances = resellerProvidersInstances;
            }

            return providerInstances;
        }

        /// <summary>
        /// Fetches one page for the legacy-offer-type endpoint, using the same query shape as
        /// GetProviderInstances; it is used only by the paging loop above.
        /// </summary>
        private async Task<PagedCollection<ProviderInstanceViewModel>> GetInstancesThatSupportLicenseLegacyOfferType(int pageNumber, int pageSize, CancellationToken cancellationToken)
        {
            var httpClient = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");

            var queryStringParameters = new Dictionary<string, string>() {
                { "pageNumber", pageNumber.ToString() },
                { "pageSize", pageSize.ToString() }
            };

            return await httpClient.GetFromJsonAsync<PagedCollection<ProviderInstanceViewModel>>(
                QueryHelpers.AddQueryString("/v1/Providers/Instances/SupportLicenseLegacyOfferType", queryStringParameters), cancellationToken);
        }
    }
}
