/*
 * Lists offers for one provider instance at a time, in a table or a grid depending on listMode.
 * Users can search, filter by offer type and segment, start a purchase for a customer, and enable
 * or disable offers. Initialization reads permissions and role from the claims token service,
 * resolves a reseller id and possibly the customer, then gathers the provider instances that scope
 * the page. It preselects the Microsoft instance when present and otherwise the first one, then
 * rebuilds columns and segments and reads query-string values. Every filter change goes through
 * RefreshItems, and FetchOffers loads a page using the shared filter, search text, search field,
 * customer id and reseller id.
 */
using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Exceptions;
using BaseRazorClassLibrary.Extensions;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Offers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.RazorClassLibrary.ViewModels;
using ProviderInstanceViewModel = Spa.ViewModels.Providers.ProviderInstanceViewModel;
using Spa.Services;
using Spa.ViewModels.Providers;
using Generic.RazorClassLibrary.ViewModels;
using System.Text.Json;

namespace Spa.Pages.Offers;

[Route("/Offers")]
[Layout(typeof(PrivateLayout))]
public partial class List : ComponentWithCancellationToken, IDisposable
{
    #region Services
    [Inject] private IClaimsTokenService claimsTokenService { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IResellersService resellersService { get; set; }
    [Inject] private ICustomersService customersService { get; set; }
    [Inject] private IProvidersService providersService { get; set; }
    [Inject] private IOffersService offersService { get; set; }
    [Inject] private IStringLocalizer<Resources> localizer { get; set; }
    #endregion

    #region Parameters
    /// <summary>
    /// May be supplied by a parent, or replaced during initialization by the customer loaded from
    /// the user context for a Customer-role user. A non-null value enables the Actions column,
    /// buy-now navigation and customer-specific segments.
    /// </summary>
    [Parameter] public CustomerViewModel Customer { get; set; }
    /// <summary>
    /// Text form of the reseller id, parsed only when the user is neither Customer nor Reseller;
    /// Guid.Parse throws on malformed text.
    /// </summary>
    [Parameter] public string ResellerId { get; set; }
    #endregion

    #region Variables
    /// <summary>
    /// Shared filter sent with every offer request; the change handlers mutate its
    /// ProviderInstanceId, Segment and FilteredOfferTypes in place.
    /// </summary>
    private OffersFilterModel filter = new OffersFilterModel();
    private List<ProviderInstanceViewModel> providerInstances = new List<ProviderInstanceViewModel>();
    private ProviderInstanceViewModel selectedProviderInstance { get; set; }
    /// <summary>
    /// Chooses whether RefreshItems drives tableComponent or gridComponent.
    /// </summary>
    private bool listMode = true;
    private Table<OfferListItem> tableComponent;
    private Grid<OfferListItem> gridComponent;
    private PagedCollection<OfferListItem> offers;
    /// <summary>
    /// Starts null so the first SearchOffers call always refreshes, even with an empty string.
    /// </summary>
    private string searchValue;
    private string searchField = "Name";
    private SortFilter defaultSortFilter;
    private List<TableColumnHeaderModel> tableColumnHeaders;
    private bool isInitializing;
    private bool isFetching;
    private UserRole userRole;
    private HashSet<string> permissions;
    private IList<Segment> availableSegments = new List<Segment>();
    /// <summary>
    /// Resolved once in OnInitializedAsync and passed to every offer request and to the price-list
    /// report.
    /// </summary>
    private Guid? resellerId;
    /// <summary>
    /// Read from the query string and appended to buy-now links when present.
    /// </summary>
    private Guid? parentSubscriptionId;
    private PriceListReportModal priceListReportModalComponent;
    private OfferListItem offerToDisable { get; set; }
    private bool isDisabling { get; set; }
    private string enablingSuccessMessage { get; set; }
    private ErrorResponseViewModel enablingError { get; set; }
    /// <summary>
    /// Holds ids of offers with an enable request in flight; each id is removed in a finally block
    /// whether or not the request succeeds.
    /// </summary>
    private HashSet<Guid> offersBeingEnabled = new HashSet<Guid>();
    /// <summary>
    /// Separate from the component token so that a newer FetchOffers call cancels only the previous
    /// fetch.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;
    private string emptyStageMessage;
    #endregion

    /// <summary>
    /// Runs before the async initialization, so these columns lack role and provider data;
    /// OnInitializedAsync calls SetTableColumns again once those are known.
    /// </summary>
    protected override void OnInitialized()
    {
        defaultSortFilter = SortFilter.CreateNew("Name");
        SetTableColumns();
    }

    /// <summary>
    /// Rebuilds the header list from scratch on each call, so it can be rerun after the provider
    /// instance changes. Actions is appended for a CSP user viewing the Generic provider, or
    /// otherwise whenever a customer is present. For example, a reseller viewing a customer gets
    /// five columns, while a CSP with no customer on Microsoft gets four.
    /// </summary>
    private void SetTableColumns()
    {
        tableColumnHeaders = new List<TableColumnHeaderModel>{
                TableColumnHeaderModel.CreateNew(localizer["OfferName"], "Name", "min-w-250px",  true, false),
                TableColumnHeaderModel.CreateNew(localizer["Category"], "OfferType", "min-w-150px"),
                TableColumnHeaderModel.CreateNew(localizer["BillingType"], "BillingType", "min-w-90"),
                TableColumnHeaderModel.CreateNew(localizer["Price"], string.Empty,"min-w-90px text-end"),
        };

        if (selectedProviderInstance?.Provider?.Name == "Generic" && UserRole.CSP.Equals(userRole))
        {
            tableColumnHeaders.Add(TableColumnHeaderModel.CreateNew(localizer["Actions"], string.Empty, "min-w-50px text-end"));
        }
        else
        {
            if (Customer != null)
            {
                tableColumnHeaders.Add(TableColumnHeaderModel.CreateNew(localizer["Actions"], string.Empty, "min-w-50px text-end"));
            }
        }
    }

    protected override async Task OnInitializedAsync()
    {
        isInitializing = true;

        permissions = await claimsTokenService.GetPermissions();

        // Offer.View is the permission this page requires.
        if (!permissions.Contains("Offer.View"))
        {
            NavigationManager.NavigateTo("/Forbidden", false, false);
        }

        var stringUserRole = await claimsTokenService.GetUserRole();
        userRole = UserRole.FromName(stringUserRole);

        // Used as the customer id for Customer users and as the reseller id for Reseller users.
        var userContextId = await claimsTokenService.GetUserContextId();

        // Customer users load their own customer record, Reseller users use their context id, and
        // any other role falls back to the ResellerId parameter when it is given.
        if (UserRole.Customer.Equals(userRole))
        {
            resellerId = await claimsTokenService.GetUserContextResellerId();
            Customer = await customersService.GetCustomerById((Guid)userContextId, resellerId, ComponentCancellationToken);
        }
        else if (UserRole.Reseller.Equals(userRole))
        {
            resellerId = userContextId;
        }
        else if (!string.IsNullOrWhiteSpace(ResellerId))
        {
            resellerId = Guid.Parse(ResellerId);
        }

        var isReseller = UserRole.Reseller.Equals(userRole);

        // Provider instances come from the customer when one is present, else from the reseller,
        // else from the full list for CSP users. Only links with Success status count, and each
        // instance is fetched one at a time.
        if (Customer is not null && Customer.ProviderCustomers is not null)
        {
            foreach (var providerCust in Customer.ProviderCustomers.Values.Where(x => x.Status.Equals(EntityStatus.Success)))
            {
                var providerInstance = await providersService.GetProviderInstanceById(
                    providerCust.ProviderInstanceId, ComponentCancellationToken);

                providerInstances.Add(providerInstance);
            }
        }
        else if (isReseller || resellerId.HasValue)
        {
            var reseller = await resellersService.GetResellerById(
                isReseller ? (Guid)userContextId : (Guid)resellerId, ComponentCancellationToken);

            foreach (var pr in reseller.ProviderResellers.Where(x => x.Status.Equals(EntityStatus.Success)))
            {
                var pi = await providersService.GetProviderInstanceById(
                    pr.ProviderInstanceId, ComponentCancellationToken);

                providerInstances.Add(pi);
            }
        }
        else
        {
            if (UserRole.CSP.Equals(userRole))
            {
                var providerInstancesList = await providersService.GetAllProviderInstances(ComponentCancellationToken);

                // Replaces the list rather than appending; the result is null when the service
                // returns null, which the check below covers.
                providerInstances = providerInstancesList?.ToList();
            }

        }

        // Microsoft is preferred as the initial provider; for example, instances [Generic,
        // Microsoft] select Microsoft, while [Generic] alone selects Generic.
        if (providerInstances != null && providerInstances.Any())
        {
            var providerInstance = providerInstances
                .FirstOrDefault(x => x.Provider.Name.Equals("Microsoft"));

            if (providerInstance != null)
            {
                filter.ProviderInstanceId = providerInstance.Id;
                selectedProviderInstance = providerInstance;
            }
            else
            {
                var firstProviderInstance = providerInstances.FirstOrDefault();
                filter.ProviderInstanceId = firstProviderInstance.Id;
                selectedProviderInstance = firstProviderInstance;
            }
        }

        // Columns and segments depend on selectedProviderInstance and filter.ProviderInstanceId
        // set above, so they must follow that selection.
        SetTableColumns();

        UpdateAvailableSegments();

        GetOfferType();

        GetParentSubscriptionId();

        isInitializing = false;
    }

    /// <summary>
    /// Refreshes only when the text differs from the last search, so repeating the same text does
    /// nothing.
    /// </summary>
    public async Task SearchOffers(string searchValue)
    {
        if (this.searchValue is null ||
                !this.searchValue.Equals(searchValue))
        {
            this.searchValue = searchValue;
            await RefreshItems();
        }
    }

    /// <summary>
    /// Marks the page as initializing again after base disposal.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        isInitializing = true;
    }

