/*
 * Implements the Microsoft customer calls as HTTP requests on the named authenticated client,
 * which is created on each call from the factory. The reads build a customer-scoped path and add
 * the reseller as a query parameter through WithReseller when one is given. They then deserialize
 * the JSON body into a list. Removing a relationship sends a DELETE and returns the response
 * unread.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.RazorClassLibrary.ViewModels;

namespace Microsoft.RazorClassLibrary.Services;

public class MicrosoftCustomersService : IMicrosoftCustomersService
{
    private readonly IHttpClientFactory _clientFactory;

    public MicrosoftCustomersService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    public async Task<List<MicrosoftCustomerUserViewModel>> GetCustomerUsers(Guid customerId, Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var url = WithReseller($"/v1/Customers/{customerId}/Microsoft/Users", resellerId);
        // GetFromJsonAsync throws HttpRequestException on a non-success status, so failed reads
        // surface as exceptions, unlike the delete call.
        return await client.GetFromJsonAsync<List<MicrosoftCustomerUserViewModel>>(url, cancellationToken);
    }

    public async Task<List<GdapRelationshipViewModel>> GetGdapRelationships(Guid customerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // GDAP relationships are read without a reseller filter.
        return await client.GetFromJsonAsync<List<GdapRelationshipViewModel>>($"/v1/Customers/{customerId}/Microsoft/GdapRelationships", cancellationToken);
    }

    public async Task<List<MicrosoftLicenseViewModel>> GetCustomerLicenses(Guid customerId, Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var url = WithReseller($"/v1/Customers/{customerId}/Microsoft/Licenses", resellerId);
        return await client.GetFromJsonAsync<List<MicrosoftLicenseViewModel>>(url, cancellationToken);
    }

    public async Task<List<CustomerRelationshipRequestViewModel>> GetCustomerRelationshipRequests(Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var url = WithReseller("/v1/Microsoft/CustomerRelationshipRequests", resellerId);
        return await client.GetFromJsonAsync<List<CustomerRelationshipRequestViewModel>>(url, cancellationToken);
    }

    public async Task<HttpResponseMessage> RemoveCustomerRelationship(Guid customerId, Guid providerInstanceId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The response is returned without a status check, so a failed delete does not throw here.
        return await client.DeleteAsync($"/v1/Customers/{customerId}/ProviderInstances/{providerInstanceId}/Relationship", cancellationToken);
    }

    /// <summary>
    /// With a reseller id, the path gains a query such as ?resellerId=&lt;guid&gt;; AddQueryString
    /// escapes the value and uses &amp; if the path already has a query. A null reseller id leaves
    /// the path unchanged.
    /// </summary>
    private static string WithReseller(string url, Guid? resellerId) =>
        resellerId.HasValue
            ? QueryHelpers.AddQueryString(url, "resellerId", resellerId.Value.ToString())
            : url;
}
