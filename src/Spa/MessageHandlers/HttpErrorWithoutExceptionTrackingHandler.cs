/*
 * Follows the same flow as the tracking handler, but without telemetry. It sends the request, lets
 * HttpErrorHelper.HandleError judge the response, and redirects to the service error page when
 * sending throws. Unlike the tracking handler, its catch filter tests the cancellation token
 * rather than the exception type. Any handled error ends in a throw instead of a returned
 * response.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Components;
using Spa.Helpers;

namespace Spa.MessageHandlers
{
    public class HttpErrorWithoutExceptionTrackingHandler : DelegatingHandler
    {
        private readonly NavigationManager _navigationManager;
        private readonly IHttpErrorDisplayService _httpErrorDisplayService;

        public HttpErrorWithoutExceptionTrackingHandler(NavigationManager navigationManager, IHttpErrorDisplayService httpErrorDisplayService) : base() 
        {
            _navigationManager = navigationManager;
            _httpErrorDisplayService = httpErrorDisplayService;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = null;
            var wasErrorHandled = false;
            try
            {
                response = await base.SendAsync(request, cancellationToken);
                wasErrorHandled = await HttpErrorHelper.HandleError(response, _navigationManager, _httpErrorDisplayService);
            }
            catch (Exception) when (!cancellationToken.IsCancellationRequested)
            {
                // Reached only while the token is not cancelled. The filter is evaluated before
                // the catch block is entered, so exceptions raised after cancellation propagate to
                // the caller unchanged.
                HttpErrorHelper.RedirectToServiceErrorPage(request, _navigationManager, _httpErrorDisplayService);
                wasErrorHandled = true;
            }

            // Set either by HandleError or by the catch block; in both cases the response is
            // withheld and the caller gets an exception.
            if (wasErrorHandled)
            {
                // Empty exception to prevent the caller of this message handler for treating this request as successful
                throw new Exception();
            }

            return response;
        }
    }
}