    /// <summary>
    /// Ignores null arguments. Each call cancels and disposes the previous token source before
    /// creating a new one, so the earlier request is signalled to stop. Any exception leaves an
    /// empty collection and a localized error message instead of propagating.
    /// </summary>
    private async Task FetchOffers(TableRequestArgs tableRequestArgs)
    {
        if (tableRequestArgs is not null)
        {
            emptyStageMessage = null;
            isFetching = true;
            cancellationTokenSource?.Cancel();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = new CancellationTokenSource();
            // The customer id is null when the page is not scoped to a customer.
            Guid? customerId = Customer == null ? null : Customer.Id;
            try
            {
                offers = await offersService.GetOffers(tableRequestArgs.PageNumber, tableRequestArgs.PageSize,
                    tableRequestArgs.SortFilter, filter, searchValue, searchField, cancellationTokenSource.Token, customerId, resellerId);
            }
            catch (Exception)
            {
                offers = new ();
                emptyStageMessage = localizer["ErrorObtainingOffers"];
            }
            isFetching = false;
        }
    }

    /// <summary>
    /// Does nothing without a customer, and keeps any path prefix in front of the Customer segment.
    /// Example: the relative path 'app1/Customers/42/Offers' splits on '/Customer' into 'app1' and
    /// 's/42/Offers', so the link starts with 'app1/Customers/'. The path 'Customers/42/Offers'
    /// gives an empty prefix, and plain 'Offers' skips the split.
    /// </summary>
    private void NavigateToBuyNow(Guid offerId)
    {
        if (Customer != null)
        {
            string deploymentNameWithinBaseUri = string.Empty;
            // Query and fragment are stripped before comparing against 'Offers'.
            var relativePath = NavigationManager.ToBaseRelativePath(NavigationManager.Uri).Split('?', '#')[0];
            if (!relativePath.Equals("Offers"))
            {
                var deploymentNameSplit = relativePath.Split("/Customer");
                deploymentNameWithinBaseUri = deploymentNameSplit[0].StartsWith("Customer") ? string.Empty : deploymentNameSplit[0];
            }

            // Reads filter.ProviderInstanceId.Value and filter.Segment, so both must be set; the
            // segment name goes into the query string.
            var navigationUri = $"{deploymentNameWithinBaseUri}/Customers/{Customer.Id}/Provider/{filter.ProviderInstanceId.Value.ToString()}/Offer/{offerId.ToString()}/NewSubscription?segment={filter.Segment.Name}";

            if (parentSubscriptionId.HasValue)
            {
                navigationUri += $"&ParentSubscriptionId={parentSubscriptionId.Value}";
            }
            NavigationManager.NavigateTo(navigationUri, false, false);
        }
    }

