/*
 * Shows one customer's account page: company details, an editable internal identifier, and one
 * card for each provider relationship, with buttons and modal dialogs gated by the user's
 * permissions and role. OnInitializedAsync loads permissions, role, the provider instances for the
 * customer's provider customers, and the first Microsoft instance; OnParametersSetAsync then loads
 * country validation rules once those exist. BuildRenderTree writes the markup by hand through a
 * RenderTreeBuilder and delegates each card to a Render helper. Button handlers only flip state
 * fields such as editAccountInfo, providerCustomerSync or removingCustomerRelationship, and the
 * next render opens the matching modal or child component. EditInternalIdentifier and SyncCustomer
 * call the customers service and report through the shared success and error modals.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BaseRazorClassLibrary.Enumerations;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using Spa.Services;
using Spa.Helpers;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.ViewModels.Customers;
using Spa.ViewModels.Providers;
using System;
using System.Linq.Expressions;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Services;

namespace Spa.Pages.Customers.Partials;

[Layout(typeof(PrivateLayout))]
public class Account : ComponentWithCancellationToken
{
    #region Injected Services

    [Inject]
    IClaimsTokenService claimsTokenService { get; set; }

    [Inject]
    NavigationManager navigationManager { get; set; }

    [Inject]
    IStringLocalizer<Resources> localizer { get; set; }

    [Inject]
    IValidationsService validationService { get; set; }

    [Inject]
    ICustomersService customersService { get; set; }

    [Inject]
    IProvidersService providersService { get; set; }
    #endregion


    /// <summary>
    /// Customer whose account is shown; it is both the EditContext model and the object the form
    /// edits in place, so a saved identifier is already on it.
    /// </summary>
    [Parameter]
    public CustomerViewModel Customer { get; set; }

    [Parameter]
    public string ResellerId { get; set; }

    /// <summary>
    /// Page hosting this component; it is refreshed after a successful identifier save or sync
    /// request so it re-renders with the changed Customer.
    /// </summary>
    [Parameter]
    public Base ParentPage { get; set; }

    /// <summary>
    /// Provider instances known for the page; OnInitializedAsync replaces null with an empty list
    /// and appends one instance per provider customer, and rendering looks instances up here by Id.
    /// </summary>
    [Parameter]
    public List<ProviderInstanceViewModel> providerInstances { get; set; }

    #region Variables
    /// <summary>
    /// Starts as an empty instance so the DefaultCulture check in OnParametersSetAsync sees it as
    /// not yet loaded; the same object is handed to AccountEditing and to MicrosoftCustomerAccount.
    /// </summary>
    public CountryRules CountryValidationRules = new();
    public CustomerViewModel CustomerToEdit;
    bool isLoading = true;
    /// <summary>
    /// True when any provider customer has a Margin; only then is the Edit button for the internal
    /// identifier offered.
    /// </summary>
    bool hasAssociationInCurrentContext;
    /// <summary>
    /// Switches the additional-information card between the read-only identifier and the edit form.
    /// </summary>
    bool editInternalId = false;
    public bool editAccountInfo = false;
    public bool isEditing = false;
    /// <summary>
    /// Set while the sync request is in flight; disables the confirm button and shows a spinner in
    /// its place.
    /// </summary>
    public bool requestingCustomerInfoSync = false;
    /// <summary>
    /// Instance chosen for a sync; a non-null value alone makes the confirmation modal render, and
    /// setting it to null closes it.
    /// </summary>
    public ProviderInstanceViewModel providerCustomerSync;
    /// <summary>
    /// Copy of the identifier taken when editing starts, restored on cancel because the input
    /// writes straight into Customer.
    /// </summary>
    string initialInternalId;
    public string successResponse = string.Empty;

    /// <summary>
    /// Built over Customer in OnInitializedAsync; the edit form and the custom validation share it
    /// with messageStore.
    /// </summary>
    EditContext EditContext { get; set; }
    ValidationMessageStore messageStore { get; set; }
    public ErrorResponseViewModel errorResponse = null;
    /// <summary>
    /// First instance whose provider is named Microsoft among all instances; its InstanceProviderId
    /// is used to fetch country rules and it is passed to AccountEditing. It stays null when none
    /// exist, which skips the rule fetch.
    /// </summary>
    ProviderInstanceViewModel firstMicrosoftInstance;

    public bool showSuccessMessage = false;
    public bool showErrorMessage = false;
    /// <summary>
    /// Permission names from the claims token; checked by exact string such as "Customer.View" and
    /// "Customer.Manage".
    /// </summary>
    HashSet<string> permissions;
    UserRole userRole;
    /// <summary>
    /// Computed once at initialization; controls both the Add provider button and whether
    /// AddProviderInstanceModal is rendered at all.
    /// </summary>
    bool canAddProviderInstanceToCustomer = false;
    bool showAddProviderInstanceModal = false;
    public bool ShowRetryCustomerCreation = false;
    /// <summary>
    /// Instance handed to RetryCustomerCreationOnProvider when ShowRetryCustomerCreation is set.
    /// </summary>
    ProviderInstanceViewModel providerInstanceForCustomerReCreationOnProvider;
    /// <summary>
    /// Must be assigned before removingCustomerRelationship is set, because the render reads its Id
    /// and Alias as soon as that flag is true.
    /// </summary>
    public ProviderInstanceViewModel RelationshipRemovalProviderInstance { get; set; }
    bool removingCustomerRelationship = false;
    #endregion

    /// <summary>
    /// Runs before the first real render: BuildRenderTree returns nothing while isLoading is true,
    /// so the page stays empty until every lookup below has finished.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        isLoading = true;

        // The permission set is loaded first because the view check and, later,
        // UserCanAddProviderInstanceToCustomer and HideComponent all read it.
        permissions = await claimsTokenService.GetPermissions();

        if (!permissions.Contains("Customer.View"))
        {
            navigationManager.NavigateTo("/Forbidden");
        }

        // The EditContext tracks Customer itself, so field names reported to OnFormUpdate are the
        // CustomerViewModel property names.
        EditContext = new EditContext(Customer);
        // Subscribing here means each field change clears that field's custom messages and, for
        // InternalIdentifier, revalidates it.
        EditContext.OnFieldChanged += OnFormUpdate;
        messageStore = new ValidationMessageStore(EditContext);

        // Null is replaced with an empty list so the Add calls below and the FirstOrDefault
        // lookups during rendering have a list to work on.
        providerInstances = providerInstances ?? [];

        if (Customer.ProviderCustomers != null)
        {
            foreach (var providerCustomer in Customer.ProviderCustomers.Values)
            {
                // One service call per provider customer, in sequence; each result is appended, so
                // an instance already in the parameter list can appear twice, and lookups then
                // take the first match.
                var instance = await providersService.GetProviderInstanceById(providerCustomer.ProviderInstanceId, ComponentCancellationToken);

                providerInstances.Add(instance);
            }

            // Example: two provider customers, one with a Margin and one without, gives true; with
            // none having a Margin it is false and the identifier stays read-only.
            hasAssociationInCurrentContext = Customer.ProviderCustomers.Values.Any(x => x.Margin != null);
        }

        var instances = await providersService.GetAllProviderInstances(ComponentCancellationToken);
        // The provider name must equal "Microsoft" exactly here, while the render helpers compare
        // against Providers.Microsoft ignoring case.
        firstMicrosoftInstance = instances?.FirstOrDefault(instance => instance.Provider.Name.Equals("Microsoft"));

        // The role string from the claims is turned into a UserRole; later checks compare against
        // UserRole.Customer, UserRole.CSP and UserRole.Reseller.
        userRole = UserRole.FromName(await claimsTokenService.GetUserRole());
        canAddProviderInstanceToCustomer = UserCanAddProviderInstanceToCustomer(userRole.Name);

        isLoading = false;
    }

    /// <summary>
    /// Blazor runs this after OnInitializedAsync has completed, so firstMicrosoftInstance, userRole
    /// and permissions are set when it is first evaluated.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The empty DefaultCulture test makes this a one-time fetch: once returned rules carry a
        // culture, later parameter updates skip the call. Customers and users without
        // Customer.Manage never load rules and keep the empty instance.
        if (string.IsNullOrWhiteSpace(CountryValidationRules.DefaultCulture)
            && firstMicrosoftInstance != null
            && !userRole.Equals(UserRole.Customer)
            && permissions.Contains("Customer.Manage"))
        {
            // Rules are keyed by the Microsoft instance's provider id and the customer's country
            // code, so they describe validation for that country on that provider.
            CountryValidationRules = await this.validationService.GetCountryRules(firstMicrosoftInstance.InstanceProviderId, Customer.Country, ComponentCancellationToken);
        }
    }

    /// <summary>
    /// Called by the EditForm only after validation passes, including the messages
    /// ValidationsHelper adds to messageStore.
    /// </summary>
    public async Task EditInternalIdentifier()
    {
        // Disables both the save and cancel buttons and swaps the check icon for a spinner until
        // the call returns.
        isEditing = true;

        // Sends the identifier already written into Customer by the input; the form does not hold
        // a separate draft value.
        var response = await customersService.UpdateCustomerInternalIdentifier(Customer.Id, Customer.InternalIdentifier, ResellerId, ComponentCancellationToken);
        // When the response or its content is null, no message is shown and the form stays open
        // with the typed value.
        if (response != null && response.Content != null)
        {
            if (response.IsSuccessStatusCode)
            {
                // Closing the form on success keeps the new value in Customer, so
                // initialInternalId is not needed any more.
                editInternalId = false;
                ParentPage.RefreshState();

                successResponse = localizer["SuccessEditingInternalIdentifier"];
                showSuccessMessage = true;
            }
            else
            {
                // The error body is read from the response, and its description is replaced by a
                // fixed localized message; the CorrelationId from the body still reaches
                // ErrorModal.
                errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                errorResponse.LocalizedDescription = localizer["ErrorEditingInternalIdentifier"];
                showErrorMessage = true;
            }
        }

        // Reset on every path that returns normally, so the buttons are enabled again after
        // success, failure or an empty response.
        isEditing = false;
    }

    /// <summary>
    /// Public so child components given this instance as ParentPage, or MicrosoftCustomerAccount
    /// through RefreshCallback, can ask this component to re-render.
    /// </summary>
    public void RefreshState()
    {
        StateHasChanged();
    }

    /// <summary>
    /// Runs from the Yes button of the sync modal; the guard covers a click arriving after the
    /// modal was cancelled.
    /// </summary>
    public async Task SyncCustomer()
    {
        if (providerCustomerSync == null) return;

        requestingCustomerInfoSync = true;

        // The id is kept in a local because providerCustomerSync is cleared before the response is
        // inspected, and the status update below still needs it.
        var providerInstanceId = providerCustomerSync.Id;
        var response = await customersService.SyncProviderCustomer(Customer.Id, providerCustomerSync.Id, ResellerId, ComponentCancellationToken);

        // Both fields are cleared before the result is checked, so the modal closes on success,
        // failure or an empty response alike.
        requestingCustomerInfoSync = false;
        providerCustomerSync = null;

        if (response != null && response.Content != null)
        {
            if (response.IsSuccessStatusCode)
            {
                providerCustomerSync = null;
                // ProviderCustomers is indexed by provider instance id; marking the entry
                // Processing makes its card show a status badge instead of the action buttons
                // until fresh data arrives.
                Customer.ProviderCustomers[providerInstanceId].Status = EntityStatus.Processing;
                ParentPage.RefreshState();

                successResponse = localizer["SuccessRequestingSyncCustomerInfo"];
                showSuccessMessage = true;
            }
            else
            {
                errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                errorResponse.LocalizedDescription = localizer["ErrorRequestingSyncCustomerInfo"];
                showErrorMessage = true;
            }
        }
    }

    /// <summary>
    /// Handler for EditContext.OnFieldChanged; clearing first stops a stale message from outliving
    /// a corrected value.
    /// </summary>
    private void OnFormUpdate(object sender, FieldChangedEventArgs e)
    {
        messageStore.Clear(e.FieldIdentifier);

        // Only the internal identifier has custom validation; other field changes just clear their
        // messages.
        if (e.FieldIdentifier.FieldName == "InternalIdentifier")
        {
            ValidationsHelper.ValidateCustomerInternalIdentifier(
                Customer,
                EditContext,
                messageStore);
        }
    }

    /// <summary>
    /// True only with Customer.Manage and a CSP or Reseller role; for example, a Reseller without
    /// Customer.Manage gets false.
    /// </summary>
    private bool UserCanAddProviderInstanceToCustomer(string userRole)
    {
        return permissions.Contains("Customer.Manage") && (userRole.Equals(UserRole.CSP.Name) || userRole.Equals(UserRole.Reseller.Name));
    }

    /// <summary>
    /// Returns the Bootstrap d-none class when the permission is missing, so the button is still
    /// rendered but hidden; an empty string leaves it visible.
    /// </summary>
    private string HideComponent(string permission)
    {
        return claimsTokenService.IsAuthorized(permissions, [permission]) ? string.Empty : "d-none";
    }

    /// <summary>
    /// Any role other than Customer may sync, and only on instances whose provider name matches
    /// Microsoft ignoring case.
    /// </summary>
    private bool CanSyncCustomer(ProviderInstanceViewModel providerInstance)
    {
        if (userRole.Equals(UserRole.Customer)) return false;

        return providerInstance.Provider.Name.Equals(Providers.Microsoft.ToString(), StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Stricter than sync: only the CSP role can remove a relationship, and again only for
    /// Microsoft instances.
    /// </summary>
    private bool CanRemoveRelationshipCustomer(ProviderInstanceViewModel providerInstance)
    {
        if (!userRole.Equals(UserRole.CSP)) return false;

        return providerInstance.Provider.Name.Equals(Providers.Microsoft.ToString(), StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Needs Customer.Manage, a non-Customer role and a Failed status before the provider is even
    /// checked.
    /// </summary>
    private bool CanRetryCustomerCreation(ProviderCustomerViewModel providerCustomer, ProviderInstanceViewModel providerInstance)
    {
        if (!permissions.Contains("Customer.Manage")
            || userRole.Equals(UserRole.Customer)
            || !providerCustomer.Status.Equals(EntityStatus.Failed))
        {
            return false;
        }

        // The generic_provider name is compared case-sensitively through GetProviderName, unlike
        // the Microsoft checks; the second status test repeats the Failed check by name.
        return providerInstance.GetProviderName().Equals(Providers.generic_provider.ToString())
        && providerCustomer.Status.Name.Equals(EntityStatus.Failed.Name);
    }

    /// <summary>
    /// Setting the instance before the flag ensures RetryCustomerCreationOnProvider receives it on
    /// the render triggered by the click.
    /// </summary>
    private void EnableRetryCustomerCreationForProviderInstance(ProviderInstanceViewModel providerInstance)
    {
        providerInstanceForCustomerReCreationOnProvider = providerInstance;
        ShowRetryCustomerCreation = true;
    }

    /// <summary>
    /// Leaves this page for the direct-relationship route built from the customer id and the chosen
    /// instance id.
    /// </summary>
    private void NavigateToAddDirectRelationship(Guid providerInstanceId)
    {
        navigationManager.NavigateTo($"/Customers/{Customer.Id}/AddDirectRelationship/{providerInstanceId}");
    }

    /// <summary>
    /// Opens the RemoveCustomerRelationship component on the next render; the caller sets
    /// RelationshipRemovalProviderInstance first.
    /// </summary>
    private void RemoveCustomerRelationship()
    {
        removingCustomerRelationship = true;
    }

    private void CloseRemoveCustomerRelationship()
    {
        removingCustomerRelationship = false;
    }

    #region Rendering

    /// <summary>
    /// Markup is emitted by hand; each sequence number identifies a fixed spot in the tree so the
    /// renderer can diff frames, so numbers must stay unique and constant per call site. The
    /// helpers use their own ranges: company info 9–70, additional information 71–136, add button
    /// 137–144, provider cards 148–228, modals 229–295.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is drawn until OnInitializedAsync finishes, which avoids reading userRole and
        // providerInstances before they are set.
        if (isLoading) return;

        // Opens the outer layout: content, container, a row, then the left column holding the
        // summary cards.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex-column-fluid");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "id", "kt_app_content_container");
        builder.AddAttribute(4, "class", "app-container container-xxl");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex flex-column flex-xl-row");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "flex-column flex-lg-row-auto w-100 w-xl-300px");

        // The company card is always shown; its Edit button is hidden by HideComponent without
        // Customer.Manage.
        RenderCompanyInfo(builder);

        // Users with the Customer role do not see the internal identifier card.
        if (!userRole.Equals(UserRole.Customer))
        {
            RenderAdditionalInformation(builder);
        }

        if (canAddProviderInstanceToCustomer)
        {
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "d-flex mb-7");
            builder.OpenElement(139, "button");
            builder.AddAttribute(140, "type", "button");
            builder.AddAttribute(141, "class", "btn btn-primary w-xl-100 d-flex align-items-center justify-content-center");
            // Only flips showAddProviderInstanceModal; AddProviderInstanceModal further down reads
            // it as its Show parameter.
            builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showAddProviderInstanceModal = true));
            builder.AddMarkupContent(143, "<i class=\"ki-duotone ki-plus fs-2\"></i>\n                                ");
            builder.AddContent(144, localizer["AddProvider"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the left column; the right column below holds one card per provider customer.
        builder.CloseElement();

        builder.AddMarkupContent(145, "\n\n                ");
        builder.OpenElement(146, "div");
        builder.AddAttribute(147, "class", "column fill-content");

        // With no provider customers the right column stays empty.
        if (Customer.ProviderCustomers != null)
        {
            // Each provider customer is paired with its instance from providerInstances. Sorting
            // on the negated Microsoft test puts Microsoft first because false orders before true,
            // then by instance id; for example, a generic instance and a Microsoft instance come
            // out Microsoft first. Each provider customer's instance must be present in
            // providerInstances, which OnInitializedAsync ensures by adding it.
            var orderedProviderCustomers = Customer.ProviderCustomers.Values
                .Select(customerOfProvider => (
                    ProviderCustomer: customerOfProvider,
                    ProviderInstance: providerInstances.FirstOrDefault(instance => instance.Id.Equals(customerOfProvider.ProviderInstanceId))))
                .OrderBy(x => !x.ProviderInstance.Provider.Name.Equals("Microsoft"))
                .ThenBy(x => x.ProviderCustomer.ProviderInstanceId);

            foreach (var (providerCustomer, providerInstance) in orderedProviderCustomers)
            {
                RenderProviderCustomer(builder, providerCustomer, providerInstance);
            }
        }

        // Closes the right column, the row, the container and the outer content element, in that
        // order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The edit dialog is drawn as an overlay on top of the page while editAccountInfo is true.
        if (editAccountInfo)
        {
            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenComponent<AccountEditing>(231);
            builder.AddComponentParameter(232, "Customer", Customer);
            // This component is passed as ParentPage so the dialog can reach RefreshState and its
            // public state such as editAccountInfo.
            builder.AddComponentParameter(233, "ParentPage", this);
            builder.AddComponentParameter(234, "MicrosoftInstance", firstMicrosoftInstance);
            builder.AddComponentParameter(235, "CountryValidationRules", CountryValidationRules);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The confirmation modal exists only while an instance is selected for sync.
        if (providerCustomerSync != null)
        {
            RenderSyncCustomerModal(builder);
        }

        if (ShowRetryCustomerCreation)
        {
            builder.OpenComponent<RetryCustomerCreationOnProvider>(272);
            builder.AddComponentParameter(273, "Customer", Customer);
            builder.AddComponentParameter(274, "ParentPage", this);
            builder.AddComponentParameter(275, "ProviderInstance", providerInstanceForCustomerReCreationOnProvider);
            builder.CloseComponent();
        }

        // ErrorModal and SuccessModal are always rendered and toggled through Show; their OnClosed
        // callbacks reset the flags so a later result can show them again.
        builder.OpenComponent<ErrorModal>(276);
        builder.AddComponentParameter(277, "Message", errorResponse?.LocalizedDescription);
        builder.AddComponentParameter(278, "CorrelationId", errorResponse?.CorrelationId);
        builder.AddComponentParameter(279, "Show", showErrorMessage);
        // Closing resets only the flag; errorResponse keeps its last value until the next failure
        // replaces it.
        builder.AddComponentParameter(280, "OnClosed", EventCallback.Factory.Create(this, () => showErrorMessage = false));
        builder.CloseComponent();

        builder.AddMarkupContent(281, "\n    ");

        builder.OpenComponent<SuccessModal>(282);
        builder.AddComponentParameter(283, "Message", successResponse);
        builder.AddComponentParameter(284, "Show", showSuccessMessage);
        builder.AddComponentParameter(285, "OnClosed", EventCallback.Factory.Create(this, () => showSuccessMessage = false));
        builder.CloseComponent();

        // Rendered only for users who can add providers, matching the visibility of the Add
        // provider button.
        if (canAddProviderInstanceToCustomer)
        {
            builder.OpenComponent<AddProviderInstanceModal>(286);
            builder.AddComponentParameter(287, "Show", showAddProviderInstanceModal);
            builder.AddComponentParameter(288, "Customer", Customer);
            builder.AddComponentParameter(289, "ResellerId", ResellerId);
            builder.AddComponentParameter(290, "OnClosed", EventCallback.Factory.Create(this, () => showAddProviderInstanceModal = false));
            builder.CloseComponent();
        }

        // The modal stays mounted while removingCustomerRelationship is true; its ModalClosed
        // callback clears the flag.
        if (removingCustomerRelationship)
        {
            builder.OpenComponent<Microsoft.RazorClassLibrary.Partials.Customers.RemoveCustomerRelationship>(291);
            builder.AddComponentParameter(292, "Customer", Customer);
            builder.AddComponentParameter(293, "ProviderInstanceId", RelationshipRemovalProviderInstance.Id);
            builder.AddComponentParameter(294, "ProviderInstanceAlias", RelationshipRemovalProviderInstance.Alias);
            builder.AddComponentParameter(295, "ModalClosed", EventCallback.Factory.Create(this, CloseRemoveCustomerRelationship));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds the company card: name, address, primary contact name and contact details, all read
    /// straight from Customer.
    /// </summary>
    private void RenderCompanyInfo(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "card mb-7 mb-xl-10");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "card-body");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "d-flex flex-stack");
        builder.OpenElement(15, "h5");
        builder.AddAttribute(16, "class", "mb-0");
        builder.AddContent(17, localizer["CompanyInfo"]);
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n                                ");
        builder.OpenElement(19, "button");
        // HideComponent adds d-none for users without Customer.Manage, so the Edit button stays in
        // the markup but is not visible.
        builder.AddAttribute(20, "class", "btn btn-sm btn-primary " + HideComponent("Customer.Manage"));
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => editAccountInfo = true));
        builder.AddContent(22, localizer["Edit"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(23, "\n                            ");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "fw-bolder mt-3");
        builder.AddContent(26, localizer["CompanyName"]);
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n                            ");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "text-gray-600");
        builder.AddContent(30, Customer.CompanyName);
        builder.CloseElement();

        builder.AddMarkupContent(31, "\n                            ");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "fw-bolder mt-5");
        builder.AddContent(34, localizer["Address"]);
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n                            ");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "text-gray-600");
        builder.AddContent(38, Customer.AddressLine1);
        builder.AddMarkupContent(39, "\n                                <br>\n                                ");
        builder.AddContent(40, Customer.City);
        builder.AddContent(41, " ");
        builder.AddContent(42, Customer.Zip);
        builder.AddMarkupContent(43, "\n                                <br>\n                                ");
        // The stored country code is shown as a country name through CountryHelper.
        builder.AddContent(44, CountryHelper.GetCountryFromCode(Customer.Country));
        builder.CloseElement();

        builder.AddMarkupContent(45, "\n                            ");
        builder.OpenElement(46, "h5");
        builder.AddAttribute(47, "class", "mt-5");
        builder.AddContent(48, localizer["PrimaryContact"]);
        builder.CloseElement();

        builder.AddMarkupContent(49, "\n                            ");
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "fw-bolder mt-5");
        builder.AddContent(52, localizer["Name"]);
        builder.CloseElement();
        builder.AddMarkupContent(53, "\n                            ");
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "text-gray-600");
        builder.AddContent(56, Customer.FirstName);
        builder.AddContent(57, " ");
        builder.AddContent(58, Customer.MiddleName);
        builder.AddContent(59, " ");
        builder.AddContent(60, Customer.LastName);
        builder.CloseElement();

        builder.AddMarkupContent(61, "\n                            ");
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "fw-bolder mt-5");
        builder.AddContent(64, localizer["Contact"]);
        builder.CloseElement();
        builder.AddMarkupContent(65, "\n                            ");
        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "text-gray-600");
        builder.AddContent(68, Customer.Email);
        builder.AddMarkupContent(69, "\n                                <br>\n                                ");
        builder.AddContent(70, Customer.Phone);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the additional-information card, switching between the edit form and the read-only
    /// identifier on editInternalId.
    /// </summary>
    private void RenderAdditionalInformation(RenderTreeBuilder builder)
    {
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "card mb-7 mb-xl-10");
        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "card-header border-0");
        builder.OpenElement(75, "h3");
        builder.AddAttribute(76, "class", "card-title fw-bolder m-0");
        builder.AddContent(77, localizer["AdditionalInformation"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(78, "\n                            ");
        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "card-body");
        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "align-items-center");

        // The form reuses the EditContext built in OnInitializedAsync, so the change handler and
        // message store stay attached.
        if (editInternalId)
        {
            builder.OpenComponent<EditForm>(83);
            builder.AddComponentParameter(84, "EditContext", EditContext);
            // EditInternalIdentifier runs only when validation passes; an invalid identifier keeps
            // the form open with its message.
            builder.AddComponentParameter(85, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, EditInternalIdentifier));
            // The form's context argument is ignored; the fragment is the
            // RenderInternalIdentifierForm method itself.
            builder.AddAttribute(86, "ChildContent", (RenderFragment<EditContext>)(context => RenderInternalIdentifierForm));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "d-flex flex-wrap");
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "col-9 col-sm-9");
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "fs-6 fw-bolder mb-1");
            builder.AddContent(126, localizer["InternalIdentifier"]);
            builder.CloseElement();
            builder.AddMarkupContent(127, "\n                                                ");
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "fw-bold text-gray-600");
            builder.AddContent(130, Customer.InternalIdentifier);
            builder.CloseElement();
            builder.CloseElement();

            // Without any provider customer having a Margin, no Edit button is offered and the
            // identifier cannot be changed here.
            if (hasAssociationInCurrentContext)
            {
                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", "col-3 col-sm-3 ms-auto ps-0");
                builder.OpenElement(133, "button");
                builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    editInternalId = true;
                    // A separate copy is stored because typing in the input changes
                    // Customer.InternalIdentifier directly; cancel restores from this copy.
                    initialInternalId = new string(Customer.InternalIdentifier);
                }));
                builder.AddAttribute(135, "class", "btn btn-primary btn-sm " + HideComponent("Customer.Manage"));
                builder.AddContent(136, localizer["Edit"]);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the input, the save and cancel buttons, and the validation message for the internal
    /// identifier.
    /// </summary>
    private void RenderInternalIdentifierForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(87, "label");
        builder.AddAttribute(88, "class", "form-label fw-bolder fs-6");
        builder.AddContent(89, localizer["InternalIdentifier"]);
        builder.CloseElement();
        builder.AddMarkupContent(90, "\n                                            ");

        builder.OpenElement(91, "div");
        builder.AddAttribute(92, "class", "input-group");

        builder.OpenComponent<InputText>(93);
        builder.AddComponentParameter(94, "type", "text");
        builder.AddComponentParameter(95, "class", "form-control");
        // Value and ValueChanged bind the input straight to Customer, so each change lands on the
        // model the EditContext watches.
        builder.AddComponentParameter(96, "Value", Customer.InternalIdentifier);
        builder.AddComponentParameter(97, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Customer.InternalIdentifier = value));
        // ValueExpression gives InputText the field identifier, which is what reports
        // "InternalIdentifier" to OnFormUpdate and ties it to the ValidationMessage below.
        builder.AddComponentParameter(98, "ValueExpression", (Expression<Func<string>>)(() => Customer.InternalIdentifier));
        builder.CloseComponent();

        builder.AddMarkupContent(99, "\n                                                ");
        builder.OpenElement(100, "button");
        // Both buttons are disabled while the save call is running.
        builder.AddAttribute(101, "disabled", isEditing);
        builder.AddAttribute(102, "type", "submit");
        builder.AddAttribute(103, "class", "ms-1 btn btn-icon btn-bg-light btn-active-color-success");
        if (isEditing)
        {
            builder.OpenComponent<SmallSpinner>(104);
            builder.CloseComponent();
        }
        else
        {
            builder.AddMarkupContent(105, "<span class=\"svg-icon svg-icon-3\"><i class=\"fas fa-check\"></i></span>");
        }
        builder.CloseElement();

        builder.AddMarkupContent(106, "\n                                                ");
        builder.OpenElement(107, "button");
        builder.AddAttribute(108, "type", "button");
        builder.AddAttribute(109, "disabled", isEditing);
        builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            editInternalId = false;
            // Cancel puts back the value copied when editing began and leaves the form without
            // calling the service.
            Customer.InternalIdentifier = new string(initialInternalId);
        }));
        builder.AddAttribute(111, "class", "ms-1 btn btn-icon btn-bg-light btn-active-color-danger");
        builder.AddMarkupContent(112, "<span class=\"svg-icon svg-icon-3\"><i class=\"fas fa-times\"></i></span>");
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(113, "\n                                            ");
        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "fv-plugins-message-container");
        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "fv-help-block");
        // Shows messages for the same expression that InputText uses, including those added by
        // ValidationsHelper into messageStore.
        builder.OpenComponent<ValidationMessage<string>>(118);
        builder.AddComponentParameter(119, "For", (Expression<Func<string>>)(() => Customer.InternalIdentifier));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds one provider card: header with logo and alias, a status badge or action buttons, the
    /// provider-specific account component, and for non-customers either the margins or a notice.
    /// </summary>
    private void RenderProviderCustomer(RenderTreeBuilder builder, ProviderCustomerViewModel providerCustomer, ProviderInstanceViewModel providerInstance)
    {
        // A Margin means the customer is associated in the current context; it decides between
        // PriceMargins and the notice, and whether the direct-relationship button appears.
        bool hasMargin = providerCustomer.Margin != null;

        builder.OpenElement(148, "div");
        builder.AddAttribute(149, "class", "flex-lg-row-fluid ms-lg-15");
        builder.OpenElement(150, "div");
        builder.AddAttribute(151, "class", "card mb-5 mb-xl-10");

        builder.OpenElement(152, "div");
        builder.AddAttribute(153, "class", "card-header border-0 pt-5 align-items-center");

        builder.OpenElement(154, "div");
        builder.AddAttribute(155, "class", "card-title m-0");
        builder.OpenElement(156, "div");
        builder.AddAttribute(157, "class", "symbol symbol-35px me-6");
        builder.OpenElement(158, "img");
        builder.AddAttribute(159, "src", providerInstance.Provider.ImageUrl);
        builder.AddAttribute(160, "alt", "image");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(161, "\n                                                ");
        builder.OpenElement(162, "div");
        builder.AddAttribute(163, "class", "d-flex flex-column");
        builder.OpenElement(164, "h3");
        builder.AddAttribute(165, "class", "fs-4 fw-bolder card-label");
        builder.AddContent(166, providerInstance.Alias);
        builder.CloseElement();
        builder.AddMarkupContent(167, "\n                                                    ");
        builder.OpenElement(168, "div");
        builder.AddAttribute(169, "class", "fs-7 text-gray-400");
        builder.AddContent(170, providerInstance.Provider.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(171, "\n                                            ");
        builder.OpenElement(172, "div");
        builder.AddAttribute(173, "class", "card-toolbar gap-3 gap-sm-6");

        // Any status other than Success shows only a badge, so sync, removal and
        // direct-relationship buttons appear only for successful provider customers.
        if (!providerCustomer.Status.Equals(EntityStatus.Success))
        {
            builder.OpenElement(174, "span");
            // EntityStatusMapper supplies the badge CSS class for the status, and the status name
            // doubles as the localization key.
            builder.AddAttribute(175, "class", "badge fs-4 " + BaseRazorClassLibrary.Constants.MappersToCss.EntityStatusMapper[providerCustomer.Status]);
            builder.AddContent(176, localizer[providerCustomer.Status.Name]);
            builder.CloseElement();
        }
        else
        {
            // Offered to non-customer users when no Margin exists yet; it leads to the page that
            // adds a direct relationship for this instance.
            if (!userRole.Equals(UserRole.Customer) && !hasMargin)
            {
                builder.OpenElement(177, "div");
                builder.AddAttribute(178, "class", "d-flex flex-column flex-sm-row col-12 w-sm-unset justify-content-end");
                builder.OpenElement(179, "button");
                builder.AddAttribute(180, "class", "btn btn-primary btn-sm");
                builder.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToAddDirectRelationship(providerInstance.Id)));
                builder.AddMarkupContent(182, "<i class=\"ki-duotone ki-plus fs-2\"></i>\n                                                                ");
                builder.AddContent(183, localizer["DirectRelationship"]);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Stores the instance before opening the removal modal, which reads its Id and Alias.
            if (CanRemoveRelationshipCustomer(providerInstance))
            {
                builder.OpenElement(184, "button");
                builder.AddAttribute(185, "class", "btn btn-light-primary btn-sm");
                builder.AddAttribute(186, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    RelationshipRemovalProviderInstance = providerInstance;
                    RemoveCustomerRelationship();
                }));
                builder.AddContent(187, localizer["RemoveRelationship"]);
                builder.CloseElement();
            }

            if (CanSyncCustomer(providerInstance))
            {
                builder.OpenElement(188, "button");
                builder.AddAttribute(189, "class", "btn btn-primary btn-sm");
                // Selecting the instance is enough to open the confirmation modal; the request is
                // only sent from its Yes button.
                builder.AddAttribute(190, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => providerCustomerSync = providerInstance));
                builder.AddMarkupContent(191, "<i class=\"ki-duotone ki-arrows-circle fs-4\"><i class=\"path1\"></i>\n                                                                <i class=\"path2\"></i></i>\n                                                            ");
                builder.AddContent(192, localizer["Sync"]);
                builder.CloseElement();
            }
        }

        // Checked outside the status branch because retry applies to Failed provider customers,
        // which show a badge above.
        if (CanRetryCustomerCreation(providerCustomer, providerInstance))
        {
            builder.OpenElement(193, "button");
            builder.AddAttribute(194, "class", "btn btn-primary btn-sm ms-3");
            builder.AddAttribute(195, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnableRetryCustomerCreationForProviderInstance(providerInstance)));
            builder.AddMarkupContent(196, "<i class=\"ki-duotone ki-arrows-circle fs-4\"><i class=\"path1\"></i>\n                                                            <i class=\"path2\"></i></i>\n                                                        ");
            builder.AddContent(197, localizer["RetryCreation"]);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(198, "\n\n                                        ");
        builder.OpenElement(199, "div");
        builder.AddAttribute(200, "class", "card-body pt-4");

        // Microsoft instances get the Microsoft account component; generic instances get the
        // generic one; any other provider name renders no account details.
        if (providerInstance.Provider.Name.Equals(Providers.Microsoft.ToString(), StringComparison.InvariantCultureIgnoreCase))
        {
            builder.OpenComponent<Microsoft.RazorClassLibrary.Partials.Customers.MicrosoftCustomerAccount>(201);
            // The child refreshes this component through RefreshState.
            builder.AddComponentParameter(202, "RefreshCallback", EventCallback.Factory.Create(this, RefreshState));
            builder.AddComponentParameter(203, "ProviderCustomer", providerCustomer);
            builder.AddComponentParameter(204, "TaxId", Customer.TaxId);
            builder.AddComponentParameter(205, "CustomerId", Customer.Id);
            builder.AddComponentParameter(206, "CountryValidationRules", CountryValidationRules);
            builder.CloseComponent();
        }
        else if (providerInstance.Provider.Name.Equals(Providers.generic_provider.ToString(), StringComparison.InvariantCultureIgnoreCase))
        {
            builder.OpenComponent<Generic.RazorClassLibrary.Partials.Customers.GenericCustomerAccount>(207);
            builder.AddComponentParameter(208, "ProviderCustomer", providerCustomer);
            builder.CloseComponent();
        }

        // Commercial details are hidden from the Customer role.
        if (!userRole.Equals(UserRole.Customer))
        {
            builder.AddMarkupContent(209, "<div class=\"separator separator-dashed my-5\"></div>");

            // Without a Margin the notice explains the missing association; with one, PriceMargins
            // shows and manages margins for this customer and instance.
            if (!hasMargin)
            {
                RenderNoAssociationNotice(builder);
            }
            else
            {
                builder.OpenComponent<PriceMargins>(224);
                builder.AddComponentParameter(225, "ProviderCustomer", providerCustomer);
                builder.AddComponentParameter(226, "ProviderInstance", providerInstance);
                builder.AddComponentParameter(227, "CustomerId", Customer.Id);
                builder.AddComponentParameter(228, "ResellerId", ResellerId);
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the warning notice whose title and body come from one localized string.
    /// </summary>
    private void RenderNoAssociationNotice(RenderTreeBuilder builder)
    {
        // The resource text is split on a literal "<br>"; the first part becomes the heading and
        // the second the body, so the text must contain at least one "<br>".
        var noticeLines = localizer["NoAssociationInCurrentContext"].Value.Split("<br>", StringSplitOptions.None);

        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "class", "notice d-flex bg-light-warning rounded border-warning border border-dashed p-3");
        builder.AddMarkupContent(212, "<span class=\"svg-icon svg-icon-2hx svg-icon-warning me-3\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24px\" height=\"24px\" viewBox=\"0 0 24 24\" version=\"1.1\" fill=\"currentcolor\"><path d=\"M11.1669899,4.49941818 L2.82535718,19.5143571 C2.557144,19.9971408 2.7310878,20.6059441 3.21387153,20.8741573 C3.36242953,20.9566895 3.52957021,21 3.69951446,21 L21.2169432,21 C21.7692279,21 22.2169432,20.5522847 22.2169432,20 C22.2169432,19.8159952 22.1661743,19.6355579 22.070225,19.47855 L12.894429,4.4636111 C12.6064401,3.99235656 11.9909517,3.84379039 11.5196972,4.13177928 C11.3723594,4.22181902 11.2508468,4.34847583 11.1669899,4.49941818 Z\" fill=\"currentcolor\" opacity=\"0.3\"></path>\n                                                                <rect fill=\"currentcolor\" x=\"11\" y=\"9\" width=\"2\" height=\"7\" rx=\"1\"></rect>\n                                                                <rect fill=\"currentcolor\" x=\"11\" y=\"17\" width=\"2\" height=\"2\" rx=\"1\"></rect></svg></span>\n                                                        ");
        builder.OpenElement(213, "div");
        builder.AddAttribute(214, "class", "d-flex flex-stack flex-grow-1");
        builder.OpenElement(215, "div");
        builder.AddAttribute(216, "class", "fw-bold");
        builder.OpenElement(217, "h4");
        builder.AddAttribute(218, "class", "text-gray-900 fw-bolder");
        // The parts are added as text content, so any markup inside them is shown as text.
        builder.AddContent(219, noticeLines[0]);
        builder.CloseElement();
        builder.AddMarkupContent(220, "\n                                                                ");
        builder.OpenElement(221, "div");
        builder.AddAttribute(222, "class", "fs-7 text-gray-700");
        builder.AddContent(223, noticeLines[1]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the sync confirmation dialog for the instance in providerCustomerSync.
    /// </summary>
    private void RenderSyncCustomerModal(RenderTreeBuilder builder)
    {
        builder.OpenElement(236, "div");
        builder.AddAttribute(237, "class", "swal2-container swal2-center swal2-backdrop-show");
        builder.OpenElement(238, "div");
        builder.AddAttribute(239, "class", "modal d-block");
        builder.OpenElement(240, "div");
        builder.AddAttribute(241, "class", "modal-dialog grid-center modal-dialog-centered mw-650px");
        builder.OpenElement(242, "div");
        builder.AddAttribute(243, "class", "modal-content");

        builder.OpenElement(244, "div");
        builder.AddAttribute(245, "class", "modal-header border-0 pb-0");
        builder.OpenElement(246, "h4");
        builder.AddAttribute(247, "class", "modal-title");
        builder.AddContent(248, localizer["SyncCustomerInfo"]);
        builder.CloseElement();
        builder.AddMarkupContent(249, "\n                            ");
        builder.AddMarkupContent(250, "<div class=\"btn btn-icon btn-sm btn-active-light-primary ms-2\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><span class=\"svg-icon svg-icon-2x\"></span></div>");
        builder.CloseElement();

        builder.AddMarkupContent(251, "\n\n                        ");
        builder.OpenElement(252, "div");
        builder.AddAttribute(253, "class", "modal-body");
        builder.OpenElement(254, "p");
        // The localized template is rendered as markup, but the alias is HTML-encoded before it
        // replaces the {providerInstanceName} placeholder, so an alias is always shown as text.
        builder.AddContent(255, new MarkupString(localizer["ConfirmSyncCustomerInfoMessage"].Value.Replace("{providerInstanceName}", System.Net.WebUtility.HtmlEncode(providerCustomerSync.Alias))));
        builder.CloseElement();

        builder.AddMarkupContent(256, "\n\n                            ");
        builder.OpenElement(257, "div");
        builder.AddAttribute(258, "class", "text-center pt-5");

        builder.OpenElement(259, "button");
        // Cancelling clears the selection, which removes the modal on the next render without any
        // request.
        builder.AddAttribute(260, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => providerCustomerSync = null));
        builder.AddAttribute(261, "class", "btn btn-light me-3");
        builder.AddAttribute(262, "data-kt-users-modal-action", "cancel");
        builder.AddContent(263, localizer["Cancel"]);
        builder.CloseElement();

        builder.AddMarkupContent(264, "\n                                ");
        builder.OpenElement(265, "button");
        // SyncCustomer sends the request, then clears providerCustomerSync, which closes this
        // modal.
        builder.AddAttribute(266, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SyncCustomer));
        builder.AddAttribute(267, "class", "btn btn-primary");
        builder.AddAttribute(268, "data-kt-users-modal-action", "submit");
        // Disabled and showing a spinner while the request is pending, which stops a second click
        // from sending another sync.
        builder.AddAttribute(269, "disabled", requestingCustomerInfoSync);
        if (requestingCustomerInfoSync)
        {
            builder.OpenComponent<SmallSpinner>(270);
            builder.CloseComponent();
        }
        else
        {
            builder.AddContent(271, localizer["Yes"]);
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion
}
