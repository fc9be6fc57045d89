/*
 * Keeps the user's claims token, a JWT from the API, both in memory and in browser local storage,
 * and answers claim lookups from it. Every lookup goes through TryGetClaimsAndSetIfNotSet. It
 * tries the in-memory token first, then the stored string, then a new fetch, and accepts each one
 * only while unexpired. When no token can be had, the getters return null, and GetPermissions
 * returns an empty set.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Json;
using System.Security.Claims;
using Blazored.LocalStorage;

namespace BaseRazorClassLibrary.Services;

public class ClaimsTokenService : IClaimsTokenService
{
    /// <summary>
    /// The local storage key under which the raw token string is kept.
    /// </summary>
    public const string ClaimsTokenStorageKey = "claimsToken";
    public const string PermissionClaim = "permission";
    public const string RoleClaim = "role";
    public const string UserIdClaim = "userId";
    public const string ContextIdClaim = "contextId";
    public const string ContextResellerIdClaim = "contextResellerId";

    private readonly IHttpClientFactory _clientFactory;
    private readonly ILocalStorageService _localStorage;

    // The token read last: pages read their claims before their first render, so they get them without waiting.
    private JwtSecurityToken _token;

    public ClaimsTokenService(IHttpClientFactory clientFactory, ILocalStorageService localStorage)
    {
        _clientFactory = clientFactory;
        _localStorage = localStorage;
    }

    /// <inheritdoc />
    public async Task SetUserClaimsToken()
    {
        await FetchAndStoreToken();
    }

    /// <inheritdoc />
    public async Task UnsetUserClaimsToken()
    {
        // The memory copy is cleared and the stored copy removed. The next lookup then has to
        // fetch a new token.
        _token = null;
        await _localStorage.RemoveItemAsync(ClaimsTokenStorageKey);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<Claim>> TryGetClaimsAndSetIfNotSet()
    {
        if (IsUnexpired(_token))
        {
            return _token.Claims;
        }
        // A missing or expired stored token reads as null and leads to a fresh fetch.
        var token = ReadUnexpired(await _localStorage.GetItemAsStringAsync(ClaimsTokenStorageKey));
        if (token is null)
        {
            // Any failure of the fetch makes the method return null, so lookups see no claims
            // instead of an exception. SetUserClaimsToken does not catch, so its callers get the
            // exception.
            try
            {
                // A freshly fetched token that is already expired also ends as null.
                token = ReadUnexpired(await FetchAndStoreToken());
            }
            catch (Exception)
            {
                return null;
            }
        }
        // The result is cached even when null, so the next call retries from storage and then the
        // API.
        _token = token;
        return token?.Claims;
    }

    /// <inheritdoc />
    public async Task<HashSet<string>> GetPermissions() =>
        (await GetClaims()).Where(claim => claim.Type == PermissionClaim).Select(claim => claim.Value).ToHashSet();

    /// <inheritdoc />
    public async Task<string> GetUserRole() => await GetClaimValue(RoleClaim);

    /// <inheritdoc />
    public async Task<string> GetUserId() => await GetClaimValue(UserIdClaim);

    /// <inheritdoc />
    public async Task<Guid?> GetUserContextId() => ToGuid(await GetClaimValue(ContextIdClaim));

    /// <inheritdoc />
    public async Task<Guid?> GetUserContextResellerId() => ToGuid(await GetClaimValue(ContextResellerIdClaim));

    /// <inheritdoc />
    public bool IsAuthorized(IEnumerable<string> userPermissions, IEnumerable<string> acceptedPermissions) =>
        userPermissions is not null && acceptedPermissions.Any(userPermissions.Contains);

    /// <summary>
    /// Turns a missing token into an empty claim list, so the getters below never enumerate null.
    /// </summary>
    private async Task<IEnumerable<Claim>> GetClaims() => await TryGetClaimsAndSetIfNotSet() ?? [];

    private async Task<string> GetClaimValue(string type) =>
        (await GetClaims()).FirstOrDefault(claim => claim.Type == type)?.Value;

    /// <summary>
    /// A null or non-GUID claim value gives null instead of throwing.
    /// </summary>
    private static Guid? ToGuid(string value) => Guid.TryParse(value, out var guid) ? guid : null;

    private async Task<string> FetchAndStoreToken()
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedNoErrorHandlingClient");
        var response = await client.GetFromJsonAsync<ClaimsTokenResponse>("/v1/Users/ClaimsToken");
        // The raw string is stored before its expiry is checked. An expired token is therefore
        // stored too and rejected on the next read.
        await _localStorage.SetItemAsStringAsync(ClaimsTokenStorageKey, response.ClaimsToken);
        _token = ReadUnexpired(response.ClaimsToken);
        return response.ClaimsToken;
    }

    /// <summary>The token while it has not expired; otherwise null.</summary>
    private static JwtSecurityToken ReadUnexpired(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }
        var token = new JwtSecurityTokenHandler().ReadJwtToken(value);
        return IsUnexpired(token) ? token : null;
    }

    /// <summary>
    /// A token with no expiry (ValidTo at DateTime.MinValue) counts as unexpired. Otherwise
    /// ValidTo, in UTC, must lie after the current UTC time.
    /// </summary>
    private static bool IsUnexpired(JwtSecurityToken token) =>
        token is not null && (token.ValidTo == DateTime.MinValue || token.ValidTo > DateTime.UtcNow);

    /// <summary>
    /// The shape of the API's answer: a single ClaimsToken string.
    /// </summary>
    private class ClaimsTokenResponse
    {
        public string ClaimsToken { get; set; }
    }
}
