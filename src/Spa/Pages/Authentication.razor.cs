/*
 * Page for /authentication/{action} that shows a loading overlay while RemoteAuthenticatorView
 * carries out the sign-in or sign-out step inside a hidden div. A successful sign-in stores the
 * user's claims token through the claims token service. OnInitializedAsync does nothing more for
 * LogIn. For LogOut and LogOutCallback it removes the claims token. It navigates to /post-login
 * after a login callback, does a full reload of / after a failed login, and sends any other
 * action, LogOutCallback included, to /Login.
 */
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using BaseRazorClassLibrary.Services;
using System.Threading.Tasks;

namespace Spa.Pages;
[Layout(typeof(PublicLayout))]
[Route("/authentication/{action}")]
public class Authentication : ComponentBase
{
    [Parameter] public string Action { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private IConfiguration Configuration { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IClaimsTokenService claimsTokenService { get; set; }

    /// <summary>
    /// The authenticator view sits in a "d-none" div, so the user sees only LoadingOverlap while
    /// the redirects and callbacks happen.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<LoadingOverlap>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\n\n");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-none");
        builder.OpenComponent<RemoteAuthenticatorView>(4);
        builder.AddComponentParameter(5, "OnLogInSucceeded", EventCallback.Factory.Create<RemoteAuthenticationState>(this, SetUserClaimsToken));
        builder.AddComponentParameter(6, "Action", Action);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // LogIn is left entirely to RemoteAuthenticatorView; navigating here would interrupt its
        // redirect to the sign-in page.
        if (RemoteAuthenticationActions.IsAction(RemoteAuthenticationActions.LogIn, Action))
        {
            return;
        }
        // The sign-out reads the user once more, which may store the claims token again: it is removed when the sign-out comes back too.
        if (RemoteAuthenticationActions.IsAction(RemoteAuthenticationActions.LogOutCallback, Action))
        {
            await claimsTokenService.UnsetUserClaimsToken();
        }
        // A LogOutCallback action also reaches this chain: it fails every test here and falls
        // through to the final else, which sends it to /Login.
        if (RemoteAuthenticationActions.IsAction(RemoteAuthenticationActions.LogOut, Action))
        {
            await claimsTokenService.UnsetUserClaimsToken();
        }
        else if (RemoteAuthenticationActions.IsAction(RemoteAuthenticationActions.LogInCallback, Action))
        {
            NavigationManager.NavigateTo("/post-login", forceLoad: false, replace: false);
        }
        else if (RemoteAuthenticationActions.IsAction(RemoteAuthenticationActions.LogInFailed, Action))
        {
            // forceLoad reloads the whole app, so the failed sign-in attempt does not carry over
            // in memory.
            NavigationManager.NavigateTo("/", forceLoad: true);
        }
        else
        {
            NavigationManager.NavigateTo("/Login", forceLoad: false, replace: false);
        }
    }
    private async Task SetUserClaimsToken()
    {
        await claimsTokenService.SetUserClaimsToken();
    }
}
