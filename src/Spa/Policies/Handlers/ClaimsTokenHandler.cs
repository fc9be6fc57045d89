/*
 * Authorization handler that meets its requirement only for an authenticated user for whom the
 * claims-token service returns a non-null result. A missing or unauthenticated user, or a null
 * result, fails the requirement.
 */
using System.Threading.Tasks;
using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Spa.Policies.Requirements;

namespace Spa.Policies.Handlers
{
    public class ClaimsTokenHandler : AuthorizationHandler<ClaimsTokenRequirement>
    {
        public readonly IJSRuntime _jsRuntime;
        public readonly IClaimsTokenService _claimsTokenService;

        public ClaimsTokenHandler(IJSRuntime jsRuntime, IClaimsTokenService claimsTokenService)
        {
            _jsRuntime = jsRuntime;
            _claimsTokenService = claimsTokenService;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, ClaimsTokenRequirement requirement)
        {
            // The service is called only for authenticated users, so anonymous visitors never
            // trigger it.
            if (context.User is not null && context.User.Identity.IsAuthenticated)
            {
                var claimsToken = await _claimsTokenService.TryGetClaimsAndSetIfNotSet();
                if (claimsToken is not null)
                {
                    context.Succeed(requirement);
                }
                else
                {
                    // Fail marks the whole authorization as failed even if other handlers succeed,
                    // unlike simply not calling Succeed.
                    context.Fail();
                }
            }
            else
            {
                context.Fail();
            }
        }
    }
}