    private bool CheckedOfferType(OfferType offerType)
    {
        return filter.FilteredOfferTypes.Contains(offerType);
    }

    /// <summary>
    /// Keeps FilteredOfferTypes free of duplicates and does not refresh the list;
    /// ApplyFilterOptions does that. The event value is cast to bool.
    /// </summary>
    private void ToggleOfferType(ChangeEventArgs e, OfferType offerType)
    {
        var result = (bool)e.Value;
        var alreadyExists = filter.FilteredOfferTypes.Contains(offerType);
        if (result && !alreadyExists)
        {
            filter.FilteredOfferTypes.Add(offerType);
        }
        else if (!result && alreadyExists)
        {
            filter.FilteredOfferTypes.Remove(offerType);
        }
    }
    /// <summary>
    /// Restores the four offer types and refreshes the list.
    /// </summary>
    private async Task ResetOfferTypesFilter()
    {
        filter.FilteredOfferTypes = new List<OfferType>()
        {
            OfferType.License, OfferType.AzurePlan,
            OfferType.PerpetualSoftware, OfferType.SoftwareSubscription
        };
        await RefreshItems();
    }

    private async Task ApplyFilterOptions()
    {
        await RefreshItems();
    }

    private async Task ChangeSearchField(ChangeEventArgs e)
    {
        if (e is not null && e.Value is not null)
        {
            searchField = e.Value.ToString();
            await RefreshItems();
        }
    }

