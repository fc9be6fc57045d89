/*
 * Builds the signed-in user's ClaimsPrincipal for the WebAssembly remote authentication flow. The
 * base factory first creates the principal from the account. Only when that principal is
 * authenticated does the claims token service supply extra claims, which are appended to the same
 * identity. Unauthenticated principals come back unchanged.
 */
using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication.Internal;
using System.Security.Claims;

namespace Spa.Auth;

public class CustomAccountFactory : AccountClaimsPrincipalFactory<RemoteUserAccount>
{
  private readonly IClaimsTokenService _claimsTokenService;
  private readonly IAccessTokenProviderAccessor _accessor;
  public CustomAccountFactory(
    IClaimsTokenService claimsTokenService,
    IAccessTokenProviderAccessor accessor)
    : base(accessor)
  {
    _accessor = accessor;
    _claimsTokenService = claimsTokenService;
  }

  public async override ValueTask<ClaimsPrincipal> CreateUserAsync(RemoteUserAccount account,
      RemoteAuthenticationUserOptions options)
  {
    var initialUser = await base.CreateUserAsync(account, options);
    if (initialUser.Identity is not null && initialUser.Identity.IsAuthenticated)
    {
      var userIdentity = (ClaimsIdentity)initialUser.Identity;
        var claims = await _claimsTokenService.TryGetClaimsAndSetIfNotSet();
        // A null or empty result leaves the identity exactly as the base factory built it.
        if (claims is not null && claims.Count() > 0)
      {
          userIdentity.AddClaims(claims);
      }
    }
    return initialUser;
  }
}
