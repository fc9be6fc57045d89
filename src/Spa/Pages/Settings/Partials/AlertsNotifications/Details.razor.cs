/*
 * Settings page for alerts and notifications that shows the alerts editor and the email digest
 * editor, each only when the signed-in user may edit it. OnInitializedAsync reads the permissions
 * and role from the claims token service and sets two flags, and BuildRenderTree reads them. Both
 * flags start false, so nothing is shown until initialization has set them.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Spa.Pages.Settings.Partials.AlertsNotifications;

[Route("/Settings/AlertsAndNotifications")]
[Layout(typeof(Settings))]
public class Details : ComponentBase
{
    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; }
    private bool canEditEmailDigest { get; set; }
    private bool canEditAlertsNotifications;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (canEditAlertsNotifications)
        {
            builder.OpenComponent<Alerts.Details>(0);
            builder.CloseComponent();
        }

        if (canEditEmailDigest)
        {
            builder.OpenComponent<EmailDigests.Details>(1);
            builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        var permissions = await claimsTokenService.GetPermissions();
        var role = await claimsTokenService.GetUserRole();

        // Digests need both the EmailDigests.Manage permission and a CSP or Reseller role, the
        // same conditions the digest component checks again on its own.
        canEditEmailDigest = permissions.Contains("EmailDigests.Manage") &&
            (role.Equals(UserRole.CSP.Name) || role.Equals(UserRole.Reseller.Name));
        // Alerts depend only on the Alerts.Create permission, with no role condition.
        canEditAlertsNotifications = permissions.Contains("Alerts.Create");
    }
}
