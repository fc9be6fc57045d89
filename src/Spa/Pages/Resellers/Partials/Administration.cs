/*
 * Reads the current user's permissions and role from the claims token service when the component
 * initializes. The calls run one after another, and isLoading is true for their whole span.
 * Reseller comes in as a parameter; nothing here loads or changes it.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Extensions;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Resellers;
using BaseRazorClassLibrary.ViewModels.Users;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ITelemetryService = BaseRazorClassLibrary.Services.ITelemetryService;

namespace Spa.Pages.Resellers.Partials;

[Layout(typeof(PrivateLayout))]
public partial class Administration : ComponentWithCancellationToken, IDisposable
{
    [Parameter]
    public ResellerViewModel Reseller { get; set; }

    private bool isLoading;

    /// <summary>
    /// Stays null until OnInitializedAsync has set it, so anything reading it before then has to
    /// handle null.
    /// </summary>
    private HashSet<string> permissions;

    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; }

    [Inject]
    private ITelemetryService TelemetryService { get; set; }
    
    [Inject]
    private NavigationManager navigationManager { get; set; }

    [Inject]
    private IStringLocalizer<Microsoft.RazorClassLibrary.Shared.ResourceFiles.Resources> microsoftLocalizer { get; set; }

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }

    [Inject]
    private Spa.Services.IProvidersService providersService { get; set; }

    [Inject]
    private IResellersService resellersService { get; set; }

    /// <summary>
    /// Holds the string returned by GetUserRole. It is null until initialization sets it.
    /// </summary>
    private string role;


    protected override async Task OnInitializedAsync()
    {
        // Set before the first await, so the render that Blazor does during the awaited reads
        // shows the loading state.
        isLoading = true;

        permissions = await claimsTokenService.GetPermissions();
        role = await claimsTokenService.GetUserRole();
        await claimsTokenService.GetUserContextId();

        isLoading = false;
    }
}
