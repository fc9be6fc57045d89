using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Spa.Pages;

/// <summary>
/// Hand-off page between the tenant domain and the login flow. It only shows a loading overlay
/// while OnInitializedAsync navigates away.
/// </summary>
[Layout(typeof(PublicLayout))]
[Route("/authentication/middleware/{action}")]
[Route("/authentication/middleware/{action}/{domain}")]
public class AuthenticationMiddleware : ComponentBase
{
    const string TenantDomainCookieKey = "TenantDomain";
    const string AuthenticationLoginEndpoint = "/authentication/login"; // Authentication.razor endpoint
    const string AuthenticationLoginCallbackEndpoint = "/authentication/login-callback"; // Authentication.razor endpoint
    [Inject] private ITelemetryService telemetryService { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Parameter] public string Action { get; set; }
    [Parameter] public string? Domain { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<LoadingOverlap>(0);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // This page acts as an in-between page, redirecting back and forth with a route segment
        // containing the domain name to redirect the response when the authorize request
        // has succeeded. 

        // /authentication/middleware/store-tenant-domain-cookie/{domain}
        if (Action == "store-tenant-domain-cookie")
        {
            // Domain is null when the route without the {domain} segment is used.
            if (Domain == null)
            {
                throw new ArgumentNullException("Domain");
            }
            // The cookie must be written before navigating away. The later
            // redirect-to-tenant-domain step reads it back.
            await StoreTenantDomainCookie(Domain);
            RedirectToAuthenticationLoginEndpoint(Domain);
        }
        // /authentication/middleware/redirect-to-tenant-domain
        else if (Action == "redirect-to-tenant-domain")
        {
            await RedirectToLoginCallbackEndpoint();
        }
        else
        {
            // Any action other than the two handled above fails here rather than rendering a blank
            // page.
            throw new NotSupportedException("Unsupported operation: " + Action);
        }
    }

    private async Task StoreTenantDomainCookie(string tenantDomain)
    {
        await JSRuntime.InvokeVoidAsync("blazorExtensions.setCookie", TenantDomainCookieKey, tenantDomain);
    }

    private async Task<string> GetTenantDomainCookieValue()
    {
        return await JSRuntime.InvokeAsync<string>("blazorExtensions.getCookie", TenantDomainCookieKey);
    }

    private void RedirectToAuthenticationLoginEndpoint(string domain)
    {
        // Construct the redirect uri from the given domain and
        // the path /authentication/login
        var redirectUri = new UriBuilder(domain);
        // This replaces any path already in domain. A bare host such as "tenant.example.com" gets
        // the http scheme from UriBuilder.
        redirectUri.Path = AuthenticationLoginEndpoint;

        NavigationManager.NavigateTo(redirectUri.ToString());
    }

    private async Task RedirectToLoginCallbackEndpoint()
    {
        // Get the domain from the temp cookie (this method assumes availability of this cookie)
        var domain = await this.GetTenantDomainCookieValue();

        // Covers a missing, expired or empty cookie. The error is logged and there is no tenant
        // redirect.
        if (string.IsNullOrWhiteSpace(domain))
        {
            await telemetryService.TrackException($"A login error ocurred. The domain property is not set,", new ArgumentNullException(nameof(domain)), LogEventLevel.Error);
            NavigationManager.NavigateTo("/ServiceError");
            return;
        }

        // Get the fragment of the current URI (this method assumes the fragment contains the needed authentication response result)
        var fragmentPath = new Uri(NavigationManager.Uri);

        // Construct the redirect uri from that domain and
        // the path /authentication/login-callback
        var redirectUri = new UriBuilder(domain);
        redirectUri.Path = AuthenticationLoginCallbackEndpoint;
        // The fragment carries the authorize response, so it is copied unchanged to the tenant's
        // callback.
        redirectUri.Fragment = fragmentPath.Fragment;

        // Clear out temp cookie
        await JSRuntime.InvokeVoidAsync("blazorExtensions.deleteCookie", TenantDomainCookieKey);

        NavigationManager.NavigateTo(redirectUri.ToString());
    }
}
