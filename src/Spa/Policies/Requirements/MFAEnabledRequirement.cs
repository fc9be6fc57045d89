/*
 * Requirement that carries the amr value, fixed to "mfa", which MFAEnabledHandler looks for in the
 * access token.
 */
using Microsoft.AspNetCore.Authorization;

namespace Spa.Policies.Requirements
{
    public class MFAEnabledRequirement : IAuthorizationRequirement
    {
        public string AmrClaim { get; }

        public MFAEnabledRequirement()
        {
            AmrClaim = "mfa";
        }
    }
}
