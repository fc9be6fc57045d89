/*
 * Renders and drives a page that links one provider instance to one reseller. It is reached
 * through a route carrying both ids as GUID strings. OnInitializedAsync first checks the user's
 * role and permission, then parses the route ids, then loads the provider instance and the
 * reseller; only when an instance is found does it clear isInitializing so the real content
 * replaces the spinner. BuildRenderTree picks a provider-specific form component and captures it
 * in componentRef, which binds back to providerReseller. Submit asks that form to validate itself,
 * posts providerReseller through resellersService, and reports the outcome through the error or
 * success modal.
 */
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Diagnostics.CodeAnalysis;
using BaseRazorClassLibrary.Interfaces;
using Generic.RazorClassLibrary.Partials.Resellers;
using Spa.ViewModels.Providers;
using Spa.Services;
using Microsoft.RazorClassLibrary.Partials.Resellers;


namespace Spa.Pages.Resellers;

/// <summary>
/// The markup is written by hand in BuildRenderTree rather than in a .razor template, and
/// ComponentCancellationToken from the base class is handed to every service call.
/// </summary>
[SuppressMessage("Usage", "BL0007:Component parameters should be auto properties", Justification = "Prevent unnecesary rendering.")]
[Layout(typeof(PrivateLayout))]
[Route("/Resellers/{ResellerId}/AddProviderInstance/{ProviderInstanceId}")]
public class AddProviderInstance : ComponentWithCancellationToken
{
    /// <summary>
    /// Gives localized UI text; its indexer returns a LocalizedString, which is read through .Value
    /// or assigned straight to a string field by implicit conversion.
    /// </summary>
    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; } = default!;
    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; } = default!;
    [Inject]
    private NavigationManager navigationManager { get; set; } = default!;
    [Inject]
    private IValidationsService validationsService { get; set; } = default!;
    [Inject]
    private IProvidersService providersService { get; set; } = default!;
    [Inject]
    private IResellersService resellersService { get; set; } = default!;

    /// <summary>
    /// Raw route segment; it is parsed into resellerIdGuid by SetupGuids and reused unparsed in the
    /// breadcrumb link and in NavigateToResellerDetails.
    /// </summary>
    [Parameter]
    public string ResellerId { get; set; } = default!;
    [Parameter]
    public string ProviderInstanceId { get; set; } = default!;


    /// <summary>
    /// Stays null unless both route ids parse, so OnInitializedAsync uses it as the signal that
    /// SetupGuids succeeded.
    /// </summary>
    private Guid? resellerIdGuid { get; set; } = default!;
    private Guid providerInstanceIdGuid { get; set; } = default!;
    private ResellerViewModel reseller = default!;
    /// <summary>
    /// Model that the child form edits; it is created in SetupModels with the instance id and
    /// replaced each time the form raises ProviderResellerChanged.
    /// </summary>
    private ProviderReseller providerReseller = default!;
    private ProviderInstanceViewModel providerInstance = default!;
    /// <summary>
    /// Offer types of the instance sorted by name, filled once in SetupModels and passed only to
    /// the Microsoft form.
    /// </summary>
    private List<OfferType> providerInstanceOfferTypes = new();

    /// <summary>
    /// True until SetupModels yields a provider instance; while true the page shows a spinner and
    /// the breadcrumb stays empty.
    /// </summary>
    private bool isInitializing = true;
    private bool isSubmitting = false;

    /// <summary>
    /// Any non-empty value keeps the Submit button disabled.
    /// </summary>
    private string errorMessage = string.Empty;
    private bool showModalErrorMessage = false;
    private string modalErrorMessage = string.Empty;
    private string? modalCorrelationId = string.Empty;
    private bool showModalSuccessMessage = false;
    private string modalSuccessMessage = string.Empty;

    /// <summary>
    /// Set by reference capture to whichever form component was rendered; Submit calls IsFormValid
    /// on it.
    /// </summary>
    private IProviderReseller componentRef = default!;

    /// <summary>
    /// Sequence numbers are fixed literals per source position because Blazor diffs render trees by
    /// them, so inserting a new element needs new unused numbers rather than renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Subheader>(0);
        builder.AddComponentParameter(1, "Title", localizer["AddProvider"].Value);
        // The breadcrumb fragment reads reseller through a null-conditional because it can render
        // after initialization even when the reseller lookup returned null.
        builder.AddAttribute(2, "BreadCrumb", (RenderFragment)(breadCrumb =>
        {
            if (!isInitializing)
            {
                breadCrumb.OpenElement(3, "ul");
                breadCrumb.AddAttribute(4, "class", "breadcrumb breadcrumb-custom text-muted fs-7 fw-bold");
                breadCrumb.OpenElement(5, "li");
                breadCrumb.AddAttribute(6, "class", "breadcrumb-item text-muted");
                breadCrumb.OpenElement(7, "a");
                breadCrumb.AddAttribute(8, "href", "/Resellers");
                breadCrumb.AddAttribute(9, "class", "text-muted text-hover-primary");
                breadCrumb.AddContent(10, localizer["Resellers"].Value);
                breadCrumb.CloseElement();
                breadCrumb.CloseElement();
                breadCrumb.AddMarkupContent(11, "\n                ");
                breadCrumb.OpenElement(12, "li");
                breadCrumb.AddAttribute(13, "class", "breadcrumb-item text-muted");
                breadCrumb.OpenElement(14, "a");
                breadCrumb.AddAttribute(15, "href", $"/Resellers/{ResellerId}");
                breadCrumb.AddAttribute(16, "class", "text-muted text-hover-primary");
                breadCrumb.AddContent(17, reseller?.CompanyName);
                breadCrumb.CloseElement();
                breadCrumb.CloseElement();
                breadCrumb.AddMarkupContent(18, "\n                ");
                breadCrumb.OpenElement(19, "li");
                breadCrumb.AddAttribute(20, "class", "breadcrumb-item text-dark");
                breadCrumb.AddContent(21, localizer["AddProvider"].Value);
                breadCrumb.CloseElement();
                breadCrumb.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(22, "\n\n");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "id", "kt_app_content");
        builder.AddAttribute(25, "class", "app-content flex-column-fluid");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "id", "kt_app_content_container");
        builder.AddAttribute(28, "class", "app-container container-xxl");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "card");

        if (isInitializing)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "d-flex justify-content-center p-10");
            builder.OpenComponent<LoadingSpinner>(33);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "card-header border-0 pt-5 align-items-center");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "card-title m-0");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "symbol symbol-35px me-6");
            builder.OpenElement(40, "img");
            // Header shows the instance's provider image, alias and provider name;
            // providerInstance is non-null here because isInitializing is cleared only after it
            // was found.
            builder.AddAttribute(41, "src", providerInstance.Provider.ImageUrl);
            builder.AddAttribute(42, "alt", "image");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(43, "\n                        ");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "d-flex flex-column");
            builder.OpenElement(46, "h3");
            builder.AddAttribute(47, "class", "fs-4 fw-bolder card-label");
            builder.AddContent(48, providerInstance.Alias);
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n                            ");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "fs-7 text-gray-400");
            builder.AddContent(52, providerInstance.Provider.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "card-body p-9 pt-4");
            // The form component is chosen by a case-sensitive comparison of the provider name;
            // any other name renders an empty card body and leaves componentRef unassigned.
            if (providerInstance.Provider.Name.Equals("Microsoft"))
            {
                builder.OpenComponent<MicrosoftCreateReseller>(55);
                // The Microsoft form also gets the instance's provider id as TenantId and the list
                // sorted once in SetupModels.
                builder.AddComponentParameter(56, "ProviderInstanceData", providerInstance.ProviderData);
                builder.AddComponentParameter(57, "TenantId", providerInstance.InstanceProviderId);
                builder.AddComponentParameter(58, "SupportedOfferTypes", providerInstanceOfferTypes);
                builder.AddComponentParameter(59, "ProviderReseller", providerReseller);
                // Two-way binding: the child pushes each edit of the model back into
                // providerReseller, which Submit later sends.
                builder.AddComponentParameter(60, "ProviderResellerChanged",
                    EventCallback.Factory.Create<ProviderReseller>(this, value => providerReseller = value));
                builder.AddComponentReferenceCapture(61, value => componentRef = (MicrosoftCreateReseller)value);
                builder.CloseComponent();
            }
            else if (providerInstance.Provider.Name.Equals("Generic"))
            {
                builder.OpenComponent<GenericCreateReseller>(62);
                builder.AddComponentParameter(63, "ProviderInstanceData", providerInstance.ProviderData);
                // The generic form gets a freshly sorted copy of the offer types on every render
                // instead of the cached list.
                builder.AddComponentParameter(64, "SupportedOfferTypes", providerInstance.OfferTypes.OrderBy(x => x.Name).ToList());
                builder.AddComponentParameter(65, "ProviderReseller", providerReseller);
                builder.AddComponentParameter(66, "ProviderResellerChanged",
                    EventCallback.Factory.Create<ProviderReseller>(this, value => providerReseller = value));
                builder.AddComponentReferenceCapture(67, value => componentRef = (GenericCreateReseller)value);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "card-footer border-0 d-flex justify-content-end py-6 px-9");
            builder.OpenComponent<ButtonWithConfirmationDialog>(70);
            builder.AddComponentParameter(71, "ButtonCss", "btn btn-light me-2");
            builder.AddComponentParameter(72, "ConfirmationMessage", localizer["AreYouSureYouWantToCancel"].Value);
            // Cancel only leaves the page after the user confirms in the dialog.
            builder.AddComponentParameter(73, "ConfirmationYesAction", EventCallback.Factory.Create(this, () => NavigateToResellerDetails()));
            builder.AddComponentParameter(74, "IconType", default(IconType));
            builder.AddAttribute(75, "ChildContent", (RenderFragment)(content => content.AddContent(76, localizer["Cancel"].Value)));
            builder.CloseComponent();
            builder.AddMarkupContent(77, "\n\n                    ");

            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "type", "button");
            builder.AddAttribute(80, "class", "btn btn-primary fw-bolder py-4 px-9");
            // Blocks double submission while a request is in flight.
            builder.AddAttribute(81, "disabled", isSubmitting || !string.IsNullOrEmpty(errorMessage));
            builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            builder.OpenElement(83, "span");
            // The label and the progress span toggle opposite d-none classes, so exactly one
            // shows: the label when idle, text plus spinner while submitting.
            builder.AddAttribute(84, "class", "indicator-label " + (isSubmitting ? "d-none" : string.Empty));
            builder.AddContent(85, localizer["Submit"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(86, "\n                        ");
            builder.OpenElement(87, "span");
            builder.AddAttribute(88, "class", "indicator-progress " + (isSubmitting ? "d-flex" : "d-none"));
            builder.AddContent(89, localizer["Submitting"].Value);
            builder.AddMarkupContent(90, "\n                            ");
            builder.OpenComponent<SmallSpinner>(91);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(92, "\n\n\n");

        // The modals sit outside the card so they can show in either state; closing the error
        // modal only hides it.
        builder.OpenComponent<ErrorModal>(93);
        builder.AddComponentParameter(94, "Message", modalErrorMessage);
        builder.AddComponentParameter(95, "CorrelationId", modalCorrelationId);
        builder.AddComponentParameter(96, "Show", showModalErrorMessage);
        builder.AddComponentParameter(97, "OnClosed", EventCallback.Factory.Create(this, () => { showModalErrorMessage = false; }));
        builder.CloseComponent();
        builder.AddMarkupContent(98, "\n");

        builder.OpenComponent<SuccessModal>(99);
        builder.AddComponentParameter(100, "Message", modalSuccessMessage);
        builder.AddComponentParameter(101, "Show", showModalSuccessMessage);
        // Closing the success modal also returns to the reseller details page.
        builder.AddComponentParameter(102, "OnClosed", EventCallback.Factory.Create(this, () =>
        {
            showModalSuccessMessage = false;
            NavigateToResellerDetails();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Permission checks redirect on failure but do not stop the steps that follow.
        await ValidateUserPermissions();
        SetupGuids();
        // Null means a route id failed to parse and a redirect to PageNotFound was already issued,
        // so the spinner is left in place.
        if (this.resellerIdGuid == null)
        {
            return;
        }
        await SetupModels();
        // SetupModels stores the instance before its null check, so a missing instance is seen
        // here and the page stays in its loading state.
        if (this.providerInstance == null)
        {
            return;
        }
        this.isInitializing = false;
    }
    /// <summary>
    /// Requires the CSP role and then the Reseller.Manage permission, redirecting to /Forbidden
    /// without forcing a reload or replacing history when either is absent.
    /// </summary>
    private async Task ValidateUserPermissions()
    {
        var role = await claimsTokenService.GetUserRole();
        if (!role.Equals(UserRole.CSP.Name))
        {
            this.navigationManager.NavigateTo("/Forbidden", false, false);
            return;
        }

        var permissions = await claimsTokenService.GetPermissions();
        if (!permissions.Contains("Reseller.Manage"))
        {
            this.navigationManager.NavigateTo("/Forbidden", false, false);
            return;
        }
    }

    /// <summary>
    /// Both ids must parse before either field is written, so a bad provider instance id also
    /// leaves resellerIdGuid null; for example a ProviderInstanceId of "abc" redirects to
    /// PageNotFound and sets nothing.
    /// </summary>
    private void SetupGuids()
    {
        // The out variables shadow the properties of the same names and are copied into them only
        // at the end.
        if (ProviderInstanceId == null || !Guid.TryParse(this.ProviderInstanceId, out Guid providerInstanceIdGuid))
        {
            this.navigationManager.NavigateTo("/PageNotFound", false, false);
            return;
        }

        if (ResellerId == null || !Guid.TryParse(this.ResellerId, out Guid resellerIdGuid))
        {
            this.navigationManager.NavigateTo("/PageNotFound", false, false);
            return;
        }

        this.providerInstanceIdGuid = providerInstanceIdGuid;
        this.resellerIdGuid = resellerIdGuid;
        return;
    }
    /// <summary>
    /// Loads the instance and then the reseller; each missing one redirects to PageNotFound, and a
    /// reseller already linked to this instance goes back to its details page instead of getting a
    /// duplicate link.
    /// </summary>
    private async Task SetupModels()
    {
        var instance = await this.providersService.GetProviderInstanceById(this.providerInstanceIdGuid, ComponentCancellationToken);
        this.providerInstance = instance;
        if (instance == null)
        {
            this.navigationManager.NavigateTo("/PageNotFound", false, false);
            return;
        }

        // resellerIdGuid has a value here because OnInitializedAsync returns before calling this
        // method when it is null.
        var res = await this.resellersService.GetResellerById(this.resellerIdGuid!.Value, ComponentCancellationToken);
        this.reseller = res;
        if (res == null)
        {
            this.navigationManager.NavigateTo("/PageNotFound", false, false);
            return;
        }

        // ProviderResellers may be null for a reseller with no links, which counts as not yet
        // linked.
        if (res.ProviderResellers != null &&
            res.ProviderResellers.Any(pr => pr.ProviderInstanceId.Equals(this.providerInstanceIdGuid)))
        {
            this.NavigateToResellerDetails();
            return;
        }

        // These two assignments are reached only on the success path, so providerReseller stays
        // unset after any redirect above.
        this.providerInstanceOfferTypes = instance.OfferTypes.OrderBy(x => x.Name).ToList();
        this.providerReseller = new ProviderReseller(instance.Id);
    }

    private void NavigateToResellerDetails()
    {
        // Builds the path from the raw ResellerId string, not from the parsed GUID.
        this.navigationManager.NavigateTo("/Resellers/" + ResellerId, false, false);
    }
    /// <summary>
    /// Setting isSubmitting first means the re-render at the first await already shows the disabled
    /// button and spinner.
    /// </summary>
    private async Task Submit()
    {
        this.isSubmitting = true;

        // Form validation
        if (!await componentRef.IsFormValid())
        {
            this.isSubmitting = false;
            modalErrorMessage = localizer["InvalidFormMessage"];
            showModalErrorMessage = true;
            return;
        }

        // The result exposes Content and IsSuccessStatusCode like an HTTP response; a null result
        // or null Content shows no modal and only re-enables the button.
        var providerInstanceResult = await this.resellersService.AddProviderInstance(resellerIdGuid!.Value, providerReseller, base.ComponentCancellationToken);

        if (providerInstanceResult != null && providerInstanceResult.Content != null)
        {
            if (providerInstanceResult.IsSuccessStatusCode)
            {
                modalSuccessMessage = localizer["ProviderAdditionSubmittedSuccessfully"];
                showModalSuccessMessage = true;
            }
            else
            {
                // The error body is parsed into a description and a correlation id, both shown in
                // the error modal so the failure can be traced.
                var apiResponse = await ErrorResponseViewModel.ReadFromAsync(providerInstanceResult);
                this.modalErrorMessage = apiResponse.Description;
                this.modalCorrelationId = apiResponse?.CorrelationId;
                showModalErrorMessage = true;
            }
        }

        // Reached on both success and failure paths so the button becomes usable again.
        this.isSubmitting = false;
    }
}
