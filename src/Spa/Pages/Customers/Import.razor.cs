/*
 * Renders a page for choosing customers from a provider instance and importing them, either on its
 * own or under a reseller's route. Setup runs in two steps: OnInitialized sets the table's default
 * sort and column headers, then OnInitializedAsync checks permissions, resolves the reseller,
 * narrows the provider instances and selects the first one, and finally clears isInitializing so
 * the render switches from a spinner to the page. The search box, the search-field select and the
 * provider-instance select each clear the table's continuation tokens and ask it for page 1. The
 * table then calls back into FetchCustomers, which queries the customers service using the shared
 * search state. Each row's Import button hands its customer to the dialog captured at the end of
 * the render tree.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.RazorClassLibrary.Enums;
using Microsoft.RazorClassLibrary.ViewModels;
using Newtonsoft.Json;
using Spa.Pages.Customers.Partials;
using Spa.Services;
using Spa.ViewModels.Providers;
using CustomerListItemViewModel = BaseRazorClassLibrary.ViewModels.Customers.CustomerListItemViewModel;
using ProviderInstanceViewModel = Spa.ViewModels.Providers.ProviderInstanceViewModel;

namespace Spa.Pages.Customers
{
    /// <summary>
    /// Two routes map to this page, and only the second fills ResellerId. That value switches the
    /// breadcrumb trail, is sent as the reseller filter when customers are fetched, and is passed
    /// to the import dialog.
    /// </summary>
    [Route("/Customers/Import")]
    [Route("/Resellers/{ResellerId}/Customers/Import")]
    [Layout(typeof(PrivateLayout))]
    public class Import : ComponentWithCancellationToken
    {
        /// <summary>
        /// Minimum search length that CanFetchCustomers enforces for a reseller user on a Direct
        /// tier instance. In that case, a shorter or empty search returns an empty result instead
        /// of calling the service.
        /// </summary>
        private readonly int minSearchLength = 3;
        [Inject] private IClaimsTokenService claimsTokenService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;

        [Inject] private IProvidersService providersService { get; set; } = default!;

        [Inject] private IResellersService resellersService { get; set; } = default!;

        [Inject] private ICustomersService customersService { get; set; } = default!;

        [Inject] private IValidationsService validationService { get; set; } = default!;

        [Inject] private IStringLocalizer<Resources> localizer { get; set; } = default!;

        /// <summary>
        /// Loaded in OnInitializedAsync only when a reseller id is known. While it is null,
        /// ValidateResellerCspRelation does nothing and the reseller breadcrumb shows no name.
        /// </summary>
        private ResellerViewModel? reseller { get; set; }
        /// <summary>
        /// The instance whose customers are listed. It is null while initializing or when
        /// providerInstances is empty, and the render reads its Id only in the branch where the
        /// list has items.
        /// </summary>
        private ProviderInstanceViewModel? currentProviderInstance { get; set; }

        /// <summary>
        /// Set by the component reference capture once the table renders. The search and select
        /// handlers call it directly, so they depend on the table branch having rendered.
        /// </summary>
        private Table<CustomerListItemViewModel> tableComponent { get; set; } = default!;
        private PagedCollection<CustomerListItemViewModel> customers { get; set; } = default!;
        private List<ProviderInstanceViewModel> providerInstances = [];
        /// <summary>
        /// True while a customer fetch is awaited. It disables both selects and is passed to the
        /// search box as IsFetchingResults.
        /// </summary>
        private bool isFetching;
        /// <summary>
        /// Holds one of the option values "CompanyName" or "Domain". It is sent to the service as
        /// the field to search, and GetSearchTip turns it into the placeholder resource key.
        /// </summary>
        private string searchField = "CompanyName";
        /// <summary>
        /// Last value accepted by SearchCustomers. FetchCustomers reads it for every page, so
        /// paging keeps the current filter.
        /// </summary>
        private string searchValue = "";
        private SortFilter defaultSortFilter = default!;
        private List<TableColumnHeaderModel> tableColumnHeaders = [];

        /// <summary>
        /// True when the selected non-Direct instance's reseller data has no IndirectResellerId. It
        /// hides the search box and table and shows a warning instead.
        /// </summary>
        private bool resellerHasNoRelationWithCSP;
        /// <summary>
        /// Tier flag for the selected instance, set only when a reseller is loaded. Together with
        /// isReseller it turns on the minimum search length.
        /// </summary>
        private bool isDirectProviderInstance;
        /// <summary>
        /// Starts true so the first render, which happens while OnInitializedAsync awaits, shows
        /// only the spinner and does not read currentProviderInstance.
        /// </summary>
        private bool isInitializing = true;
        private HashSet<string> permissions = [];
        /// <summary>
        /// Reseller whose providers narrow the instance list. It is the user's own context id for
        /// the Reseller role, otherwise the parsed route parameter, or null.
        /// </summary>
        private Guid? resellerId;
        /// <summary>
        /// Set only for the Reseller role, not for other roles visiting a reseller's route. It
        /// selects the plain warning text and enables the minimum search length rule.
        /// </summary>
        private bool isReseller;
        /// <summary>
        /// Search value of the most recent fetch. EmptyStateMessage checks this rather than
        /// searchValue, so the message matches the rows that are shown.
        /// </summary>
        private string resultsSearchValue = "";

        [Parameter] public string? ResellerId { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Subheader>(0);
            builder.AddComponentParameter(1, "Title", (string)localizer["ImportCustomer"]);
            builder.AddAttribute(2, "BreadCrumb", (RenderFragment)(crumbs =>
            {
                crumbs.OpenElement(3, "ul");
                crumbs.AddAttribute(4, "class", "breadcrumb breadcrumb-custom text-muted fs-7 fw-bold");
                // With a reseller route, the trail is Resellers, then the reseller's name, then
                // that reseller's Customers; otherwise it is the top-level Customers list. The
                // current-page crumb follows in both cases.
                if (!string.IsNullOrWhiteSpace(ResellerId))
                {
                    crumbs.OpenElement(5, "li");
                    crumbs.AddAttribute(6, "class", "breadcrumb-item text-muted");
                    crumbs.OpenElement(7, "a");
                    crumbs.AddAttribute(8, "href", "/Resellers");
                    crumbs.AddAttribute(9, "class", "text-muted text-hover-primary");
                    crumbs.AddContent(10, (string)localizer["Resellers"]);
                    crumbs.CloseElement();
                    crumbs.CloseElement();

                    crumbs.OpenElement(12, "li");
                    crumbs.AddAttribute(13, "class", "breadcrumb-item text-muted");
                    crumbs.OpenElement(14, "a");
                    crumbs.AddAttribute(15, "href", $"/Resellers/{ResellerId}");
                    crumbs.AddAttribute(16, "class", "text-muted text-hover-primary");
                    // reseller is null until OnInitializedAsync finishes, so this crumb first
                    // renders with empty text and fills in on the next render.
                    crumbs.AddContent(17, reseller?.CompanyName);
                    crumbs.CloseElement();
                    crumbs.CloseElement();

                    crumbs.OpenElement(19, "li");
                    crumbs.AddAttribute(20, "class", "breadcrumb-item text-muted");
                    crumbs.OpenElement(21, "a");
                    crumbs.AddAttribute(22, "href", $"/Resellers/{ResellerId}/Customers");
                    crumbs.AddAttribute(23, "class", "text-muted text-hover-primary");
                    crumbs.AddContent(24, (string)localizer["Customers"]);
                    crumbs.CloseElement();
                    crumbs.CloseElement();
                }
                else
                {
                    crumbs.OpenElement(25, "li");
                    crumbs.AddAttribute(26, "class", "breadcrumb-item text-muted");
                    crumbs.OpenElement(27, "a");
                    crumbs.AddAttribute(28, "href", "/Customers");
                    crumbs.AddAttribute(29, "class", "text-gray-600 text-hover-primary");
                    crumbs.AddContent(30, (string)localizer["Customers"]);
                    crumbs.CloseElement();
                    crumbs.CloseElement();
                }

                crumbs.OpenElement(31, "li");
                crumbs.AddAttribute(32, "class", "breadcrumb-item text-dark");
                crumbs.AddContent(33, (string)localizer["ImportCustomer"]);
                crumbs.CloseElement();
                crumbs.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "id", "kt_app_content");
            builder.AddAttribute(37, "class", "app-content flex-column-fluid");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "id", "kt_app_content_container");
            builder.AddAttribute(40, "class", "app-container container-xxl");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "card");

            // Three states: a spinner while loading, a message when no instance survived
            // filtering, and the search plus table otherwise.
            if (isInitializing)
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "card-body pt-0");
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "d-flex justify-content-center pt-10 mb-10");
                builder.OpenComponent<LoadingSpinner>(47);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (!providerInstances.Any())
            {
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "card-body pt-0");
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "mt-5");
                builder.OpenElement(52, "h2");
                builder.AddAttribute(53, "class", "d-flex justify-content-center pt-5");
                builder.AddContent(54, (string)localizer["NoProviderInstancesToImportCustomers"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "card-header border-0 pt-6");
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "card-title mw-100 col-12 w-sm-unset d-flex flex-column flex-sm-row");
                // Search controls are left out in the same state where the body below shows a
                // warning in place of the table.
                if (!resellerHasNoRelationWithCSP)
                {
                    builder.OpenComponent<SearchBox>(59);
                    builder.AddComponentParameter(60, "IsFetchingResults", isFetching);
                    // No minimum is set on the box itself. The three-character rule lives in
                    // CanFetchCustomers and applies only to a reseller user on a Direct tier
                    // instance.
                    builder.AddComponentParameter(61, "MinSearchLength", (int?)0);
                    builder.AddComponentParameter(62, "SearchPlaceholder", (string)localizer[GetSearchTip(searchField)]);
                    builder.AddComponentParameter(63, "SearchEventCallback",
                        EventCallback.Factory.Create<string>(this, SearchCustomers));
                    builder.AddComponentParameter(64, "InputCssClasses", "form-control form-control-sm w-250px ps-9");
                    builder.AddAttribute(65, "IconElement", (RenderFragment)(icon =>
                    {
                        icon.AddMarkupContent(66,
                            "<span class=\"svg-icon svg-icon-3 position-absolute ms-3 z-index-6\"><i class=\"ki-duotone ki-magnifier\"><span class=\"path1\"></span>\n                                            <span class=\"path2\"></span></i></span>");
                    }));
                    builder.AddAttribute(67, "SearchByElement", (RenderFragment)(searchBy =>
                    {
                        searchBy.OpenElement(68, "select");
                        searchBy.AddAttribute(69, "class", "form-select form-select-sm w-150px");
                        // Changing the field reloads page 1 only when a search value is already
                        // set; see ChangeSearchField.
                        searchBy.AddAttribute(70, "onchange",
                            EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeSearchField));
                        searchBy.AddAttribute(71, "value", searchField);
                        searchBy.AddAttribute(72, "disabled", isFetching);
                        searchBy.OpenElement(73, "option");
                        searchBy.AddAttribute(74, "value", "CompanyName");
                        searchBy.AddContent(75, (string)localizer["CompanyName"]);
                        searchBy.CloseElement();
                        searchBy.OpenElement(77, "option");
                        searchBy.AddAttribute(78, "value", "Domain");
                        searchBy.AddContent(79, (string)localizer["Domain"]);
                        searchBy.CloseElement();
                        searchBy.CloseElement();
                    }));
                    builder.CloseComponent();
                }

                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "ps-0 ps-sm-3 col-sm-auto col-12 my-1");
                builder.OpenElement(82, "select");
                // Option values are instance Ids. ChangeProviderInstance parses the selected value
                // back to a Guid and looks it up in providerInstances.
                builder.AddAttribute(83, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeProviderInstance));
                // This branch runs only when providerInstances has items, and
                // currentProviderInstance was set to the first of them, so it is not null here.
                builder.AddAttribute(84, "value", currentProviderInstance!.Id);
                builder.AddAttribute(85, "disabled", isFetching);
                builder.AddAttribute(86, "class", "form-select form-select-sm");
                foreach (var providerInstance in providerInstances)
                {
                    builder.OpenElement(87, "option");
                    builder.AddAttribute(88, "value", providerInstance.Id);
                    // Each option shows the alias followed by the provider name in parentheses;
                    // for example, alias Main with provider name X reads "Main (X)".
                    builder.AddContent(89, providerInstance.Alias);
                    builder.AddContent(90, " (");
                    builder.AddContent(91, providerInstance.Provider.Name);
                    builder.AddContent(92, ")");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(93, "div");
                builder.AddAttribute(94, "class", "card-body pt-0");
                if (resellerHasNoRelationWithCSP)
                {
                    // Reseller users get plain text. Other roles get markup whose
                    // {relationshipLink} placeholder is replaced with the relative path to the
                    // relationship request page, rendered as raw HTML through MarkupString.
                    if (isReseller)
                    {
                        builder.OpenComponent<Notice>(95);
                        builder.AddComponentParameter(96, "Type", NoticeType.Warning);
                        builder.AddComponentParameter(97, "AdditionalClasses", "mb-4");
                        builder.AddAttribute(98, "ChildContent", (RenderFragment)(notice =>
                        {
                            notice.AddContent(99, localizer["ResellerHasNoIndirectResellerIdWarning"].Value);
                        }));
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenComponent<Notice>(100);
                        builder.AddComponentParameter(101, "Type", NoticeType.Warning);
                        builder.AddComponentParameter(102, "AdditionalClasses", "mb-4");
                        builder.AddAttribute(103, "ChildContent", (RenderFragment)(notice =>
                        {
                            notice.AddContent(104, (MarkupString)localizer["ResellerHasNoIndirectResellerIdCspWarning"].Value
                                .Replace("{relationshipLink}", "/Resellers/RequestIndirectResellerRelationship"));
                        }));
                        builder.CloseComponent();
                    }
                }
                else
                {
                    // Each item becomes three cells matching the three column headers from
                    // OnInitialized: company name, domain and an Import button. The click lambda
                    // captures context, so each button imports its own row's customer.
                    RenderFragment<CustomerListItemViewModel> rowTemplate = context => row =>
                    {
                        row.OpenElement(113, "td");
                        row.OpenElement(114, "div");
                        row.AddAttribute(115, "class", "d-flex flex-column");
                        row.OpenElement(116, "div");
                        row.AddAttribute(117, "class", "text-gray-800");
                        row.AddContent(118, context.CompanyName);
                        row.CloseElement();
                        row.CloseElement();
                        row.CloseElement();

                        row.OpenElement(120, "td");
                        row.AddAttribute(121, "class", "text-gray-600");
                        row.AddContent(122, context.Domain);
                        row.CloseElement();

                        row.OpenElement(124, "td");
                        row.AddAttribute(125, "class", "text-end");
                        row.OpenElement(126, "button");
                        row.AddAttribute(127, "id", "kt_customer_list_menu");
                        row.AddAttribute(128, "class", "btn btn-sm btn-primary");
                        row.AddAttribute(129, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => ImportCustomer(context)));
                        row.AddContent(130, (string)localizer["Import"]);
                        row.CloseElement();
                        row.CloseElement();
                    };

                    builder.OpenComponent<Table<CustomerListItemViewModel>>(105);
                    builder.AddComponentParameter(106, "Items", customers);
                    builder.AddComponentParameter(107, "DefaultSortFilter", defaultSortFilter);
                    // The table calls FetchCustomers whenever it needs a page, including after
                    // FetchItems(1) from the search and select handlers.
                    builder.AddComponentParameter(108, "OnFetchItems",
                        EventCallback.Factory.Create<TableRequestArgs>(this, FetchCustomers));
                    builder.AddComponentParameter(109, "ColumnHeaders", tableColumnHeaders);
                    builder.AddComponentParameter(110, "HeaderRowClasses",
                        "text-start text-gray-400 fw-bolder fs-7 text-uppercase gs-0");
                    // Evaluated on every render from resultsSearchValue, so the message follows
                    // the last fetch rather than what is currently typed.
                    builder.AddComponentParameter(111, "EmptyStateMessage", EmptyStateMessage());
                    builder.AddComponentParameter(112, "RowTemplate", rowTemplate);
                    builder.AddComponentReferenceCapture(131,
                        value => tableComponent = (Table<CustomerListItemViewModel>)value);
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Rendered outside the card in every state, including while initializing, so
            // importDialog is captured even when the table is not shown. It receives the route
            // ResellerId and the currently selected instance.
            builder.OpenComponent<ImportCustomerDialog>(133);
            builder.AddComponentParameter(134, "ResellerId", ResellerId);
            builder.AddComponentParameter(135, "providerInstance", currentProviderInstance);
            builder.AddComponentReferenceCapture(136, value => importDialog = (ImportCustomerDialog)value);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // A user without Customer.View is sent to /Forbidden. The navigation neither forces a
            // full reload nor replaces the history entry.
            permissions = await claimsTokenService.GetPermissions();
            if (!permissions.Contains("Customer.View"))
            {
                NavigationManager.NavigateTo("/Forbidden", false, false);
            }

            // A Reseller user is scoped to their own context id, whatever ResellerId the route
            // carries; other roles use the route value when one is present.
            var userRole = UserRole.FromName(await claimsTokenService.GetUserRole());
            var userContextId = await claimsTokenService.GetUserContextId();
            if (userRole.Equals(UserRole.Reseller))
            {
                resellerId = userContextId;
                isReseller = true;
            }
            else if (!string.IsNullOrWhiteSpace(ResellerId))
            {
                // Guid.Parse throws a FormatException if the route segment is not a valid Guid.
                resellerId = Guid.Parse(ResellerId);
            }

            var _providerInstances = await providersService.GetAllProviderInstances(ComponentCancellationToken);
            // Only instances whose provider name equals the fixed string are kept; the comparison
            // is ordinal and case-sensitive.
            providerInstances = _providerInstances.Where(pi => pi.Provider.Name.Equals("Microsoft")).ToList();
            if (resellerId != null)
            {
                reseller = await resellersService.GetResellerById((Guid)resellerId!, ComponentCancellationToken);
                // Only reseller-provider links in Success status count. An instance linked to the
                // reseller with any other status is dropped from the list.
                var resellerProviders = reseller.ProviderResellers
                    .Where(pr => pr.Status.Equals(EntityStatus.Success))
                    .Select(pr => pr.ProviderInstanceId);
                providerInstances = providerInstances.Where(p => resellerProviders.Contains(p.Id)).ToList();
            }

            // The first remaining instance is selected. When none remain the value is null, and
            // the render shows the no-instances message instead.
            currentProviderInstance = providerInstances.FirstOrDefault();
            // Runs after selection so the CSP flags describe the instance the page opens on.
            ValidateResellerCspRelation();
            isInitializing = false;
        }

        protected override void OnInitialized()
        {
            // Runs before OnInitializedAsync. The sort and headers are set synchronously because
            // they need no service calls.
            defaultSortFilter = SortFilter.CreateNew("Company.Name");
            tableColumnHeaders =
            [
                TableColumnHeaderModel.CreateNew(localizer["CompanyName"], "Company.Name", "min-w-125px", false, false,
                    ""),
                TableColumnHeaderModel.CreateNew(localizer["Domain"], string.Empty, "min-w-125px", false, false,
                    ""),
                TableColumnHeaderModel.CreateNew(localizer["Actions"], string.Empty, "text-end min-w-70px ", false,
                    false, "")
            ];
        }

        /// <summary>
        /// The parameter shadows the field, so this.searchValue is the stored value. A fetch
        /// happens when the stored value is empty or differs from the new one. For example, stored
        /// "" with new "" still fetches, stored "abc" with new "abc" does not, and stored "abc"
        /// with new "" does.
        /// </summary>
        public async Task SearchCustomers(string searchValue)
        {
            if (string.IsNullOrEmpty(this.searchValue) || !string.Equals(this.searchValue, searchValue))
            {
                this.searchValue = searchValue;
                // The tokens belong to the previous query's pages, so they are cleared before page
                // 1 of the new query is requested.
                tableComponent.ClearContinuationTokens();
                await tableComponent.FetchItems(1);
            }
        }

        private async Task RefreshItems()
        {
            await tableComponent.FetchItems(1);
        }

        /// <summary>
        /// A null request is ignored, leaving customers and resultsSearchValue unchanged.
        /// </summary>
        private async Task FetchCustomers(TableRequestArgs tableRequestArgs)
        {
            if (tableRequestArgs is not null)
            {
                // This local shadows the field, so the reseller filter sent to the service comes
                // only from the route parameter.
                Guid? resellerId = null;

                if (!string.IsNullOrWhiteSpace(ResellerId))
                {
                    resellerId = Guid.Parse(ResellerId);
                }

                // When the rule blocks the search, the table gets an empty collection and no
                // service call is made.
                if (!CanFetchCustomers(searchValue))
                {
                    customers = new PagedCollection<CustomerListItemViewModel>();
                }
                else
                {
                    isFetching = true;

                    // Page 1 never sends a continuation token, so the first page always starts
                    // fresh. Later pages pass the table's token along with its seek operation.
                    customers = await customersService.GetProviderInstanceCustomers(currentProviderInstance!.Id,
                        tableRequestArgs.PageNumber,
                        tableRequestArgs.PageSize, searchField, searchValue,
                        tableRequestArgs.PageNumber != 1 ? tableRequestArgs.ContinuationToken : null,
                        tableRequestArgs.SeekOperation, resellerId is not null ? resellerId.ToString() : null,
                        ComponentCancellationToken);

                    isFetching = false;
                }

                // Recorded in both branches so that EmptyStateMessage reflects the search that
                // produced the current rows.
                resultsSearchValue = searchValue;
            }
        }

        private ImportCustomerDialog importDialog = default!;

        private void ImportCustomer(CustomerListItemViewModel customer)
        {
            // Delegates to the captured dialog, which receives the current provider instance and
            // ResellerId as parameters during render.
            importDialog.ImportCustomer(customer);
        }

        private async Task ChangeSearchField(ChangeEventArgs e)
        {
            if (e is not null && e.Value is not null)
            {
                // The field is updated even when there is no search value, so the next search uses
                // it. A refetch happens only when there is a value to re-run.
                searchField = e.Value.ToString()!;
                if (!string.IsNullOrEmpty(searchValue))
                {
                    tableComponent.ClearContinuationTokens();
                    await RefreshItems();
                }
            }
        }

        private async Task ChangeProviderInstance(ChangeEventArgs e)
        {
            if (e is not null && e.Value is not null)
            {
                // First throws if no instance has the selected Id. The options are built from
                // providerInstances, so a value from the select matches one of them.
                currentProviderInstance =
                    providerInstances.Where(pi => pi.Id.Equals(Guid.Parse(e.Value.ToString()!)))
                        .First();
                // Revalidation may switch the page into the warning state for the new instance
                // before the reload.
                ValidateResellerCspRelation();
                tableComponent.ClearContinuationTokens();
                await RefreshItems();
            }
        }

        /// <summary>
        /// Acts only when a reseller is loaded and an instance is selected; otherwise both flags
        /// keep their current values, which start false.
        /// </summary>
        private void ValidateResellerCspRelation()
        {
            if (reseller is not null && currentProviderInstance is not null)
            {
                var providerInstanceViewModel =
                    JsonConvert.DeserializeObject<Microsoft.RazorClassLibrary.ViewModels.ProviderInstanceViewModel>(
                        currentProviderInstance!.ProviderData);
                // ProviderData is JSON parsed into the library view model to read its Tier. A
                // Direct instance needs no indirect reseller relation, so the warning flag is
                // cleared and the reseller data is not read.
                isDirectProviderInstance = providerInstanceViewModel!.Tier == TenantTier.Direct;
                if (isDirectProviderInstance)
                {
                    resellerHasNoRelationWithCSP = false;
                    return;
                }

                // The instance list was filtered to instances with a Success link for this
                // reseller, so an entry with a matching ProviderInstanceId exists. Its JSON
                // provider data decides the flag: a null IndirectResellerId means no relation.
                var resellerProviderData = JsonConvert.DeserializeObject<MicrosoftReseller>(reseller.ProviderResellers
                    .First(pr => pr.ProviderInstanceId == currentProviderInstance!.Id).ResellerProviderData);
                resellerHasNoRelationWithCSP = resellerProviderData!.IndirectResellerId is null;
            }
        }

        /// <summary>
        /// Returns resource keys, not display text; the caller passes them to the localizer. Any
        /// field other than the two options falls back to "SearchBy".
        /// </summary>
        private string GetSearchTip(string searchField)
        {
            if (string.Equals(searchField, "CompanyName"))
            {
                return "CompanyNameSearchTip";
            }

            if (string.Equals(searchField, "Domain"))
            {
                return "DomainSearchTip";
            }

            return "SearchBy";
        }

        /// <summary>
        /// Null when the last search was allowed to fetch; otherwise the localized hint about the
        /// three-character minimum.
        /// </summary>
        private string? EmptyStateMessage()
        {
            return CanFetchCustomers(resultsSearchValue)
                ? null
                : localizer["SearchAtLeast3Characters"];
        }

        /// <summary>
        /// False only when all three conditions hold: reseller user, Direct tier instance, and a
        /// search value shorter than minSearchLength. For a reseller on a Direct instance, "ab"
        /// gives false and "abc" gives true. For any other case, every value, including "", gives
        /// true.
        /// </summary>
        private bool CanFetchCustomers(string searchValue)
        {
            return !(isReseller && isDirectProviderInstance && (string.IsNullOrEmpty(searchValue) ||
                                                                searchValue.Length < minSearchLength));
        }
    }
}
