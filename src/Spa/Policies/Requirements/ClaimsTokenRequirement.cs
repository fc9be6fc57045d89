/*
 * Marker requirement with no data; ClaimsTokenHandler decides whether it is met.
 */
using Microsoft.AspNetCore.Authorization;

namespace Spa.Policies.Requirements
{
    public class ClaimsTokenRequirement : IAuthorizationRequirement { }
}
