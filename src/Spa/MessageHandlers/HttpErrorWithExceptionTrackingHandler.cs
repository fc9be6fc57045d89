/*
 * Turns failed HTTP calls into handled errors. It sends the request and passes the response to
 * HttpErrorHelper.HandleError. If sending throws, it records the exception to telemetry at
 * Critical level and sends the user to the service error page. Cancellation is rethrown unchanged.
 * Whenever an error was handled by either path, it throws instead of returning the response, so
 * callers never receive a handled failure as a normal result.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Components;
using Spa.Helpers;

namespace Spa.MessageHandlers
{
    public class HttpErrorWithExceptionTrackingHandler : DelegatingHandler
    {
        private readonly NavigationManager _navigationManager;
        private readonly ITelemetryService _telemetryService;
        private readonly IHttpErrorDisplayService _httpErrorDisplayService;

        public HttpErrorWithExceptionTrackingHandler(NavigationManager navigationManager, ITelemetryService telemetryService, 
            IHttpErrorDisplayService httpErrorDisplayService) : base()
        {
            _navigationManager = navigationManager;
            _telemetryService = telemetryService;
            _httpErrorDisplayService = httpErrorDisplayService;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = null;
            var wasErrorHandled = false;
            try
            {
                response = await base.SendAsync(request, cancellationToken);
                // A true result from HandleError marks the response as handled, so it is not
                // returned and the throw below runs instead.
                wasErrorHandled = await HttpErrorHelper.HandleError(response, _navigationManager, _httpErrorDisplayService);
            }
            catch (Exception exception)
            {
                // Ignore the exception if the message request was cancelled
                if (exception is TaskCanceledException)
                {
                    // Rethrowing keeps the cancellation exception for the caller and skips both
                    // telemetry and the error-page redirect.
                    throw;
                }
                // The message records the HTTP method and the target URI, so the telemetry entry
                // shows which call failed.
                await _telemetryService.TrackException($"Error sending {request?.Method} request to {request?.RequestUri}", 
                    exception, LogEventLevel.Critical);
                HttpErrorHelper.RedirectToServiceErrorPage(request, _navigationManager, _httpErrorDisplayService);
                
                // Marking the error as handled here makes the method throw below, even though the
                // exception itself was swallowed.
                wasErrorHandled = true;
            }

            // Reached with wasErrorHandled true either from HandleError or from the catch block;
            // in both cases response is never returned.
            if (wasErrorHandled)
            {
                // Empty exception to prevent the caller of this message handler for treating this request as successful
                throw new Exception();
            }

            return response;
        }
    }
}
