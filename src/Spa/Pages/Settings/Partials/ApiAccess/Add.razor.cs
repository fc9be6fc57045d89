/*
 * Renders a modal form where the user picks one or more groups from those the users service
 * returns, then hands the picked list to the parent through SubmitEventCallback or drops it
 * through DiscardEventCallback. OnInitializedAsync chooses between create and update mode from the
 * Groups parameter and checks the matching permission. It then loads the available groups and
 * seeds the working list, after which BuildRenderTree swaps the spinner for the form. AddGroup and
 * RemoveGroup change that working list in place, and each render rebuilds the select, the tag list
 * and the Submit button's disabled state from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Users;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;

namespace Spa.Pages.Settings.Partials.ApiAccess;

[Layout(typeof(PrivateLayout))]
public class Add : ComponentWithCancellationToken
{
    /// <summary>
    /// Every group the user can choose from, loaded once in OnInitializedAsync; AddGroup and
    /// RemoveGroup look up instances here by Id, so groups only ever holds objects taken from this
    /// list.
    /// </summary>
    private IList<GroupViewModel> availableGroups;
    private EditContext editContext;
    /// <summary>
    /// True when the Groups parameter arrived non-empty; it picks the Update or Enable title and
    /// the Manage or Create permission.
    /// </summary>
    private bool editing;

    /// <summary>
    /// Working selection that AddGroup and RemoveGroup edit and that the Submit button passes to
    /// SubmitEventCallback as is.
    /// </summary>
    private IList<GroupViewModel> groups = new List<GroupViewModel>();
    /// <summary>
    /// Bound value of the select; AddGroup resets it to empty after each pick so the placeholder
    /// option shows again and the next choice raises another change.
    /// </summary>
    private string groupString = string.Empty;

    /// <summary>
    /// Keeps the spinner in place of the form until OnInitializedAsync has loaded the groups and
    /// built editContext, which the form needs.
    /// </summary>
    private bool isInitializing = true;

    [Parameter]
    public EventCallback<IList<GroupViewModel>> SubmitEventCallback { get; set; }

    [Parameter]
    public EventCallback DiscardEventCallback { get; set; }

    /// <summary>
    /// Groups of an existing API access when updating; only their Ids are read, and a null or empty
    /// list means a new access is being enabled.
    /// </summary>
    [Parameter]
    public IList<GroupViewModel> Groups { get; set; }

    [Inject]
    private NavigationManager navigationManager { get; set; }

    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; }

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }

    [Inject]
    private IApiAccessesService apiAccessesService { get; set; }

    [Inject]
    private IUsersService usersService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal d-block");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "modal-dialog modal-dialog-centered grid-center w-650px");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-content mb-7 mb-xl-10");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-header");
        builder.OpenElement(8, "h3");
        builder.AddAttribute(9, "class", "modal-title");
        builder.AddContent(10, editing ? localizer["UpdateApiAccess"].Value : localizer["EnableApiAccess"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n                ");
        builder.OpenComponent<ButtonWithConfirmationDialog>(12);
        builder.AddComponentParameter(13, "ButtonCss", "btn btn-icon btn-sm btn-active-light-primary ms-2");
        builder.AddComponentParameter(14, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
        // Confirming the header close button runs DiscardChanges, the same action as the footer
        // Discard button.
        builder.AddComponentParameter(15, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardChanges));
        builder.AddComponentParameter(16, "IconType", IconType.None);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<CloseButton>(18);
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(19, "\n            ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "modal-body p-9");
        if (isInitializing)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "d-flex justify-content-center");
            builder.OpenComponent<LoadingSpinner>(24);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<EditForm>(25);
            builder.AddComponentParameter(26, "EditContext", editContext);
            builder.AddAttribute(27, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenElement(28, "div");
                form.AddAttribute(29, "class", "me-n7 pe-7");
                form.OpenElement(30, "div");
                form.AddAttribute(31, "class", "row");
                form.OpenElement(32, "div");
                form.AddAttribute(33, "class", "fv-row fv-plugins-icon-container");

                form.OpenElement(34, "label");
                form.AddAttribute(35, "class", "form-label required fw-bold fs-6");
                form.AddContent(36, localizer["Groups"].Value);
                form.CloseElement();

                if (availableGroups != null && availableGroups.Count > 0)
                {
                    // Offers only groups not yet picked; because groups holds the same instances
                    // taken from availableGroups, Except removes them, e.g. available {A, B, C}
                    // with A picked leaves B and C as options.
                    IList<GroupViewModel> groupsList = availableGroups.Except(groups).ToList();

                    // Once every available group is picked this list is empty and the select is
                    // left out entirely.
                    if (groupsList != null && groupsList.Count > 0)
                    {
                        form.OpenComponent<InputSelect<string>>(37);
                        form.AddComponentParameter(38, "Value", groupString);
                        form.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, AddGroup));
                        form.AddComponentParameter(40, "ValueExpression", (Expression<Func<string>>)(() => groupString));
                        form.AddComponentParameter(41, "class", "form-select mb-1");
                        form.AddAttribute(42, "ChildContent", (RenderFragment)(options =>
                        {
                            options.OpenElement(43, "option");
                            // The placeholder option has an empty value so it acts as a prompt
                            // rather than as a group.
                            options.AddAttribute(44, "value");
                            options.AddAttribute(45, "class", "text-muted");
                            options.AddContent(46, localizer["AddGroup"].Value);
                            options.CloseElement();

                            foreach (var i in groupsList)
                            {
                                options.OpenElement(47, "option");
                                options.AddAttribute(48, "value", i.Id);
                                options.AddContent(49, i.Name);
                                options.CloseElement();
                            }
                        }));
                        form.CloseComponent();
                    }
                }

                // Each picked group shows as a tag whose remove button calls RemoveGroup with that
                // group's Id.
                if (groups.Count > 0)
                {
                    form.OpenElement(50, "tags");
                    form.AddAttribute(51, "class", "tagify form-control border-0 pt-0 ps-0");
                    foreach (var group in groups)
                    {
                        form.OpenElement(52, "tag");
                        form.AddAttribute(53, "class", "tagify__tag");
                        form.OpenElement(54, "x");
                        form.AddAttribute(55, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveGroup(group.Id)));
                        form.AddAttribute(56, "class", "tagify__tag__removeBtn");
                        form.CloseElement();
                        form.AddMarkupContent(57, "\n                                                    ");
                        form.OpenElement(58, "div");
                        form.OpenElement(59, "span");
                        form.AddAttribute(60, "class", "tagify__tag-text");
                        form.AddContent(61, group.Name);
                        form.CloseElement();
                        form.CloseElement();
                        form.CloseElement();
                    }
                    form.CloseElement();
                }

                form.CloseElement();
                form.CloseElement();
                form.CloseElement();
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.AddMarkupContent(62, "\n            ");

        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "model-footer card-footer d-flex justify-content-center py-6 px-9");
        builder.OpenComponent<ButtonWithConfirmationDialog>(65);
        builder.AddComponentParameter(66, "ButtonCss", "btn btn-light me-2");
        builder.AddComponentParameter(67, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
        builder.AddComponentParameter(68, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardChanges));
        builder.AddComponentParameter(69, "IconType", IconType.None);
        builder.AddAttribute(70, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(71, localizer["Discard"].Value);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(72, "\n                ");
        builder.OpenElement(73, "button");
        builder.AddAttribute(74, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => SubmitEventCallback.InvokeAsync(groups)));
        builder.AddAttribute(75, "class", "btn btn-primary fw-bolder py-4 px-9");
        // Submit stays disabled until at least one group is picked, so this button never hands the
        // parent an empty list.
        builder.AddAttribute(76, "disabled", groups.Count < 1);
        builder.OpenElement(77, "span");
        builder.AddAttribute(78, "class", "indicator-label");
        builder.AddContent(79, localizer["Submit"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The pattern match covers both null and empty; e.g. Groups with two items makes editing
        // true.
        editing = Groups is { Count: > 0 };

        var userPermissions = await claimsTokenService.GetPermissions();

        // Update mode needs ApiAccess.Manage and create mode needs ApiAccess.Create; a user
        // without it is sent to /Forbidden.
        if (editing)
        {
            if (!userPermissions.Contains("ApiAccess.Manage"))
                navigationManager.NavigateTo("/Forbidden");
        }
        else
        {
            if (!userPermissions.Contains("ApiAccess.Create"))
                navigationManager.NavigateTo("/Forbidden");
        }

        availableGroups = await usersService.GetGroups(ComponentCancellationToken);

        // In update mode the working list takes the matching instances from availableGroups, not
        // the parameter objects, so Except and Remove find them later; Ids missing from
        // availableGroups are dropped, e.g. Groups {A, B} against available {A, C} gives {A}.
        if (editing)
            groups = availableGroups
                .Where(x =>
                    Groups.Select(e => e.Id)
                        .Contains(x.Id)).ToList();

        editContext = new EditContext(groups);

        // Clearing this lets the next render show the form instead of the spinner.
        isInitializing = false;
    }

    /// <summary>
    /// Empties the working list before notifying the parent, so a render after discarding shows no
    /// picked groups.
    /// </summary>
    public async Task DiscardChanges()
    {
        groups = new List<GroupViewModel>();

        await DiscardEventCallback.InvokeAsync();
    }

    /// <summary>
    /// Runs when the select changes: resets the bound value, parses the chosen Id and appends the
    /// matching group from availableGroups; an Id with no match adds nothing.
    /// </summary>
    private void AddGroup(string groupId)
    {
        groupString = string.Empty;

        var group = availableGroups
            .Where(x => x.Id.Equals(Guid.Parse(groupId))).FirstOrDefault();

        if (group != null) groups.Add(group);
    }

    /// <summary>
    /// Finds the group by Id in availableGroups and removes that same instance from the working
    /// list; an unknown Id leaves the list unchanged.
    /// </summary>
    private void RemoveGroup(Guid groupId)
    {
        var group = availableGroups
            .Where(x => x.Id.Equals(groupId)).FirstOrDefault();

        if (group != null) groups.Remove(group);
    }
}
