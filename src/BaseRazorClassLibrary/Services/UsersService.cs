/*
 * Lists, creates, updates and deletes users, and lists groups, through a named client from the
 * factory. Filters are sent in the query string only when they are given; a group filter repeats
 * one key per group. Read methods throw on a non-success status via GetFromJsonAsync. Write
 * methods return the raw response for the caller to check.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Users;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace BaseRazorClassLibrary.Services;

public class UsersService : IUsersService
{
    private const string Route = "/v1/Users";

    private readonly IHttpClientFactory _clientFactory;

    public UsersService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<PagedCollection<UserViewModel>> GetUsers(int pageNumber, int pageSize, string searchValue,
        SortFilter sortFilter, IList<GroupViewModel> groups, Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // StringValues pairs are used so that one key can carry several values, which the group
        // filter needs.
        var queryParams = new List<KeyValuePair<string, StringValues>>
        {
            new("pageNumber", $"{pageNumber}"),
            new("pageSize", $"{pageSize}")
        };
        if (!string.IsNullOrWhiteSpace(searchValue))
        {
            queryParams.Add(new("searchValue", searchValue));
        }
        if (sortFilter is not null)
        {
            queryParams.Add(new("sortPropertyName", sortFilter.PropertyName));
            queryParams.Add(new("AscendingOrder", sortFilter.AscendingOrder.ToString()));
        }
        // A null or empty list sends no groupIds key at all. Two groups give
        // groupIds={id1}&groupIds={id2}.
        if (groups is not null && groups.Count > 0)
        {
            queryParams.Add(new("groupIds", new StringValues(groups.Select(group => group.Id.ToString()).ToArray())));
        }
        if (resellerId.HasValue)
        {
            queryParams.Add(new("resellerId", resellerId.Value.ToString()));
        }
        return await client.GetFromJsonAsync<PagedCollection<UserViewModel>>(
            QueryHelpers.AddQueryString(Route, queryParams), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IList<GroupViewModel>> GetGroups(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<List<GroupViewModel>>($"{Route}/Groups", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> CreateUser(UserViewModel user, Guid? resellerId, Guid? customerId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Both ids are optional and independent, so zero, one or both keys may be sent alongside
        // the posted user.
        var queryParams = new Dictionary<string, string>();
        if (resellerId.HasValue)
        {
            queryParams.Add("resellerId", resellerId.Value.ToString());
        }
        if (customerId.HasValue)
        {
            queryParams.Add("customerId", customerId.Value.ToString());
        }
        return await client.PostAsJsonAsync(QueryHelpers.AddQueryString(Route, queryParams), user, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateUser(UserViewModel user, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The user's own Id picks the path, and PUT sends the whole model as the body.
        return await client.PutAsJsonAsync($"{Route}/{user.Id}", user, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> DeleteUser(Guid userId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The response is returned without checking its status.
        return await client.DeleteAsync($"{Route}/{userId}", cancellationToken);
    }
}
