/*
 * Checks how a signed-in user gets a role and permissions from a claims token, and how
 * IClaimsTokenService and the ClaimsTokenHandler policy use that token. The token either comes
 * from /v1/Users/ClaimsToken, fetched with the access token and a correlation id, or from
 * localStorage when one is stored there. Each test registers its HTTP answers or JS interop
 * results before it resolves the services that read the token. One test checks that the logout
 * callback removes the stored token.
 */
using System.Net;
using System.Security.Claims;
using BaseRazorClassLibrary.Services;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Spa.Policies.Handlers;
using Spa.Policies.Requirements;

namespace Spa.Tests;

public class SignInTests : PortalTestContext
{
    /// <summary>
    /// One context id for every test, so the value put into a token can be compared with what
    /// IClaimsTokenService reads back.
    /// </summary>
    private static readonly Guid ContextId = Guid.NewGuid();

    /// <summary>
    /// Answers the claims-token endpoint with a token for the role, holding the shared context id,
    /// no reseller id and two permissions, which the first test expects back as claims.
    /// </summary>
    private void AnswerClaimsToken(string role) =>
        Http.Answer(HttpMethod.Get, "/v1/Users/ClaimsToken",
            new { claimsToken = ClaimsToken(role, ContextId, null, "Customer.View", "Reseller.View") });

    [Fact]
    public async Task SignedInUserGetsTheClaimsTokensRoleAndPermissions()
    {
        AnswerClaimsToken("Reseller");
        // The answer is registered first because CreateUserAsync calls the endpoint, exactly once
        // as the Assert.Single below checks.
        var factory = Services.GetRequiredService<AccountClaimsPrincipalFactory<RemoteUserAccount>>();
        var account = new RemoteUserAccount { AdditionalProperties = new Dictionary<string, object> { ["name"] = "Rui" } };

        var user = await factory.CreateUserAsync(account,
            new RemoteAuthenticationUserOptions { AuthenticationType = "msal", NameClaim = "name", RoleClaim = "role" });

        // The token says "Reseller" but IsInRole is given "reseller", and role values are compared
        // exactly, so the role claim must be stored in lowercase.
        Assert.True(user.IsInRole("reseller"));
        Assert.Equal(["Customer.View", "Reseller.View"], user.FindAll("permission").Select(c => c.Value));
        var request = Assert.Single(Http.To("/v1/Users/ClaimsToken")).Request;
        Assert.Equal($"Bearer {TestAccessTokenProvider.Token}", request.Headers.Authorization.ToString());
        // Only the Guid format of the correlation id is checked, not a particular value.
        Assert.True(Guid.TryParse(request.Headers.GetValues("X-Correlation-Id").Single(), out _));
        // The fetched token is written to localStorage, which is where the next test's service
        // reads it without a request.
        JSInterop.VerifyInvoke("localStorage.setItem");

        var claimsTokenService = Services.GetRequiredService<IClaimsTokenService>();
        // Both values come from the same token: ContextId as given, and the null reseller id
        // passed to ClaimsToken comes back as null.
        Assert.Equal(ContextId, await claimsTokenService.GetUserContextId());
        Assert.Null(await claimsTokenService.GetUserContextResellerId());
    }

    [Fact]
    public async Task StoredClaimsTokenIsUsedWithoutAskingTheApi()
    {
        // localStorage returns a token for the "claimsToken" key and no HTTP answer is registered,
        // so any request would show up in Http.Requests.
        JSInterop.Setup<string>("localStorage.getItem", "claimsToken")
            .SetResult(ClaimsToken("CSP", ContextId, null, "User.View"));
        var claimsTokenService = Services.GetRequiredService<IClaimsTokenService>();

        Assert.Equal("csp", await claimsTokenService.GetUserRole());
        Assert.Equal(["User.View"], await claimsTokenService.GetPermissions());
        // The two cases show that one permission shared between the lists is enough, and that
        // sharing none gives false.
        Assert.True(claimsTokenService.IsAuthorized(["User.View"], ["User.Manage", "User.View"]));
        Assert.False(claimsTokenService.IsAuthorized(["User.View"], ["User.Manage"]));
        Assert.Empty(Http.Requests);
    }

    [Fact]
    public void SignOutLeavesNoClaimsTokenWhenItComesBack()
    {
        // The sign-out reads the user once more and may store the token again before it leaves for the identity platform.
        ComponentFactories.AddStub<RemoteAuthenticatorView>();
        // RemoteAuthenticatorView is replaced by a stub, so only the page's own handling of
        // "logout-callback" runs.
        Render<Spa.Pages.Authentication>(p => p.Add(x => x.Action, "logout-callback"));

        // Exactly one removeItem call must have happened, and its single argument is the
        // "claimsToken" key.
        Assert.Equal("claimsToken", JSInterop.VerifyInvoke("localStorage.removeItem").Arguments.Single());
    }

    /// <summary>
    /// The policy succeeds only with both a signed-in user and a 200 from the claims-token
    /// endpoint; a 500 or an anonymous identity fails it.
    /// </summary>
    [Theory]
    [InlineData(true, HttpStatusCode.OK, true)]
    [InlineData(true, HttpStatusCode.InternalServerError, false)]
    [InlineData(false, HttpStatusCode.OK, false)]
    public async Task ClaimsTokenPolicyNeedsASignedInUserWithAClaimsToken(bool signedIn, HttpStatusCode claimsTokenStatus, bool succeeds)
    {
        Http.Answer(HttpMethod.Get, "/v1/Users/ClaimsToken",
            new { claimsToken = ClaimsToken("CSP", ContextId, null) }, claimsTokenStatus);
        // An identity with an authentication type ("msal") counts as authenticated, while the
        // parameterless ClaimsIdentity does not, which makes the signed-out case.
        var user = new ClaimsPrincipal(signedIn ? new ClaimsIdentity([new Claim("name", "Dana")], "msal") : new ClaimsIdentity());
        var requirement = new ClaimsTokenRequirement();
        var context = new AuthorizationHandlerContext([requirement], user, null);
        // The handler is picked from every registered IAuthorizationHandler, and Single fails the
        // test unless ClaimsTokenHandler is registered exactly once.
        var handler = Services.GetServices<IAuthorizationHandler>().OfType<ClaimsTokenHandler>().Single();

        await handler.HandleAsync(context);

        Assert.Equal(succeeds, context.HasSucceeded);
    }
}
