/*
 * Attaches a bearer access token to outgoing HTTP requests for the configured API. The constructor
 * registers the "ApiUrl" address and the "ApiAccessScope" scope with the base authorization
 * handler. On each send, it first requests a token for that same scope and sets the Authorization
 * header when it gets one. It then passes the request down the chain through the base handler.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;

namespace Spa.MessageHandlers
{
    public class AccessTokenHandler : AuthorizationMessageHandler
    {
        private readonly IAccessTokenProvider _tokenProvider;
        private readonly IConfiguration _configuration;

        public AccessTokenHandler(IAccessTokenProvider tokenProvider, IConfiguration configuration, NavigationManager navigationManager) : base(tokenProvider, navigationManager)
        {
            _tokenProvider = tokenProvider;
            _configuration = configuration;

            // The base handler acts only on requests whose URL falls under the configured API
            // address, and it requests tokens with the configured scope.
            ConfigureHandler(
                authorizedUrls: new[] { configuration["ApiUrl"] },
                scopes: new[] { configuration["ApiAccessScope"] });
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            AccessTokenResult token = await _tokenProvider.RequestAccessToken(new AccessTokenRequestOptions
            {
                Scopes = new[] { _configuration["ApiAccessScope"] }
            });

            // When no token is available, the header is not set here and the request still goes on
            // to the base handler.
            if (token.TryGetToken(out var accessToken))
            {
                if (accessToken is not null)
                {
                    // The header is set before calling the base handler, so the request that
                    // handler receives already carries it.
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken.Value);
                }
            }

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
