using System.Security.Claims;

namespace BaseRazorClassLibrary.Services;

/// <summary>
/// The signed-in user's claims token from the API: role, context and permissions.
/// </summary>
public interface IClaimsTokenService
{
    /// <summary>Fetches the user's claims token from the API and keeps it in local storage.</summary>
    Task SetUserClaimsToken();

    /// <summary>Removes the stored claims token.</summary>
    Task UnsetUserClaimsToken();

    /// <summary>The stored token's claims, fetching the token first when none is stored or it has expired; null when it can't be had.</summary>
    Task<IEnumerable<Claim>> TryGetClaimsAndSetIfNotSet();

    Task<HashSet<string>> GetPermissions();

    Task<string> GetUserRole();

    Task<string> GetUserId();

    Task<Guid?> GetUserContextId();

    Task<Guid?> GetUserContextResellerId();

    /// <summary>True when the user holds any of the accepted permissions.</summary>
    bool IsAuthorized(IEnumerable<string> userPermissions, IEnumerable<string> acceptedPermissions);
}
