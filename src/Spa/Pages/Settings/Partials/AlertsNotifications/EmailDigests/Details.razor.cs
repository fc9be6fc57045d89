/*
 * Renders an email notifications card: a localized title and description above an
 * UpcomingSubscriptionRenewalsDigest component, which receives ResellerId. On initialization it
 * loads the role and permissions, and fills ResellerId from the user's context id when no
 * parameter was given. It then checks access and navigates to /Forbidden if the user is neither
 * CSP nor Reseller, lacks EmailDigests.Manage, or is a Reseller with no reseller id. Rendering
 * stays empty until these steps finish.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Spa.Pages.Settings.Partials.AlertsNotifications.EmailDigests;

[Layout(typeof(PrivateLayout))]
public class Details : ComponentBase
{
    [Inject]
    private NavigationManager navigationManager { get; set; }
    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; }
    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }
    /// <summary>
    /// BuildRenderTree returns early while this is false, so no markup shows while the awaits in
    /// OnInitializedAsync are pending.
    /// </summary>
    private bool hasInitialized;
    [Parameter]
    public Guid? ResellerId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!hasInitialized)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card card-flush mb-6 mb-xl-9");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card-header align-items-center py-5 gap-2 gap-md-5");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card-title flex-column mb-0");

        builder.OpenElement(8, "h3");
        builder.AddContent(9, localizer["EmailNotifications"].Value);
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "text-muted fs-7 fw-normal");
        builder.AddContent(12, localizer["EmailNotificationsDescription"].Value);
        builder.CloseElement();

        // Closes card-title and card-header, so the digest component sits directly inside the card
        // div.
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<UpcomingSubscriptionRenewalsDigest>(13);
        // For Reseller users, a null value here means navigation to /Forbidden has already been
        // requested.
        builder.AddComponentParameter(14, "ResellerId", ResellerId);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        hasInitialized = false;

        var role = await claimsTokenService.GetUserRole();
        var permissions = await claimsTokenService.GetPermissions();
        // A ResellerId passed by a parent is kept. Only a null parameter falls back to the claims
        // context id, e.g. null with context id X gives X.
        ResellerId ??= await claimsTokenService.GetUserContextId();

        await ValidateIfUserIsAuthorized(permissions, role);

        hasInitialized = true;
    }

    /// <summary>
    /// None of these checks returns, so one user can trigger several NavigateTo calls, and
    /// hasInitialized is still set afterwards.
    /// </summary>
    private async Task ValidateIfUserIsAuthorized(HashSet<string> permissions, string role)
    {
        if (!role.Equals(UserRole.CSP.Name) && !role.Equals(UserRole.Reseller.Name))
            navigationManager.NavigateTo("/Forbidden", false, false);

        if (!permissions.Contains("EmailDigests.Manage"))
            navigationManager.NavigateTo("/Forbidden", false, false);

        // CSP users may go on without a ResellerId; only Reseller users must have one.
        if (role.Equals(UserRole.Reseller.Name))
        {
            if (!ResellerId.HasValue)
                navigationManager.NavigateTo("/Forbidden", false, false);
        }
    }
}
