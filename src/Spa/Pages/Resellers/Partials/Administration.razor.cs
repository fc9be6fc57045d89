/*
 * Renders a reseller's administration page as a container of settings sections. Each section is
 * included only when the current user is a CSP holding that section's permission. Nothing at all
 * is rendered while isLoading is true. Three sections receive the reseller's id as a nullable
 * Guid, and PortalSettings receives the whole Reseller.
 */
using BaseRazorClassLibrary.Enumerations;
using Microsoft.AspNetCore.Components.Rendering;

namespace Spa.Pages.Resellers.Partials;

public partial class Administration
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning early leaves the tree empty, with no container, until loading ends.
        if (isLoading)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-container container-xxl");

        // The four checks are independent, so any combination of sections can appear, including
        // none, which leaves just the empty container.
        if (IsCspWithPermission("InvoiceSettings.View"))
        {
            builder.OpenComponent<Spa.Pages.Settings.Partials.Invoicing.Details>(2);
            builder.AddComponentParameter(3, "ResellerId", (Guid?)Reseller.Id);
            builder.CloseComponent();
        }

        if (IsCspWithPermission("ApiAccess.View"))
        {
            builder.OpenComponent<Spa.Pages.Settings.Partials.ApiAccess.Details>(4);
            builder.AddComponentParameter(5, "ResellerId", (Guid?)Reseller.Id);
            builder.CloseComponent();
        }

        if (IsCspWithPermission("Reseller.Manage"))
        {
            builder.OpenComponent<PortalSettings>(6);
            builder.AddComponentParameter(7, "Reseller", Reseller);
            builder.CloseComponent();
        }

        if (IsCspWithPermission("EmailDigests.Manage"))
        {
            builder.OpenComponent<Spa.Pages.Settings.Partials.AlertsNotifications.EmailDigests.Details>(8);
            builder.AddComponentParameter(9, "ResellerId", (Guid?)Reseller.Id);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private bool IsCspWithPermission(string permission)
    {
        // The permission check runs first, and the role comparison only runs when the permission
        // is present. The role must equal the CSP name string exactly.
        return permissions.Contains(permission) && role.Equals(UserRole.CSP.Name);
    }
}
