/*
 * Client-side wrapper for the customer and provider-customer endpoints. Every method gets the same
 * named HttpClient, turns its arguments into a route, query string or JSON body, and makes one
 * request; only the factory is kept between calls. Reads use GetFromJsonAsync and return the
 * deserialized model. Writes return the raw HttpResponseMessage for the caller to check. Reseller
 * scoping is added as a resellerId query parameter only when a value is given, except for internal
 * identifier and margin updates, which carry it in the JSON body.
 */
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Routes;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Spa.ViewModels.Providers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.WebUtilities;
using BaseRazorClassLibrary.Extensions;

namespace Spa.Services;

using BaseRazorClassLibrary.Helpers;

public class CustomersService : ICustomersService
{
    private readonly IHttpClientFactory _clientFactory;

    public CustomersService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<PagedCollection<CustomerViewModel>?> GetCustomers(int pageNumber, string searchValue,
        string searchField, int pageSize, SortFilter sortFilter, CancellationToken cancellationToken, Guid? resellerId = null)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // showDeleted is always sent and formats as "False", so this list never includes deleted
        // customers.
        IDictionary<string, string> customersAPIPayload = new Dictionary<string, string>
        {
            { "pageNumber", $"{pageNumber}" },
            { "pageSize", $"{pageSize}" },
            { "showDeleted", $"{false}" }
        };
        // searchField is sent only together with a non-blank searchValue. For example, pageNumber
        // 2, pageSize 20, searchValue "acme" and searchField "Name" yield pageNumber=2,
        // pageSize=20, showDeleted=False, searchValue=acme and searchField=Name.
        if (!string.IsNullOrWhiteSpace(searchValue))
        {
            customersAPIPayload.Add("searchValue", searchValue);
            customersAPIPayload.Add("searchField", searchField);
        }
        if (sortFilter is not null)
        {
            customersAPIPayload.Add("sortPropertyName", sortFilter.PropertyName);
            // bool.ToString gives "True" or "False" here. The key keeps its capital A exactly as
            // written.
            customersAPIPayload.Add("AscendingOrder", sortFilter.AscendingOrder.ToString());
        }
        if (resellerId.HasValue)
        {
            customersAPIPayload.Add("resellerId", resellerId.Value.ToString());
        }
        var url = QueryHelpers.AddQueryString("/v1/Customers", customersAPIPayload);
        return await client.GetFromJsonAsync<PagedCollection<CustomerViewModel>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<CustomerViewModel?> GetCustomerById(Guid customerId, Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // An empty dictionary leaves the customer route unchanged, so the unscoped call goes to
        // the bare route.
        var queryParams = new Dictionary<string, string>();
        if (resellerId.HasValue)
        {
            queryParams.Add("resellerId", resellerId.Value.ToString());
        }

        return await client.GetFromJsonAsync<CustomerViewModel>(QueryHelpers.AddQueryString(CustomersEndpoints.Customer(customerId), queryParams), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> CreateCustomer(CustomerViewModel customer, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.PostAsJsonAsync("/v1/Customers", customer, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> ValidateAddress(string tenantId, string addressLine1, string? addressLine2, string? city,
        string? state, string zipCode, string country, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Every address part is sent as a key, even when empty. A missing addressLine2, city or
        // state becomes an empty value, so the query still carries addressLine2= rather than
        // dropping the key.
        IDictionary<string, string> payload = new Dictionary<string, string>()
        {
            { "tenantId", tenantId },
            { "addressLine1", addressLine1 },
            { "addressLine2", addressLine2 ?? string.Empty },
            { "city", city ?? string.Empty },
            { "state", state ?? string.Empty },
            { "zipCode", zipCode },
            { "country", country },
        };
        var url = QueryHelpers.AddQueryString("/v1/Customers/validations/address", payload);
        // The endpoint answers with a JSON boolean. A non-success status throws instead of
        // returning false.
        return await client.GetFromJsonAsync<bool>(url, cancellationToken);
    }

    public async Task<HttpResponseMessage> UpdateCustomerInternalIdentifier(Guid id, string? internalIdentifier,
        string resellerId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // PatchAsJsonAsync uses web JSON defaults, so the anonymous type goes out as
        // internalIdentifier and resellerId in camelCase. A null internalIdentifier is sent as
        // JSON null.
        var request = new
        {
            InternalIdentifier = internalIdentifier,
            ResellerId = resellerId
        };
        return await client.PatchAsJsonAsync(CustomersEndpoints.CustomerInternalIdentifier(id), request, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateAccountInfo(CustomerViewModel customer,
        bool retryFailedProviderCustomersFromCompanyInfo, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The flag travels beside the customer in one body. The route id comes from customer.Id,
        // so the model must already carry its identifier.
        var request = new
        {
            Customer = customer,
            RetryFailedProviderCustomersFromCompanyInfo = retryFailedProviderCustomersFromCompanyInfo
        };

        return await client.PatchAsJsonAsync(CustomersEndpoints.AccountInfo(customer.Id), request, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> SyncProviderCustomer(Guid customerId, Guid providerInstanceId,
        string? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var queryParams = new Dictionary<string, string>();
        // A null or empty resellerId adds no query key. A whitespace-only one is still sent,
        // unlike the IsNullOrWhiteSpace checks used elsewhere in this class.
        if (!string.IsNullOrEmpty(resellerId))
        {
            queryParams.Add("resellerId", resellerId);
        }

        var url = QueryHelpers.AddQueryString(CustomersEndpoints.SyncProviderCustomer(customerId, providerInstanceId), queryParams);
        // The sync is keyed entirely by the route, so the PUT body is only an empty JSON string.
        return await client.PutAsJsonAsync(url, string.Empty, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateMargins(ProviderCustomerViewModel providerCustomer, Guid customerId,
        string resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Only the two margin fields and the reseller are sent; the rest of the provider customer
        // model stays on the client. ProviderInstanceId is used only in the route.
        var request = new
        {
            Margin = providerCustomer.Margin,
            OfferTypeMargins = providerCustomer.OfferTypeMargins,
            ResellerId = resellerId
        };

        return await client.PatchAsJsonAsync(CustomersEndpoints.UpdateMargins(customerId, providerCustomer.ProviderInstanceId), request, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PagedCollection<CustomerListItemViewModel>?> GetProviderInstanceCustomers(Guid providerInstanceId,
        int pageNumber, int pageSize, string? searchField, string searchValue, string? continuationToken,
        string? seekOperation, string? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Paging across provider results uses this token as a request header, not as a query
        // value. CreateClient returns a fresh HttpClient for each call, so the header stays off
        // other requests.
        if (!string.IsNullOrEmpty(continuationToken))
        {
            client.DefaultRequestHeaders.Add("continuationToken", continuationToken);
        }

        // Unlike GetCustomers, searchField and searchValue are added independently here, so either
        // one can be sent without the other.
        IDictionary<string, string> customersAPIPayload = new Dictionary<string, string>
        {
            { "pageNumber", $"{pageNumber}" },
            { "pageSize", $"{pageSize}" }
        };
        if (!string.IsNullOrWhiteSpace(searchField))
        {
            customersAPIPayload.Add("searchField", searchField);
        }
        if (!string.IsNullOrWhiteSpace(searchValue))
        {
            customersAPIPayload.Add("searchValue", searchValue);
        }
        // seekOperation is sent alongside the continuation token to tell the server how to move
        // through the provider's pages.
        if (!string.IsNullOrWhiteSpace(seekOperation))
        {
            customersAPIPayload.Add("seekOperation", seekOperation);
        }
        if (!string.IsNullOrWhiteSpace(resellerId))
        {
            customersAPIPayload.Add("resellerId", resellerId);
        }

        return await client.GetFromJsonAsync<PagedCollection<CustomerListItemViewModel>>(QueryHelpers.AddQueryString(
            ProviderInstancesEndpoints.GetProviderInstanceCustomers(providerInstanceId),
            customersAPIPayload),
            cancellationToken
        );
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> ImportProviderInstanceCustomer(Guid providerInstanceId, string customerId,
        string? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var queryParams = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(resellerId))
        {
            queryParams.Add("resellerId", resellerId);
        }

        var url = QueryHelpers.AddQueryString(ProviderInstancesEndpoints.ImportProviderInstanceCustomer(providerInstanceId, customerId), queryParams);
        // new object() serializes as {}, so the POST carries an empty JSON object while the route
        // names the external customer.
        return await client.PostAsJsonAsync(url, new object(), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<ProviderSubscriptionViewModel>?> GetCustomerProviderInstanceSubscriptions(Guid providerInstanceId,
        string customerId, string? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var queryParams = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(resellerId))
        {
            queryParams.Add("resellerId", resellerId);
        }
        
        var url = QueryHelpers.AddQueryString(ProviderInstancesEndpoints.GetCustomerProviderInstanceSubscriptions(providerInstanceId, customerId), queryParams);
        
        // The result is null only when the body is JSON null. A failing status throws
        // HttpRequestException.
        return await client.GetFromJsonAsync<IEnumerable<ProviderSubscriptionViewModel>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> AddProviderInstance(ProviderCustomerViewModel providerCustomer,
        Guid customerId, Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var queryParams = new Dictionary<string, string>();
        // Here resellerId is a Guid?, so it is converted with ToString to the standard hyphenated
        // form.
        if (resellerId is not null)
        {
            queryParams.Add("resellerId", resellerId.Value.ToString());
        }
        var url = QueryHelpers.AddQueryString(CustomersEndpoints.ProvidersInstances(customerId), queryParams);
        return await client.PostAsJsonAsync(url, providerCustomer, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> RetryProviderCustomerCreation(Guid customerId,
        Guid providerInstanceId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The failed provider customer is identified by the route alone, so the body is an empty
        // JSON string.
        return await client.PostAsJsonAsync(CustomersEndpoints.RetryProviderCustomerCreation(customerId, providerInstanceId), string.Empty, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<ProviderInstanceViewModel>?> GetCustomerCreatableProvidersInstances(
        Guid customerId, string? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");

        var queryParams = new Dictionary<string, string>();
        // A blank or whitespace resellerId is treated as absent, leaving the route without a query
        // string.
        if (!string.IsNullOrWhiteSpace(resellerId))
        {
            queryParams.Add("resellerId", resellerId);
        }
        var url = QueryHelpers.AddQueryString(CustomersEndpoints.GetCustomerCreatableProviderInstances(customerId), queryParams);

        return await client.GetFromJsonAsync<IEnumerable<ProviderInstanceViewModel>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> AddDirectRelationship(ProviderCustomerViewModel providerCustomer,
        Guid customerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.PostAsJsonAsync(CustomersEndpoints.DirectRelationship(customerId), providerCustomer, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> HasDirectRelationship(Guid customerId, Guid providerInstanceId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // providerInstanceId is mandatory here, so it is always placed in the query rather than
        // conditionally added.
        var queryParams = new Dictionary<string, string>
        {
            { "providerInstanceId", providerInstanceId.ToString() }
        };
        var url = QueryHelpers.AddQueryString(CustomersEndpoints.HasDirectRelationship(customerId), queryParams);
        return await client.GetFromJsonAsync<bool>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> DeleteCustomer(Guid customerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // SendAsync with an explicit DELETE returns the response without throwing on an error
        // status, so callers must check the result.
        var request = new HttpRequestMessage(HttpMethod.Delete, CustomersEndpoints.Customer(customerId));
        return await client.SendAsync(request,cancellationToken);
    }
}
