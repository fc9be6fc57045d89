/*
 * Meets the MFA requirement only when the API access token contains the requirement's value in its
 * amr claim. The token is requested for the configured "ApiAccessScope" and decoded locally as a
 * JWT. When no token can be obtained, AccessTokenNotAvailableException triggers a redirect
 * instead.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using Spa.Policies.Requirements;

namespace Spa.Policies.Handlers
{
    public class MFAEnabledHandler : AuthorizationHandler<MFAEnabledRequirement>
    {
        public readonly IConfiguration _configuration;
        public readonly NavigationManager _navigationManager;
        public readonly IAccessTokenProvider _tokenProvider;

        public MFAEnabledHandler(NavigationManager navigationManager, IAccessTokenProvider tokenProvider, IConfiguration configuration)
        {
            _navigationManager = navigationManager;
            _tokenProvider = tokenProvider;
            _configuration = configuration;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, MFAEnabledRequirement requirement)
        {
            try
            {
                var hasMfa = false;
                var token = await _tokenProvider.RequestAccessToken(new AccessTokenRequestOptions
                {
                    Scopes = new[] { _configuration["ApiAccessScope"] }
                });

                // A false result from TryGetToken leaves hasMfa false, so the context is failed
                // below.
                if (token.TryGetToken(out var accessToken))
                {
                    if (accessToken is not null)
                    {
                        var handler = new JwtSecurityTokenHandler();
                        var jsonToken = handler.ReadJwtToken(accessToken.Value);

                        // Matching is exact and case-sensitive. Example: amr ["pwd","mfa"]
                        // succeeds, while ["pwd"] or ["MFA"] fails.
                        if (jsonToken.Payload.Amr.Contains(requirement.AmrClaim))
                        {
                            hasMfa = true;
                        }
                    }
                }

                if (hasMfa == true)
                {
                    context.Succeed(requirement);
                }
                else
                {
                    // Fail overrides any success from other handlers for this authorization.
                    context.Fail();
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect sends the user into the interactive flow to obtain a token; on this
                // path the handler neither succeeds nor fails the context.
                exception.Redirect();
            }
        }
    }
}