    /// <summary>
    /// The event value is the instance id as text. Segments and columns are recomputed before
    /// refreshing, so the request uses the new segment and the table shows the correct Actions
    /// column.
    /// </summary>
    private async Task ChangeProviderInstance(ChangeEventArgs e)
    {
        if (e is not null && e.Value is not null)
        {
            filter.ProviderInstanceId = Guid.Parse(e.Value.ToString());
            selectedProviderInstance = providerInstances
                .Where(x => x.Id.Equals(filter.ProviderInstanceId.Value))
                .FirstOrDefault();
            UpdateAvailableSegments();
            SetTableColumns();
            await RefreshItems();
        }
    }

    private async Task ChangeSegment(ChangeEventArgs e)
    {
        if (e is not null && e.Value is not null)
        {
            filter.Segment = Segment.FromName((string)e.Value);
            await RefreshItems();
        }
    }

    /// <summary>
    /// Always asks the active component for page 1, so results restart from the first page after
    /// any change.
    /// </summary>
    private async Task RefreshItems()
    {
        if (listMode)
        {
            await tableComponent.FetchItems(1);
        }
        else
        {
            await gridComponent.FetchItems(1);
        }
    }

    /// <summary>
    /// Returns the CSS class d-none to hide markup the user lacks permission for, and an empty
    /// string otherwise.
    /// </summary>
    private string HideComponent(string permission)
    {
        if (claimsTokenService.IsAuthorized(permissions, [permission]))
        {
            return string.Empty;
        }
        return "d-none";
    }

