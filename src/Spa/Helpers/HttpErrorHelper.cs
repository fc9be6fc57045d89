using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Components;
using Spa.Extensions;
using System.Net;
using BaseRazorClassLibrary.Models;
using System.Text.Json;

namespace Spa.Helpers;

public static class HttpErrorHelper
{
    /// <summary>
    /// Only these status codes are handled. Any other failure makes HandleError return false, and
    /// the caller must deal with it.
    /// </summary>
    private static readonly Dictionary<HttpStatusCode, Func<HttpResponseMessage, NavigationManager, IHttpErrorDisplayService, Task>> _errorStatusCodeToHandler = new()
    {
        { HttpStatusCode.Forbidden, HandleForbiddenError },
        { HttpStatusCode.InternalServerError, HandleInternalServerError },
    };

    /// <summary>
    /// Handles an httpResponseMessage redirecting the user if it's a negative status code.
    /// </summary>
    /// <param name="httpResponseMessage">The message that must be handled.</param>
    /// <param name="navigationManager">The navigation manager that will help with redirects if need be.</param>
    /// <param name="httpErrorDisplayService">An http service that will help retrieve formatted errors to display.</param>
    /// <returns>True if there's an error with an applicable handler for its status code; otherwise false.</returns>
    public static async Task<bool> HandleError(HttpResponseMessage? httpResponseMessage, NavigationManager navigationManager, IHttpErrorDisplayService httpErrorDisplayService)
    {
        var errorDisplayed = false;

        // Success codes never reach a handler, and unlisted failure codes are left to the caller.
        if (httpResponseMessage != null
            && !httpResponseMessage.IsSuccessStatusCode
            && _errorStatusCodeToHandler.ContainsKey(httpResponseMessage.StatusCode))
        {
            await _errorStatusCodeToHandler[httpResponseMessage.StatusCode](httpResponseMessage, navigationManager, httpErrorDisplayService);
            errorDisplayed = true;
        }

        return errorDisplayed;
    }

    public static void RedirectToServiceErrorPage(
        HttpRequestMessage httpRequestMessage,
        NavigationManager navigationManager,
        IHttpErrorDisplayService httpErrorDisplayService)
    {
        // The model is set before navigating so the error page can read it when it renders. The
        // correlation id is empty when the request lacks the header.
        PopulateGenericErrorFromHttpRequest(httpRequestMessage, httpErrorDisplayService);
        navigationManager.NavigateTo("/ServiceError");
    }

    /// <summary>
    /// Handles a forbidden error redirecting the user for this httpResponseMessage.
    /// </summary>
    /// <param name="httpResponseMessage">The message that must be handled.</param>
    /// <param name="navigationManager">The navigation manager that will help with redirects if need be.</param>
    /// <param name="httpErrorDisplayService">An http service that will help retrieve formatted errors to display.</param>
    /// <returns>Task that will resolve when the message is parsed and errors are set if need be.</returns>
    private static async Task HandleForbiddenError(HttpResponseMessage httpResponseMessage, NavigationManager navigationManager, IHttpErrorDisplayService httpErrorDisplayService)
    {
        // The service is populated before navigating so the Forbidden page can show the error.
        await PopulateErrorDisplayServicePropertiesFromHttpResponse(httpResponseMessage, httpErrorDisplayService);
        navigationManager.NavigateTo("/Forbidden");
    }

    /// <summary>
    /// Handles an internal server error redirecting the user for this httpResponseMessage.
    /// </summary>
    /// <param name="httpResponseMessage">The message that must be handled.</param>
    /// <param name="navigationManager">The navigation manager that will help with redirects if need be.</param>
    /// <param name="httpErrorDisplayService">An http service that will help retrieve formatted errors to display.</param>
    /// <returns>Task that will resolve when the message is parsed and errors are set if need be.</returns>
    private static async Task HandleInternalServerError(HttpResponseMessage httpResponseMessage, NavigationManager navigationManager, IHttpErrorDisplayService httpErrorDisplayService)
    {
        await PopulateErrorDisplayServicePropertiesFromHttpResponse(httpResponseMessage, httpErrorDisplayService);
        navigationManager.NavigateTo("/ServiceError");
    }

    /// <summary>
    /// Will populate fields in a error display service from given response message.
    /// </summary>
    /// <param name="httpResponseMessage">The response to be processed.</param>
    /// <param name="httpErrorDisplayService">The service to store the error in.</param>
    /// <returns>Task that will resolve when completed.</returns>
    private static async Task PopulateErrorDisplayServicePropertiesFromHttpResponse(HttpResponseMessage httpResponseMessage, IHttpErrorDisplayService httpErrorDisplayService)
    {
        // A missing or blank body sets nothing, which leaves whatever model the service already
        // holds.
        if (httpResponseMessage != null && httpResponseMessage.Content != null)
        {
            var responseContentString = await httpResponseMessage.Content.ReadAsStringAsync();

            if (!string.IsNullOrWhiteSpace(responseContentString))
            {
                ApiErrorResponseModel? apiErrorResponse = null;

                // A body that is not valid JSON for the model is ignored here and handled like one
                // without a correlation id.
                try
                {
                    apiErrorResponse = JsonSerializer.Deserialize<ApiErrorResponseModel>(responseContentString);
                }
                catch (Exception)
                {
                }

                // A parsed body is used only when it carries a correlation id. Otherwise a generic
                // model is built from the response's X-Correlation-Id header.
                if (apiErrorResponse != null && !string.IsNullOrWhiteSpace(apiErrorResponse.CorrelationId))
                {
                    httpErrorDisplayService.SetApiErrorResponseModel(apiErrorResponse);
                }
                else
                {
                    PopulateGenericErrorFromHttpResponse(httpResponseMessage, httpErrorDisplayService);
                }
            }
        }
    }

    private static void PopulateGenericErrorFromHttpRequest(HttpRequestMessage httpRequestMessage, IHttpErrorDisplayService httpErrorDisplayService)
    {
        httpErrorDisplayService.SetApiErrorResponseModel(ApiErrorResponseModel.Create(httpRequestMessage.GetCorrelationIdFromHeaders()));
    }

    private static void PopulateGenericErrorFromHttpResponse(HttpResponseMessage httpResponseMessage, IHttpErrorDisplayService httpErrorDisplayService)
    {
        httpErrorDisplayService.SetApiErrorResponseModel(ApiErrorResponseModel.Create(httpResponseMessage.GetCorrelationIdFromHeaders()));
    }
}
