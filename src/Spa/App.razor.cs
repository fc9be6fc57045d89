/*
 * Root component that holds back the router until a stored-sign-in check has run, then renders it
 * inside two cascading values: a callback that reloads portal branding and the current
 * PortalBranding model. SetParametersAsync loads branding before the base lifecycle runs.
 * OnInitializedAsync then reads the browser's local storage keys and removes the sign-in entries
 * when neither the access token nor the refresh token is usable. It then sets isInitialized so the
 * next render shows the router, and starts loading the support widget script. Branding loads also
 * import a theme script module once and apply the primary color through it.
 */
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Spa.Pages;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared;

namespace Spa;

public class App : ComponentBase
{
    [Inject] private NavigationManager navigationManager { get; set; }
    [Inject] private IPortalAdministrationService portalAdministrationService { get; set; }
    [Inject] private IConfiguration configuration { get; set; }
    [Inject] private IJSRuntime jsRuntime { get; set; }

    /// <summary>
    /// A new EventCallback is built on each read. Because its receiver is this, a descendant that
    /// invokes it re-runs UpdatePortalBranding and then re-renders App, so the new PortalBranding
    /// object cascades down.
    /// </summary>
    private EventCallback RefreshPortalBrandingEvent => EventCallback.Factory.Create(this, UpdatePortalBranding);
    public PortalBrandingViewModel PortalBranding = new();
    bool isInitialized = false;
    /// <summary>
    /// Holds the imported theme script module. It is filled on the first branding load and reused
    /// afterwards.
    /// </summary>
    IJSObjectReference themeModule;
    /// <summary>
    /// Extra assemblies the Router scans for routable pages besides the Spa assembly.
    /// </summary>
    private List<Assembly> AdditionalAssemblies = new List<Assembly>
    {
        typeof(Microsoft.RazorClassLibrary._Imports).Assembly,
        typeof(Generic.RazorClassLibrary._Imports).Assembly
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until OnInitializedAsync has finished the token check, the component renders nothing, so
        // no route or layout runs against sign-in data that is about to be cleared.
        if (isInitialized)
        {
            builder.OpenComponent<CascadingValue<EventCallback>>(0);
            builder.AddComponentParameter(1, "Value", RefreshPortalBrandingEvent);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(brandingBuilder =>
            {
                brandingBuilder.OpenComponent<CascadingValue<PortalBrandingViewModel>>(3);
                brandingBuilder.AddComponentParameter(4, "Value", PortalBranding);
                brandingBuilder.AddComponentParameter(5, "ChildContent", (RenderFragment)(routerBuilder =>
                {
                    routerBuilder.OpenComponent<Router>(6);
                    routerBuilder.AddComponentParameter(7, "AppAssembly", typeof(Program).Assembly);
                    routerBuilder.AddComponentParameter(8, "AdditionalAssemblies", (IEnumerable<Assembly>)AdditionalAssemblies);
                    // A matched route goes through AuthorizeRouteView with MainLayout as the
                    // default, and LoadingOverlap is shown while authorization is still pending.
                    routerBuilder.AddComponentParameter(9, "Found", (RenderFragment<RouteData>)(routeData => routeBuilder =>
                    {
                        routeBuilder.OpenComponent<AuthorizeRouteView>(10);
                        routeBuilder.AddComponentParameter(11, "RouteData", routeData);
                        routeBuilder.AddComponentParameter(12, "DefaultLayout", typeof(MainLayout));
                        routeBuilder.AddComponentParameter(13, "Authorizing", (RenderFragment)(authorizingBuilder =>
                        {
                            authorizingBuilder.OpenComponent<LoadingOverlap>(14);
                            authorizingBuilder.CloseComponent();
                        }));
                        routeBuilder.CloseComponent();
                    }));
                    // An unmatched URL renders PageNotFound inside MainLayout.
                    routerBuilder.AddComponentParameter(15, "NotFound", (RenderFragment)(notFoundBuilder =>
                    {
                        notFoundBuilder.OpenComponent<LayoutView>(16);
                        notFoundBuilder.AddComponentParameter(17, "Layout", typeof(MainLayout));
                        notFoundBuilder.AddComponentParameter(18, "ChildContent", (RenderFragment)(pageBuilder =>
                        {
                            pageBuilder.OpenComponent<PageNotFound>(19);
                            pageBuilder.CloseComponent();
                        }));
                        notFoundBuilder.CloseComponent();
                    }));
                    routerBuilder.CloseComponent();
                }));
                brandingBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    public async override Task SetParametersAsync(ParameterView parameters)
    {
        // Parameters are applied here, and ParameterView.Empty is passed to the base so it does
        // not assign them a second time while still running the OnInitialized and OnParametersSet
        // steps.
        parameters.SetParameterProperties(this);
        // Branding is reloaded on every parameter set. A failed load keeps the previous
        // PortalBranding and does not stop the lifecycle.
        try
        {
            await UpdatePortalBranding();
        }
        catch { }
        await base.SetParametersAsync(ParameterView.Empty);
    }
    protected override async Task OnInitializedAsync()
    {
        //Clear the storage with incomplete user tokens
        var localStorageKeys = await this.jsRuntime.InvokeAsync<IList<string>>("blazorExtensions.getLocalStorageKeys");
        // Only the first key whose name contains "accesstoken" (case-sensitive) is checked. If
        // there is none, or it has expired, the refresh token decides.
        var accessTokenKeyName = localStorageKeys.FirstOrDefault(x => x.Contains("accesstoken"));
        if (String.IsNullOrWhiteSpace(accessTokenKeyName) || await IsAccessTokenExpired(accessTokenKeyName))
        {
            var refreshTokenKeyName = localStorageKeys.FirstOrDefault(x => x.Contains("refreshtoken"));
            // Storage is cleared only when both tokens fail. A valid refresh token with an expired
            // access token leaves storage untouched.
            if (String.IsNullOrWhiteSpace(refreshTokenKeyName) || await IsRefreshTokenExpired(refreshTokenKeyName))
            {
                await ClearLoginCookie(localStorageKeys);
            }
        }
        isInitialized = true;
        // This call is not awaited, so the widget script loads alongside the first render after
        // initialization.
        InjectSupportWidget();
    }
    private async Task ClearLoginCookie(IList<string> localStorageKeys)
    {
        // Removes every local storage key whose name contains "microsoft", and leaves all other
        // keys in place.
        foreach (var key in localStorageKeys.Where(x => x.Contains("microsoft")))
        {
            await this.jsRuntime.InvokeVoidAsync("localStorage.removeItem", key);
        }
    }
    private async Task<bool> IsRefreshTokenExpired(string refreshTokenKeyName)
    {
        // The stored entry is JSON, and its "secret" field holds the raw refresh token.
        var refreshTokenString = (await this.jsRuntime.InvokeAsync<string>("localStorage.getItem", refreshTokenKeyName));
        var refreshTokenDetail = JsonConvert.DeserializeObject<IDictionary<string, object>>(refreshTokenString);
        var refreshTokenValue = refreshTokenDetail["secret"].ToString();
        var refreshTokenUrl = configuration["AzureAd:Authority"] + "/oauth2/v2.0/token";

        using var httpClient = new HttpClient();
        // Form-encoded refresh_token grant posted to the configured authority's /oauth2/v2.0/token
        // endpoint, with the client id and API scope taken from configuration.
        var refreshTokenrequest = new StringContent($"client_id={HttpUtility.UrlEncode(configuration["AzureAd:ClientId"])}" +
            $"&scope={HttpUtility.UrlEncode(configuration["ApiAccessScope"])}" +
            "&grant_type=refresh_token" +
            $"&refresh_token={HttpUtility.UrlEncode(refreshTokenValue)}"
            , Encoding.UTF8, "application/x-www-form-urlencoded");
        var refreshTokenresponse = await httpClient.PostAsync(refreshTokenUrl, refreshTokenrequest);
        //token is expired, it can be cleared from the storage
        bool refreshTokenExpired = !refreshTokenresponse.IsSuccessStatusCode;
        return refreshTokenExpired;
    }

    private async Task<bool> IsAccessTokenExpired(string accessTokenKeyName)
    {
        var accesssTokenString = (await this.jsRuntime.InvokeAsync<string>("localStorage.getItem", accessTokenKeyName));
        var accesssTokenDetail = JsonConvert.DeserializeObject<IDictionary<string, object>>(accesssTokenString);
        // expiresOn is a string of Unix seconds. For example, a value 60 seconds before the
        // current UTC time makes the method return true.
        var accessTokenExpiresOnTimestamp = DateTimeOffset.FromUnixTimeSeconds(long.Parse(accesssTokenDetail["expiresOn"].ToString()));

        bool accessTokenExpired = DateTimeOffset.UtcNow > accessTokenExpiresOnTimestamp;
        return accessTokenExpired;
    }

    private async Task UpdatePortalBranding() 
    {
        // ToBaseRelativePath strips the app's base URI. Pages under authentication/middleware skip
        // both the branding fetch and the theme call.
        if (!navigationManager.ToBaseRelativePath(navigationManager.Uri).StartsWith("authentication/middleware"))
        {
            PortalBranding = await portalAdministrationService.GetPortalBranding();
            if (themeModule == null)
            {
                // The module is imported once and cached in themeModule.
                themeModule = await jsRuntime.InvokeAsync<IJSObjectReference>("import", "./js/themeColor.js");
            }
            // Applies ThemePrimaryColor through the module on every branding load.
            await themeModule.InvokeVoidAsync("InitializeThemeColor", PortalBranding.ThemePrimaryColor);
        }
    }

    private async Task InjectSupportWidget()
    {
        try
        {
            var settings = await portalAdministrationService.GetSupportWidgetSettingsNoErrorHandling();
            // A script is injected only when settings exist and ScriptContent is non-empty. Any
            // exception, from the settings call or from the injection, is ignored.
            if (settings != null && !string.IsNullOrEmpty(settings.ScriptContent))
            {
                await jsRuntime.InvokeVoidAsync("blazorExtensions.injectScript", settings.ScriptContent);
            }
        }
        catch {}
    }
}