    /// <summary>
    /// Without a customer, every segment is offered. With a customer, Microsoft instances read
    /// segments from that instance's provider customer data stored as JSON, and Generic instances
    /// use the generic segment list. The filter then defaults to Commercial when available,
    /// otherwise the first segment, so an earlier choice is reset; First requires at least one
    /// segment.
    /// </summary>
    private void UpdateAvailableSegments()
    {
        IList<Segment> availableSegments = Segment.List().ToList();
        if (Customer != null)
        {
            if (filter.ProviderInstanceId.HasValue)
            {
                var providerInstance = providerInstances.Where(x => x.Id.Equals(filter.ProviderInstanceId.Value)).FirstOrDefault();
                if (providerInstance != null)
                {
                    if (providerInstance.Provider.Name.Equals(Providers.Microsoft.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        availableSegments = JsonSerializer.Deserialize<MicrosoftCustomerViewModel>(
                            Customer.ProviderCustomers[filter.ProviderInstanceId.Value].ProviderCustomerData)
                            .GetProviderCustomerSegments();
                    }
                }
                if (providerInstance != null)
                {
                    if (providerInstance.Provider.Name.Equals(Providers.Generic.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        availableSegments = GenericCustomerViewModel
                            .GetProviderCustomerSegments();
                    }
                }
            }
        }
        this.availableSegments = availableSegments;
        filter.Segment = availableSegments.Contains(Segment.Commercial) ? Segment.Commercial : availableSegments.First();
    }

    /// <summary>
    /// An OfferType query value narrows the filter to that single type.
    /// </summary>
    private void GetOfferType()
    {
        NavigationManager.TryGetQueryString<string>("OfferType", out var offerType);
        if (!string.IsNullOrEmpty(offerType))
        {
            filter.FilteredOfferTypes = new List<OfferType> { OfferType.FromName(offerType) };
        }
    }

    /// <summary>
    /// new Guid throws when the query value is not a valid GUID.
    /// </summary>
    private void GetParentSubscriptionId()
    {
        NavigationManager.TryGetQueryString<string>("ParentSubscriptionId", out var parentSubscriptionIdStr);

        if (!string.IsNullOrEmpty(parentSubscriptionIdStr))
        {
            parentSubscriptionId = new Guid(parentSubscriptionIdStr);
        }
    }

    /// <summary>
    /// Opens the report modal scoped to the current reseller and customer, either of which may be
    /// null.
    /// </summary>
    private void OpenCreatePriceListReportModal()
    {
        priceListReportModalComponent.OpenModal(resellerId, Customer?.Id);
    }

    /// <summary>
    /// Stores the offer awaiting confirmation; DisableOffer clears it when it finishes.
    /// </summary>
    private void ConfirmDisable(OfferListItem offer)
    {
        offerToDisable = offer;
    }

    /// <summary>
    /// Updates the server first, then flags the matching loaded item as disabled so the list
    /// changes without refetching. API errors keep the server's error response, and other failures
    /// get a localized message. The finally block clears the pending confirmation and the busy flag
    /// whatever the outcome.
    /// </summary>
    private async Task DisableOffer(OfferListItem offer)
    {
        isDisabling = true;

        try
        {
            await offersService.UpdateOfferEnabledStatus(offer.Id, false, ComponentCancellationToken);
            offers.Items.FirstOrDefault(o => o.Id.Equals(offer.Id)).IsDisabled = true;
            enablingSuccessMessage = localizer["OfferDisabledSuccessfully"];
            StateHasChanged();
        }
        catch (ApiErrorException e)
        {
            enablingError = e.ErrorResponse;
        }
        catch (Exception)
        {
            enablingError = new ErrorResponseViewModel
            {
                LocalizedDescription = localizer["ErrorDisablingOffer"]
            };
        }
        finally
        {
            offerToDisable = null;
            isDisabling = false;
        }
    }

    /// <summary>
    /// Mirrors DisableOffer but tracks busy state per offer in offersBeingEnabled, so several
    /// enables can be pending at once; it leaves offerToDisable untouched.
    /// </summary>
    private async Task EnableOffer(OfferListItem offer)
    {
        offersBeingEnabled.Add(offer.Id);

        try
        {
            await offersService.UpdateOfferEnabledStatus(offer.Id, true, ComponentCancellationToken);
            offers.Items.FirstOrDefault(o => o.Id.Equals(offer.Id)).IsDisabled = false;
            enablingSuccessMessage = localizer["OfferEnabledSuccessfully"];
            StateHasChanged();
        }
        catch (ApiErrorException e)
        {
            enablingError = e.ErrorResponse;
        }
        catch (Exception)
        {
            enablingError = new ErrorResponseViewModel
            {
                LocalizedDescription = localizer["ErrorEnablingOffer"]
            };
        }
        finally
        {
            offersBeingEnabled.Remove(offer.Id);
        }
    }
}
