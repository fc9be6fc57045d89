/*
 * Reads the active terms and conditions and uploads a new terms file to the API through a named
 * client from the factory. A missing or empty active record comes back as null, while other
 * failures throw. The upload streams the browser file as multipart form data, with a size cap
 * enforced while reading.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using BaseRazorClassLibrary.ViewModels.TermsConditions;
using Microsoft.AspNetCore.Components.Forms;

namespace BaseRazorClassLibrary.Services;

public class TermsConditionsService : ITermsConditionsService
{
    private const string Route = "/v1/TermsConditions";

    /// <summary>The largest terms and conditions file accepted, in bytes (10 MB).</summary>
    private const long MaxFileSize = 10 * 1024 * 1024;

    private readonly IHttpClientFactory _clientFactory;

    public TermsConditionsService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<TermsConditionsViewModel> GetActiveTermsConditions(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var response = await client.GetAsync($"{Route}/Active", cancellationToken);
        // Both 204 and 404 mean there are no active terms, so the method returns null. Any other
        // non-success status throws on the next line.
        if (response.StatusCode == HttpStatusCode.NoContent || response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<TermsConditionsViewModel>(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateTermsAndConditionsFile(IBrowserFile file, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The using disposes the multipart content, and with it the file stream part, once the
        // POST completes.
        using var content = new MultipartFormDataContent();
        // OpenReadStream throws if the file is larger than MaxFileSize, so files over 10 MB never
        // reach the API.
        var fileContent = new StreamContent(file.OpenReadStream(MaxFileSize, cancellationToken));
        // When the browser reports no content type, the part is labelled application/pdf.
        fileContent.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrEmpty(file.ContentType) ? "application/pdf" : file.ContentType);
        // The server receives the part under the form field name "file", along with the browser's
        // file name.
        content.Add(fileContent, "file", file.Name);
        return await client.PostAsync($"{Route}/File", content, cancellationToken);
    }
}
