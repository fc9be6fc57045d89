/*
 * Renders a settings card where a user with view or manage permission sees the portal's default
 * currency and, with manage permission, changes it. OnInitializedAsync reads permissions, role and
 * context id from the claims service, loads the stored defaults and the provider instances'
 * billing currencies, and narrows a currency mapping to those currencies. The loaded model is kept
 * as a baseline while a copy is bound to the form through an EditContext; saving copies the edited
 * model into the baseline, and discarding copies the baseline back. Each time the bound model is
 * replaced, a fresh EditContext is built so its modified state, which drives the Discard button,
 * starts clean.
 */
using System.Linq.Expressions;
using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Spa.ViewModels.Providers;

namespace Spa.Pages.Settings.Partials.PortalSettings;

[Layout(typeof(PrivateLayout))]
public class PortalDefaults : ComponentWithCancellationToken
{
    [Inject] private IClaimsTokenService claimsTokenService { get; set; } = null!;
    [Inject] private IPortalAdministrationService portalAdministrationService { get; set; } = null!;
    [Inject] private IProviderInstancesService providerInstancesService { get; set; } = null!;
    [Inject] private NavigationManager navigationManager { get; set; } = null!;
    [Inject] private IStringLocalizer<Resources> localizer { get; set; } = null!;

    /// <summary>
    /// Baseline from the last load or successful save; it is never bound to the form, so edits
    /// cannot change it and Discard can restore from it.
    /// </summary>
    private PortalDefaultsViewModel initialPortalDefaultViewModel = new();
    /// <summary>
    /// Working copy bound to the currency select; it is replaced, not mutated, on discard and on
    /// load.
    /// </summary>
    public PortalDefaultsViewModel portalDefaultViewModel = new();
    /// <summary>
    /// Placeholder context over a throwaway model so the field is never null; the form is not
    /// rendered until OnInitializedAsync replaces it.
    /// </summary>
    private EditContext editContext = new(new PortalDefaultsViewModel());
    /// <summary>
    /// Stays true until OnInitializedAsync ends; while true and a permission flag is set, a spinner
    /// is shown in place of the form.
    /// </summary>
    private bool isInitializing = true;
    private bool isSubmitting;
    public bool CanViewPortalDefaultsSettings { get; set; }
    public bool CanEditPortalDefaultsSettings { get; set; }
    private bool showErrorMessage;
    private bool showSuccessMessage;
    /// <summary>
    /// Each pair's Key is used as the option value and shown first, with its Value in parentheses,
    /// so a pair (K, V) renders as "K (V)".
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> availableCurrencies = new List<KeyValuePair<string, string>>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Both flags are false until OnInitializedAsync sets them, so the render Blazor makes at
        // that method's first await is empty, and a user without either permission never sees
        // anything, modals included.
        if (CanEditPortalDefaultsSettings || CanViewPortalDefaultsSettings)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card card-flush mb-6 mb-xl-9");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header align-items-center py-5 gap-2 gap-md-5");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card-title flex-column mb-0");
            builder.OpenElement(8, "h3");
            builder.AddContent(9, localizer["PortalDefaults"]);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n                ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "text-muted fs-7 fw-normal");
            builder.AddContent(13, localizer["PortalDefaultsDescription"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (isInitializing)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "d-flex justify-content-center pt-10 mb-10");
                builder.OpenComponent<LoadingSpinner>(16);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // The form is given the explicit EditContext rather than a model, and OnSubmit
                // fires without waiting on validation.
                builder.OpenComponent<EditForm>(17);
                builder.AddComponentParameter(18, "EditContext", editContext);
                builder.AddComponentParameter(19, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, SavePortalDefaultSettings));
                // The context argument is not used; the markup reads the editContext field
                // directly.
                builder.AddAttribute(20, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenElement(21, "div");
                    formBuilder.AddAttribute(22, "class", "card-body pt-0 pb-5");
                    formBuilder.AddMarkupContent(23, "<div class=\"separator separator-dashed mb-7\"></div>\n                        ");

                    formBuilder.OpenElement(24, "div");
                    formBuilder.AddAttribute(25, "class", "fv-row row mb-8");
                    formBuilder.OpenElement(26, "div");
                    formBuilder.AddAttribute(27, "class", "col-md-3");
                    formBuilder.OpenElement(28, "label");
                    formBuilder.AddAttribute(29, "class", "fs-6 fw-bold mt-2");
                    formBuilder.AddContent(30, localizer["DefaultCurrency"]);
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(31, "\n                                ");
                    formBuilder.OpenElement(32, "div");
                    formBuilder.AddAttribute(33, "class", "text-muted fs-7");
                    formBuilder.AddContent(34, localizer["DefaultCurrencyDescription"]);
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(35, "\n                            ");

                    formBuilder.OpenElement(36, "div");
                    formBuilder.AddAttribute(37, "class", "col-md-3    ");
                    // Value, ValueChanged and ValueExpression are set by hand; the expression lets
                    // the input report its field to the EditContext, which marks it modified and
                    // so enables Discard.
                    formBuilder.OpenComponent<InputSelect<string>>(38);
                    formBuilder.AddAttribute(39, "class", "form-select mt-2");
                    // View-only users get a disabled select but still see the current value.
                    formBuilder.AddAttribute(40, "disabled", !CanEditPortalDefaultsSettings);
                    formBuilder.AddComponentParameter(41, "Value", portalDefaultViewModel.DefaultCurrency);
                    formBuilder.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => portalDefaultViewModel.DefaultCurrency = value));
                    formBuilder.AddComponentParameter(43, "ValueExpression", (Expression<Func<string>>)(() => portalDefaultViewModel.DefaultCurrency));
                    formBuilder.AddComponentParameter(44, "ChildContent", (RenderFragment)(optionsBuilder =>
                    {
                        // Empty-value placeholder, preselected and unselectable, shown when
                        // DefaultCurrency matches none of the listed keys.
                        optionsBuilder.OpenElement(45, "option");
                        optionsBuilder.AddAttribute(46, "value");
                        optionsBuilder.AddAttribute(47, "selected");
                        optionsBuilder.AddAttribute(48, "disabled");
                        optionsBuilder.AddAttribute(49, "class", "text-muted");
                        optionsBuilder.AddContent(50, localizer["InputSelectDefaultCurrency"]);
                        optionsBuilder.CloseElement();

                        foreach (var currency in availableCurrencies)
                        {
                            optionsBuilder.OpenElement(51, "option");
                            optionsBuilder.AddAttribute(52, "value", currency.Key);
                            // The null-conditional keeps this comparison from throwing; a missing
                            // model simply selects nothing here.
                            optionsBuilder.AddAttribute(53, "selected", portalDefaultViewModel?.DefaultCurrency == currency.Key);
                            optionsBuilder.AddAttribute(54, "class", "text-muted");
                            optionsBuilder.AddContent(55, currency.Key);
                            optionsBuilder.AddContent(56, " (");
                            optionsBuilder.AddContent(57, currency.Value);
                            optionsBuilder.AddContent(58, ")");
                            optionsBuilder.CloseElement();
                        }
                    }));
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();

                    formBuilder.AddMarkupContent(59, "\n                        <div class=\"separator separator-dashed mb-7\"></div>");

                    // Discard and Save render only for manage permission, so view-only users
                    // cannot submit.
                    if (CanEditPortalDefaultsSettings)
                    {
                        formBuilder.OpenElement(60, "div");
                        formBuilder.AddAttribute(61, "class", "d-flex justify-content-end ");

                        formBuilder.OpenComponent<ButtonWithConfirmationDialog>(62);
                        formBuilder.AddComponentParameter(63, "ButtonCss", "btn btn-light btn-active-light-primary me-3");
                        // IsModified reflects change notifications, not values, so picking a
                        // currency and then picking the original again still leaves Discard
                        // enabled.
                        formBuilder.AddComponentParameter(64, "ButtonDisabled", isSubmitting || !HaveSettingsChanged());
                        formBuilder.AddComponentParameter(65, "ConfirmationMessage", (string)localizer["AreYouSureYouWantToDiscard"]);
                        // DiscardChanges runs only after the user confirms in the dialog.
                        formBuilder.AddComponentParameter(66, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardChanges));
                        formBuilder.AddComponentParameter(67, "IconType", default(IconType));
                        formBuilder.AddAttribute(68, "ChildContent", (RenderFragment)(buttonBuilder =>
                        {
                            buttonBuilder.AddContent(69, localizer["Discard"]);
                        }));
                        formBuilder.CloseComponent();
                        formBuilder.AddMarkupContent(70, "\n                                ");

                        // This submit button triggers the EditForm's OnSubmit; it is not disabled,
                        // and isSubmitting only switches its label to the saving text and spinner.
                        formBuilder.OpenElement(71, "button");
                        formBuilder.AddAttribute(72, "type", "submit");
                        formBuilder.AddAttribute(73, "class", "btn btn-primary");
                        formBuilder.AddAttribute(74, "id", "kt_project_settings_submit");
                        if (isSubmitting)
                        {
                            formBuilder.AddContent(75, localizer["Saving"] + "...");
                            formBuilder.AddContent(76, "  ");
                            formBuilder.OpenComponent<SmallSpinner>(77);
                            formBuilder.CloseComponent();
                        }
                        else
                        {
                            formBuilder.AddContent(78, localizer["SaveChanges"]);
                        }
                        formBuilder.CloseElement();
                        formBuilder.CloseElement();
                    }

                    formBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(79, "\n");

            builder.OpenComponent<ErrorModal>(80);
            builder.AddComponentParameter(81, "Show", showErrorMessage);
            builder.AddComponentParameter(82, "Message", (string)localizer["ErrorEditingPortalDefaults"]);
            // Resetting the flag on close lets the same modal show again on the next failure.
            builder.AddComponentParameter(83, "OnClosed", EventCallback.Factory.Create(this, () => showErrorMessage = false));
            builder.CloseComponent();
            builder.AddMarkupContent(84, "\n");

            builder.OpenComponent<SuccessModal>(85);
            builder.AddComponentParameter(86, "Show", showSuccessMessage);
            builder.AddComponentParameter(87, "Message", (string)localizer["SuccessEditingPortalDefaults"]);
            builder.AddComponentParameter(88, "OnClosed", EventCallback.Factory.Create(this, () => showSuccessMessage = false));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Loads permissions and data, then binds a copy of the stored defaults to a new EditContext
    /// and ends the loading state.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var permissions = await claimsTokenService.GetPermissions();
        var role = await claimsTokenService.GetUserRole();
        var userContextId = await claimsTokenService.GetUserContextId();

        CanViewPortalDefaultsSettings = permissions.Contains("PortalDefaults.View");
        CanEditPortalDefaultsSettings = permissions.Contains("PortalDefaults.Manage");
        if (CanEditPortalDefaultsSettings || CanViewPortalDefaultsSettings)
        {
            // A failed check only starts navigation and does not stop this method, so the loading
            // below still runs.
            ValidateIfUserIsAuthorized(permissions, role, userContextId);
            initialPortalDefaultViewModel = await portalAdministrationService.GetPortalDefaultsSettings(ComponentCancellationToken);
            var instancesBillingCurrencies = await providerInstancesService.GetProviderInstancesBillingCurrencies(ComponentCancellationToken);

            // Where is deferred, so the filter runs again each time the options are enumerated
            // during rendering.
            availableCurrencies = CultureConstants.CurrencyMapping.Where(x => instancesBillingCurrencies.BillingCurrencies.Contains(x.Key));
        }


        // Without either permission the baseline is still the empty default and is copied anyway;
        // if the service returns null, the working copy keeps its initial empty model.
        if (initialPortalDefaultViewModel != null)
        {
            portalDefaultViewModel = new PortalDefaultsViewModel(initialPortalDefaultViewModel);
        }

        editContext = new EditContext(portalDefaultViewModel);
        isInitializing = false;
    }

    /// <summary>
    /// Sends the working copy to the portal administration service and reports success or failure
    /// through the modals.
    /// </summary>
    private async Task SavePortalDefaultSettings()
    {
        // Set before the await so the render Blazor makes while the handler is pending shows the
        // saving label.
        isSubmitting = true;

        var response = await portalAdministrationService.UpdatePortalDefaultsSettings(portalDefaultViewModel, ComponentCancellationToken);

        // A null response or null Content is treated as a failure, the same as a non-success
        // status code.
        if (response != null && response.Content != null)
        {
            if (response.IsSuccessStatusCode)
            {
                showSuccessMessage = true;
                // The baseline takes a copy of the saved values so a later Discard restores them,
                // and the new EditContext clears the modified state, disabling Discard again.
                initialPortalDefaultViewModel = new PortalDefaultsViewModel(portalDefaultViewModel);
                editContext = new EditContext(portalDefaultViewModel);
                StateHasChanged();
            }
            else
            {
                showErrorMessage = true;
            }
        }
        else
        {
            showErrorMessage = true;
        }

        // Cleared on every path; the component re-renders once the handler's task completes.
        isSubmitting = false;
    }

    /// <summary>
    /// Reports whether any field has sent a change notification since the current EditContext was
    /// created.
    /// </summary>
    private bool HaveSettingsChanged()
    {
        return editContext.IsModified();
    }

    /// <summary>
    /// Restores from a fresh copy so the baseline stays untouched by later edits, and rebuilds the
    /// EditContext so nothing counts as modified.
    /// </summary>
    private Task DiscardChanges()
    {
        portalDefaultViewModel = new PortalDefaultsViewModel(initialPortalDefaultViewModel);
        editContext = new EditContext(portalDefaultViewModel);
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends users lacking both portal-default permissions to the Forbidden page, and also
    /// resellers whose context id is missing or an empty Guid; role must be non-null, since Equals
    /// is called on it.
    /// </summary>
    private void ValidateIfUserIsAuthorized(HashSet<string> permissions, string role, Guid? userContextId)
    {
        if (!permissions.Contains("PortalDefaults.Manage")
        && !permissions.Contains("PortalDefaults.View"))
        {
            // NavigateTo does not end the caller, so the reseller check below still runs.
            navigationManager.NavigateTo("/Forbidden");
        }
        if (role.Equals(UserRole.Reseller.Name))
        {
            if (!userContextId.HasValue || userContextId.Value == Guid.Empty)
            {
                navigationManager.NavigateTo("/Forbidden");
            }
        }
    }
}
