/*
 * Shows a modal with one checkbox per role in AvailableRoles, lets the user tick roles and reports
 * the result through OnClosed. The parent calls OpenModal with the Ids already chosen, which seeds
 * ChosenRoles and opens the captured Modal; ToggleRole then adds or removes roles as boxes change.
 * CloseModal closes the Modal and passes OnClosed either the chosen roles as a list, or null when
 * the user cancels or closes without selecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;

namespace Spa.Pages.Settings.Partials.Gdap;

[Layout(typeof(PrivateLayout))]
public class GdapRolesModal : ComponentBase
{
    private List<GdapRole> _availableRoles;
    private Dictionary<string, GdapRole> AvailableRolesById;
    /// <summary>
    /// Filled by the reference capture during rendering; OpenModal and CloseModal call through it,
    /// so they need this component to have rendered first.
    /// </summary>
    private Modal rolesModal;
    /// <summary>
    /// Roles ticked in the current session; it stays null until OpenModal assigns it, so ToggleRole
    /// and a saving CloseModal depend on OpenModal having run.
    /// </summary>
    private HashSet<GdapRole> ChosenRoles;

    [Parameter]
    public List<GdapRole> AvailableRoles
    {
        get => _availableRoles;
        set
        {
            _availableRoles = value;
            // ToDictionary throws on a null list or on two roles sharing an Id, so each assignment
            // needs a non-null list with unique Ids.
            AvailableRolesById = value.ToDictionary(x => x.Id);
        }
    }

    [Parameter]
    public EventCallback<List<GdapRole>> OnClosed { get; set; }

    [Inject]
    private NavigationManager navigationManager { get; set; }

    [Inject]
    private IResellersService resellerService { get; set; }

    [Inject]
    private IProvidersService providersService { get; set; }

    [Inject]
    private IPortalAdministrationService portalAdministrationService { get; set; }

    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; }

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        // Closing the Modal itself counts as cancelling, so the parent receives null.
        builder.AddComponentParameter(1, "OnClosed",
            EventCallback.Factory.Create(this, () => CloseModal(false)));

        builder.AddAttribute(2, "TitleTemplate", (RenderFragment)(title =>
        {
            title.AddContent(3, localizer["SelectGdapRoles"].Value);
        }));

        builder.AddAttribute(4, "BodyTemplate", (RenderFragment)(body =>
        {
            foreach (var role in AvailableRoles)
            {
                body.OpenElement(5, "div");
                body.AddAttribute(6, "class", "form-check form-check-custom form-check-solid fs-6 mb-2");

                body.OpenElement(7, "input");
                body.AddAttribute(8, "type", "checkbox");
                body.AddAttribute(9, "id", "role_" + role.Id);
                body.AddAttribute(10, "class", "form-check-input");
                body.AddAttribute(11, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleRole(e, role)));
                // The checked state is read from ChosenRoles on each render and matches the same
                // instances OpenModal took from AvailableRoles.
                body.AddAttribute(12, "checked", ChosenRoles.Contains(role));
                body.CloseElement();

                body.AddMarkupContent(13, "\n                ");

                body.OpenElement(14, "label");
                body.AddAttribute(15, "class", "form-check-label");
                body.AddAttribute(16, "for", "role_" + role.Id);

                body.OpenElement(17, "span");
                body.AddContent(18, role.Name);
                body.CloseElement();

                if (role.IsRecommended)
                {
                    body.OpenElement(19, "span");
                    body.AddAttribute(20, "class", "badge badge-light-info ms-2");
                    body.AddContent(21, localizer["Recommended"].Value);
                    body.CloseElement();
                }

                body.CloseElement();
                body.CloseElement();
            }
        }));

        builder.AddAttribute(22, "FooterTemplate", (RenderFragment)(footer =>
        {
            footer.OpenComponent<ButtonWithConfirmationDialog>(23);
            footer.AddComponentParameter(24, "ButtonCss", "btn btn-light");
            footer.AddComponentParameter(25, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
            footer.AddComponentParameter(26, "ConfirmationYesAction",
                EventCallback.Factory.Create(this, () => CloseModal(false)));
            footer.AddComponentParameter(27, "IconType", IconType.None);
            footer.AddAttribute(28, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(29, localizer["Cancel"].Value);
            }));
            footer.CloseComponent();

            footer.AddMarkupContent(30, "\n        ");

            footer.OpenElement(31, "button");
            footer.AddAttribute(32, "type", "button");
            footer.AddAttribute(33, "class", "btn btn-primary");
            footer.AddAttribute(34, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseModal(true)));
            footer.AddContent(35, localizer["Select"].Value);
            footer.CloseElement();
        }));

        builder.AddComponentReferenceCapture(36, value => rolesModal = (Modal)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Rebuilds the selection from AvailableRoles on every open, e.g. Ids {"r1"} with roles r1 and
    /// r2 available ticks only r1; Ids not among the available roles are ignored.
    /// </summary>
    public void OpenModal(HashSet<string> currentRoleIds)
    {
        ChosenRoles = AvailableRoles.Where(x => currentRoleIds.Contains(x.Id)).ToHashSet();
        rolesModal.OpenModal();
    }

    public async Task CloseModal(bool save)
    {
        // The Modal closes before the parent is called, whether saving or cancelling.
        await rolesModal.CloseModal();

        // Null tells the parent the dialog was cancelled; saving passes a new list, an empty one
        // when nothing is ticked.
        if (save)
            await OnClosed.InvokeAsync(ChosenRoles.ToList());
        else
            await OnClosed.InvokeAsync(null);
    }

    private void ToggleRole(ChangeEventArgs e, GdapRole role)
    {
        // A checkbox change event carries a bool; because ChosenRoles is a HashSet, repeated adds
        // or removes do no harm.
        if ((bool)e.Value)
            ChosenRoles.Add(role);
        else
            ChosenRoles.Remove(role);
    }
}
