/*
 * Saves and reads email digest settings through /v1/email-digests. The POST sends the whole view
 * model as JSON and returns the raw response. The GET always names the digest type and adds the
 * reseller only when one is given.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Routes;
using BaseRazorClassLibrary.ViewModels.EmailDigests;
using Microsoft.AspNetCore.WebUtilities;
using System.Net.Http.Json;

namespace Spa.Services;

using BaseRazorClassLibrary.Helpers;

/// <inheritdoc cref="IEmailDigestService"/>
public class EmailDigestService : IEmailDigestService
{
    private readonly IHttpClientFactory _clientFactory;

    public EmailDigestService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }


    /// <inheritdoc />
    public async Task<HttpResponseMessage> ConfigureEmailDigest(EmailDigestViewModel emailDigest,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.PostAsJsonAsync("/v1/email-digests", emailDigest,
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<EmailDigestViewModel?> GetEmailDigest(Guid? resellerId, EmailDigestType digestType, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var queryParams = new Dictionary<string, string>
        {
            { "digestType", $"{digestType.Name}" }
        };
        // Without a resellerId the query carries only digestType.
        if (resellerId.HasValue)
        {
            queryParams.Add("resellerId", resellerId.Value.ToString());
        }
        // A non-success status throws HttpRequestException; null comes back only when the body is
        // JSON null.
        return await client.GetFromJsonAsync<EmailDigestViewModel>(QueryHelpers.AddQueryString("/v1/email-digests", queryParams), cancellationToken);
    }
}
