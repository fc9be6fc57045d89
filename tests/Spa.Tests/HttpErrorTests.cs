/*
 * Tests for how the named API HTTP clients react to failed responses: where they navigate, which
 * correlation id they hand to IHttpErrorDisplayService, and what they report to telemetry. Send
 * issues one GET through a client built by IHttpClientFactory and returns any exception instead of
 * throwing it, so each test can check the navigation and the shown error afterwards. A 403 leads
 * to /Forbidden, a 500 or a thrown request leads to /ServiceError, and a not-found answer changes
 * nothing.
 */
using System.Net;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Services;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Spa.Tests;

public class HttpErrorTests : PortalTestContext
{
    /// <summary>
    /// Record.ExceptionAsync returns null when the call succeeds, which lets the not-found test
    /// assert that no exception occurred.
    /// </summary>
    private async Task<Exception> Send(string clientName)
    {
        var client = Services.GetRequiredService<IHttpClientFactory>().CreateClient(clientName);
        return await Record.ExceptionAsync(() => client.GetAsync("/v1/Customers"));
    }

    /// <summary>
    /// Only the path is compared, so the host of the test navigation manager does not matter.
    /// </summary>
    private string CurrentPath => new Uri(Services.GetRequiredService<NavigationManager>().Uri).AbsolutePath;

    private string ShownCorrelationId => Services.GetRequiredService<IHttpErrorDisplayService>().ApiErrorResponseModel?.CorrelationId;

    [Fact]
    public async Task ForbiddenAnswerLeadsToTheForbiddenPageWithTheApisCorrelationId()
    {
        Http.Answer(HttpMethod.Get, "/v1/Customers", new { CorrelationId = "api-correlation" }, HttpStatusCode.Forbidden);

        var exception = await Send("CloudCockpitAPIAuthenticatedClient");

        Assert.NotNull(exception);
        Assert.Equal("/Forbidden", CurrentPath);
        Assert.Equal("api-correlation", ShownCorrelationId);
    }

    [Fact]
    public async Task ServerErrorWithoutAnErrorBodyShowsTheResponsesCorrelationId()
    {
        // The body is plain text rather than an error object, so the correlation id can only come
        // from the response header.
        Http.Answer(HttpMethod.Get, "/v1/Customers", _ =>
        {
            var response = new HttpResponseMessage(HttpStatusCode.InternalServerError) { Content = new StringContent("oops") };
            response.Headers.Add("X-Correlation-Id", "response-correlation");
            return response;
        });

        var exception = await Send("CloudCockpitAPIUnauthenticatedClient");

        Assert.NotNull(exception);
        Assert.Equal("/ServiceError", CurrentPath);
        Assert.Equal("response-correlation", ShownCorrelationId);
    }

    [Fact]
    public async Task FailedRequestIsTrackedAndLeadsToTheServiceErrorPage()
    {
        // The answer throws instead of returning a response, like a connection that never
        // completes.
        Http.Answer(HttpMethod.Get, "/v1/Customers", _ => throw new HttpRequestException("connection refused"));

        var exception = await Send("CloudCockpitAPIAuthenticatedClient");

        Assert.NotNull(exception);
        Assert.Equal("/ServiceError", CurrentPath);
        var sent = Assert.Single(Http.To("/v1/Customers")).Request;
        // With no response to read, the id shown is the one the client put on the outgoing
        // request.
        Assert.Equal(sent.Headers.GetValues("X-Correlation-Id").Single(), ShownCorrelationId);
        // The failure is also posted to the telemetry endpoint with its message and Critical
        // severity.
        var tracked = Assert.Single(Http.To("/v1/Telemetry/Exceptions")).Body;
        Assert.Contains("connection refused", tracked);
        Assert.Contains($"\"severityLevel\":{(int)LogEventLevel.Critical}", tracked);
    }

    [Fact]
    public async Task NotFoundAnswerIsLeftToTheCaller()
    {
        // No answer is registered for the route here, and the test name treats that as a not-found
        // answer, which must neither throw nor navigate.
        var exception = await Send("CloudCockpitAPIAuthenticatedClient");

        Assert.Null(exception);
        Assert.Equal("/", CurrentPath);
    }
}
