/*
 * Renders a customer's subscriptions page as a Blazor component built by hand with
 * RenderTreeBuilder: a card of active orders, an informational notice, a searchable and filterable
 * subscriptions table, and five action modals placed after the page container. OnInitializedAsync
 * loads permissions, the user role, active orders and provider instances, then clears
 * isInitializing so both cards swap their spinners for tables. The subscriptions table pulls each
 * page through FetchSubscriptions, which reads the current search text, status set and offer-type
 * set held in fields. Search input, the offer-type select, the JavaScript status picker and every
 * modal's completion callback all end in RefreshItems, which reloads the table through its
 * captured reference. The JavaScript-invokable filters are static and reach the live component
 * through the static self field.
 */
#pragma warning disable 1591

namespace Spa.Pages.Customers.Partials.Subscriptions
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.Extensions.Localization;
    using Microsoft.JSInterop;
    using Newtonsoft.Json;
    using BaseRazorClassLibrary.ViewModels.Orders;
    using Spa;
    using Spa.Pages.Customers.Partials.Subscriptions;
    using Spa.Services;
    using BaseRazorClassLibrary.Shared.ResourceFiles;
    using Spa.ViewModels.Providers;
    using Generic.RazorClassLibrary.Partials.Subscriptions;
    using System.Globalization;
    using System.Security.Claims;
    using System.Threading;
    using BaseRazorClassLibrary.Constants;
    using BaseRazorClassLibrary.Enumerations;
    using BaseRazorClassLibrary.Models;
    using BaseRazorClassLibrary.Services;
    using BaseRazorClassLibrary.Shared;
    using BaseRazorClassLibrary.ViewModels.Customers;
    using BaseRazorClassLibrary.ViewModels.Subscriptions;
    using BaseRazorClassLibrary.Partials.Subscriptions;
    using Microsoft.RazorClassLibrary.Partials.Subscriptions;
    using Generic.RazorClassLibrary.Partials.Subscriptions;
    using BaseRazorClassLibrary.Shared.Layouts;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Renders inside PrivateLayout. ComponentWithCancellationToken supplies the
    /// ComponentCancellationToken used for the active-orders request and a Dispose that this class
    /// overrides.
    /// </summary>
    [Layout(typeof(PrivateLayout))]
    public class List : ComponentWithCancellationToken, IDisposable
    {
        /// <summary>
        /// Empty placeholder span emitted as raw markup in cells that have no value, such as a
        /// missing renewal date or a term of NoTerm.
        /// </summary>
        private const string NoValueMarkup = "<span class=\"no-value\"></span>";

        /// <summary>
        /// Static handle used by the [JSInvokable] static filter methods, which have no instance of
        /// their own. It is assigned in OnInitializedAsync, so it refers to the most recently
        /// initialized instance of this component.
        /// </summary>
        private static List self;
        #region - Parameters -

        /// <summary>
        /// Customer whose subscriptions and orders are listed. Its Id goes into every service call
        /// and URL, and its ProviderCustomers drive both the provider-instance lookups and whether
        /// the New Subscription toolbar appears.
        /// </summary>
        [Parameter]
        public CustomerViewModel Customer { get; set; }

        /// <summary>
        /// Optional reseller scope as a string. When it is non-empty it must parse as a GUID for
        /// the orders call, and it switches subscription links to the reseller-prefixed route.
        /// </summary>
        [Parameter]
        public string ResellerId { get; set; }

        #endregion - Parameters -

        #region - Private Members -
        /// <summary>
        /// Active orders loaded once during initialization. The card shows a "no active orders" row
        /// while this is null or its TotalCount is zero.
        /// </summary>
        private PagedCollection<OrderViewModel> orders;
        /// <summary>
        /// Filled by the reference capture in BuildSubscriptionsTable. It stays null until the
        /// table has rendered, which happens only once isInitializing is false.
        /// </summary>
        private Table<SubscriptionListItem> tableComponent;
        /// <summary>
        /// Statuses sent with every subscriptions request. The default of Active, Pending and
        /// Suspended must match the InitialValues given to the status picker, otherwise the picker
        /// and the query disagree on first load.
        /// </summary>
        public HashSet<SubscriptionStatus> filteredStatuses = new HashSet<SubscriptionStatus>
        {
            SubscriptionStatus.Active,
            SubscriptionStatus.Pending,
            SubscriptionStatus.Suspended,
        };

        /// <summary>
        /// Offer types sent with every subscriptions request. It starts with every listed type and
        /// is reset to this same list when "All" is chosen in SelectOfferType, so both lists must
        /// be edited together.
        /// </summary>
        public HashSet<OfferType> filteredOfferTypes = new HashSet<OfferType>
        {
            OfferType.LicenseLegacy,
            OfferType.SoftwareSubscription,
            OfferType.PerpetualSoftware,
            OfferType.License,
            OfferType.AzurePlan,
            OfferType.AzureReservation,
            OfferType.AzureLegacy,
            OfferType.AzureSavingsPlan,
            OfferType.Marketplace
        };

        /// <summary>
        /// Current page of subscriptions handed to the table as Items; FetchSubscriptions replaces
        /// it on each fetch.
        /// </summary>
        private PagedCollection<SubscriptionListItem> subscriptions;
        /// <summary>
        /// Last search text applied. SearchSubscriptions compares against it so that repeating the
        /// same search does not trigger a reload.
        /// </summary>
        private string searchValue;
        private SortFilter defaultSortFilter;
        /// <summary>
        /// Column headers for the subscriptions table, in the same order as the cells
        /// BuildSubscriptionRow emits: name, status, start date, renewal, term, quantity, then
        /// price and an optional actions column.
        /// </summary>
        private List<TableColumnHeaderModel> tableColumnHeaders;
        /// <summary>
        /// Maps a lower-cased billing frequency name to its localization key. For example "Annual"
        /// becomes "annual" and resolves to the resource "paid_annual".
        /// </summary>
        private readonly Dictionary<string, string> billingFrequencyMap = new()
        {
            { "monthly", "paid_monthly" },
            { "annual", "paid_annual" },
            { "triennial", "paid_triennial" },
            { "onetime", "paid_onetime" },
            { "biennial", "paid_biennial" }
        };
        /// <summary>
        /// Provider instances keyed by their Id, loaded during initialization. A row gets an
        /// actions menu only when its ProviderInstanceId is found here.
        /// </summary>
        private Dictionary<Guid, ProviderInstanceViewModel> providerInstances = new Dictionary<Guid, ProviderInstanceViewModel>();
        /// <summary>
        /// While true, both cards show a loading spinner and the New Subscription toolbar is
        /// hidden; OnInitializedAsync sets it to false as its last step.
        /// </summary>
        private bool isInitializing = true;
        /// <summary>
        /// Role read from the claims token during initialization. It chooses which price a row
        /// shows and which info text the Price header carries.
        /// </summary>
        private UserRole userRole = default!;
        /// <summary>
        /// Modal references captured in BuildModal. The Open* and ReactivateSubscription handlers
        /// call through them, so the modals must have rendered before any action menu is used.
        /// </summary>
        private Cancel cancelComponent;
        private Suspend suspendComponent;
        private Reactivate reactivateComponent;
        private SyncSubscription syncSubscriptionComponent;
        private GrantOwnerAccess grantOwnerAccessComponent;
        /// <summary>
        /// Permission names from the claims token. They gate page access, the actions column, the
        /// row actions menu and the visibility of the New Subscription toolbar.
        /// </summary>
        private HashSet<string> permissions;
        /// <summary>
        /// Token source for the latest subscriptions fetch. It is replaced on each fetch and
        /// cancelled again in Dispose.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Selected value of the category select. "All" is the sentinel shared by the first option
        /// and by SelectOfferType.
        /// </summary>
        private string selectedOfferType = "All";
        #endregion - Private Members -

        #region - Dependency Injection -
        [Inject]
        private IProvidersService providersService { get; set; }
        [Inject]
        private IJSRuntime jsRuntime { get; set; }
        [Inject]
        private IDateTimeService dateTimeService { get; set; }
        [Inject]
        private IClaimsTokenService claimsTokenService { get; set; }
        [Inject]
        private ISubscriptionsService subscriptionService { get; set; }
        [Inject]
        private IOrdersService ordersService { get; set; }
        [Inject]
        private NavigationManager navigationManager { get; set; }
        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; }
        #endregion - Dependency Injection -

        #region - Rendering -

        /// <summary>
        /// Nesting is container div, content div, list div, holding the orders card, the notice and
        /// the subscriptions card. The modals are added after those three elements close, so they
        /// sit outside the page container but are rendered on every pass.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex-column-fluid");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", "kt_app_content");
            builder.AddAttribute(4, "class", "app-content flex-column-fluid");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "id", "kt_subscriptions_list");
            builder.AddAttribute(7, "class", "app-container container-xxl");

            // Each helper call is wrapped in its own region, so the helper can number its frames
            // from zero without clashing with the sequence numbers used here.
            builder.OpenRegion(8);
            BuildActiveOrdersCard(builder);
            builder.CloseRegion();

            // The localized explanation is wrapped in MarkupString, so its HTML is rendered as
            // markup rather than encoded as text.
            RenderFragment noticeContent = noticeBuilder =>
                noticeBuilder.AddContent(0, new MarkupString(localizer["SubscriptionStatusDelayExplanation"].Value));
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "mb-7");
            builder.OpenComponent<Notice>(11);
            builder.AddComponentParameter(12, "Type", BaseRazorClassLibrary.Enums.NoticeType.Info);
            builder.AddComponentParameter(13, "ChildContent", noticeContent);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenRegion(14);
            BuildSubscriptionsCard(builder);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Each modal receives RefreshItems under the callback name it expects, so finishing a
            // cancel, suspend, reactivate, sync or owner-access action reloads the subscriptions
            // table.
            builder.OpenRegion(15);
            BuildModal<Cancel>(builder, "SubscriptionCancelledEventCallback", component => cancelComponent = component);
            builder.CloseRegion();

            builder.OpenRegion(16);
            BuildModal<Suspend>(builder, "SubscriptionSuspendedEventCallback", component => suspendComponent = component);
            builder.CloseRegion();

            builder.OpenRegion(17);
            BuildModal<Reactivate>(builder, "SubscriptionReactivatedEventCallback", component => reactivateComponent = component);
            builder.CloseRegion();

            builder.OpenRegion(18);
            BuildModal<SyncSubscription>(builder, "SubscriptionSyncedEventCallback", component => syncSubscriptionComponent = component);
            builder.CloseRegion();

            builder.OpenRegion(19);
            BuildModal<GrantOwnerAccess>(builder, "OwnerAccessGrantedEventCallback", component => grantOwnerAccessComponent = component);
            builder.CloseRegion();
        }

        /// <summary>
        /// Static helper that centres a LoadingSpinner; both cards render it while isInitializing
        /// is true.
        /// </summary>
        private static void BuildLoadingSpinner(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-center pt-10 mb-10");
            builder.OpenComponent<LoadingSpinner>(2);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Card with a fixed header and a body that holds either the spinner or the active-orders
        /// table, depending on isInitializing.
        /// </summary>
        private void BuildActiveOrdersCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card mb-5 mb-xl-10");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header border-0");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-title");
            builder.OpenElement(6, "h5");
            builder.AddContent(7, localizer["ActiveOrders"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card-body pt-0 pb-0");
            if (isInitializing)
            {
                builder.OpenRegion(10);
                BuildLoadingSpinner(builder);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(11);
                BuildActiveOrdersTable(builder);
                builder.CloseRegion();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Read-only table of the orders loaded during initialization, with five columns and no
        /// sorting.
        /// </summary>
        private void BuildActiveOrdersTable(RenderTreeBuilder builder)
        {
            // Pairs of localization key and CSS classes, one per column. The five entries match
            // the five cells per row and the colspan of the empty-state row.
            var headers = new[]
            {
                ("Name", "min-w-150px"),
                ("Operation", "min-w-100px"),
                ("Status", "min-w-100px"),
                ("OrderDate", "min-w-125px"),
                ("Quantity", "min-w-80px text-end")
            };

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "table-responsive");
            builder.OpenElement(2, "table");
            builder.AddAttribute(3, "class", "table table-row-bordered table-row-gray-100 align-middle gs-0 gy-3 fs-6");
            builder.OpenElement(4, "thead");
            builder.OpenElement(5, "tr");
            builder.AddAttribute(6, "class", "text-start text-gray-400 fw-bolder fs-7 text-uppercase gs-0");
            // Sequence numbers repeat on each loop pass; Blazor expects this and matches the
            // headers by position.
            foreach (var (resourceKey, cssClasses) in headers)
            {
                builder.OpenElement(7, "th");
                builder.AddAttribute(8, "class", cssClasses + " sorting_disabled");
                builder.AddContent(9, localizer[resourceKey].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "tbody");
            builder.AddAttribute(11, "class", "fw-bold text-gray-600");
            // A null collection and a zero TotalCount both fall through to the single "no active
            // orders" row.
            if (orders != null && orders.TotalCount > 0)
            {
                foreach (var order in orders.Items)
                {
                    builder.OpenElement(12, "tr");

                    builder.OpenElement(13, "td");
                    builder.AddContent(14, order.SubscriptionName);
                    builder.CloseElement();

                    builder.OpenElement(15, "td");
                    builder.OpenElement(16, "span");
                    builder.AddAttribute(17, "class", "badge badge-light");
                    builder.AddContent(18, localizer[order.Operation.Name].Value);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(19, "td");
                    builder.OpenElement(20, "span");
                    // Badge colour comes from MappersToCss.OrderStatusMapper, looked up by the
                    // order status, and the status name also serves as the localization key.
                    builder.AddAttribute(21, "class", "badge " + MappersToCss.OrderStatusMapper[order.Status]);
                    builder.AddContent(22, localizer[order.Status.Name].Value);
                    builder.CloseElement();
                    // A tooltip icon is added only when GetOrderTooltipMessage returns text, which
                    // is either an error or an activation link.
                    var tooltipMessage = GetOrderTooltipMessage(order);
                    if (tooltipMessage != null)
                    {
                        builder.OpenComponent<Tooltip>(23);
                        builder.AddComponentParameter(24, "Message", tooltipMessage);
                        builder.CloseComponent();
                    }
                    builder.CloseElement();

                    builder.OpenElement(25, "td");
                    // CreatedDate has already been shifted to the user's local time in
                    // OnInitializedAsync; here it is only formatted, such as "5 Mar 2024 14:30" in
                    // the current culture.
                    builder.AddContent(26, order.CreatedDate.ToString("d MMM yyyy HH:mm", CultureInfo.CurrentCulture));
                    builder.CloseElement();

                    builder.OpenElement(27, "td");
                    builder.AddAttribute(28, "class", "text-end");
                    builder.AddContent(29, order.Quantity);
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            else
            {
                // Empty state: one cell spanning all five columns.
                builder.OpenElement(30, "tr");
                builder.OpenElement(31, "td");
                builder.AddAttribute(32, "valign", "top");
                builder.AddAttribute(33, "colspan", "5");
                builder.AddAttribute(34, "class", "text-center");
                builder.AddContent(35, localizer["NoActiveOrders"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Chooses the tooltip text for an order's status cell. An error message takes precedence
        /// over everything else. Otherwise, a Provisioning order whose ProviderData JSON holds
        /// activation links shows the localized "ActivationLink" text with "{link}" replaced by the
        /// first link. Any other order gets null and no tooltip.
        /// </summary>
        private string GetOrderTooltipMessage(OrderViewModel order)
        {
            if (order.ErrorMessage != null)
            {
                return order.ErrorMessage;
            }

            if (order.Status.Equals(OrderStatus.Provisioning))
            {
                // ProviderData is a JSON string parsed with Newtonsoft.Json into
                // OrderProviderDataViewModel; only its ActivationLinks are read.
                var providerData = JsonConvert.DeserializeObject<BaseRazorClassLibrary.ViewModels.OrderProviderDataViewModel>(order.ProviderData);
                if (providerData != null && providerData.ActivationLinks != null)
                {
                    return localizer["ActivationLink"].Value.Replace("{link}", providerData.ActivationLinks.First());
                }
            }

            return null;
        }

        /// <summary>
        /// Subscriptions card. The header holds search, status and category filters, plus the New
        /// Subscription toolbar when allowed; the body holds the spinner or the paged table.
        /// </summary>
        private void BuildSubscriptionsCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header border-0 pt-6");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-title flex-wrap");

            builder.OpenComponent<SearchBox>(6);
            builder.AddComponentParameter(7, "SearchPlaceholder", localizer["SearchBySubscriptionOfferName"].Value);
            // The SearchBox reports its text to SearchSubscriptions, which reloads only when the
            // text differs from the last search.
            builder.AddComponentParameter(8, "SearchEventCallback", EventCallback.Factory.Create<string>(this, SearchSubscriptions));
            builder.AddComponentParameter(9, "InputCssClasses", "form-control form-control-sm mw-sm-400px ps-13");
            builder.AddComponentParameter(10, "Style", "min-width: 260px;");
            builder.AddComponentParameter(11, "DivClass", "d-flex flex-column ms-sm");
            builder.AddComponentParameter(12, "Label", localizer["Search"].Value);
            builder.CloseComponent();

            builder.OpenRegion(13);
            BuildStatusFilter(builder);
            builder.CloseRegion();

            builder.OpenRegion(14);
            BuildOfferTypeFilter(builder);
            builder.CloseRegion();

            builder.CloseElement();

            // The toolbar appears only after initialization, and only if at least one provider
            // customer has status Success; with none, no way to create a subscription is offered.
            if (Customer.ProviderCustomers.Values.Any(x => x.Status.Equals(EntityStatus.Success)) && !isInitializing)
            {
                builder.OpenRegion(15);
                BuildNewSubscriptionToolbar(builder);
                builder.CloseRegion();
            }
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "card-body pt-0");
            if (isInitializing)
            {
                builder.OpenRegion(18);
                BuildLoadingSpinner(builder);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(19);
                BuildSubscriptionsTable(builder);
                builder.CloseRegion();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Multi-select status filter. The picker runs in JavaScript and reports changes back
        /// through the static SelectSubscriptionStatus and UnselectSubscriptionStatus methods,
        /// named here together with the "Spa" assembly they are looked up in.
        /// </summary>
        private void BuildStatusFilter(RenderTreeBuilder builder)
        {
            RenderFragment statusOptions = optionsBuilder =>
            {
                // Options list every available status sorted by name, not only the three selected
                // by default.
                foreach (var status in SubscriptionStatus.AvailableList().OrderBy(x => x.Name))
                {
                    optionsBuilder.OpenElement(0, "option");
                    optionsBuilder.AddAttribute(1, "value", status);
                    optionsBuilder.AddContent(2, localizer[status.Name].Value);
                    optionsBuilder.CloseElement();
                }
            };

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column ms-sm-5");
            builder.AddAttribute(2, "style", "min-width: 250px");
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "form-label");
            builder.AddContent(5, localizer["Status"].Value);
            builder.CloseElement();

            builder.OpenComponent<InputSelect2Multiple>(6);
            builder.AddComponentParameter(7, "Assembly", "Spa");
            builder.AddComponentParameter(8, "SelectFunctionName", "SelectSubscriptionStatus");
            builder.AddComponentParameter(9, "UnselectFunctionName", "UnselectSubscriptionStatus");
            // Must list the same statuses as the filteredStatuses default so the picker starts in
            // step with the query.
            builder.AddComponentParameter(10, "InitialValues", new List<string>
            {
                SubscriptionStatus.Active.Name,
                SubscriptionStatus.Pending.Name,
                SubscriptionStatus.Suspended.Name
            });
            builder.AddComponentParameter(11, "InputCssClasses", "form-select form-select-sm");
            builder.AddComponentParameter(12, "id", "selectSubscriptionStatus");
            builder.AddComponentParameter(13, "Placeholder", localizer["FilterByStatus"].Value);
            builder.AddComponentParameter(14, "ChildContent", statusOptions);
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Single-select category filter. Its change handler stores the selection and applies it
        /// through SelectOfferType.
        /// </summary>
        private void BuildOfferTypeFilter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column ms-sm-5");
            builder.AddAttribute(2, "style", "min-width: 180px");
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "form-label");
            builder.AddContent(5, localizer["Category"].Value);
            builder.CloseElement();

            builder.OpenElement(6, "SearchByElement");
            builder.OpenElement(7, "select");
            builder.AddAttribute(8, "class", "form-select form-select-sm w-100");
            // OnOfferTypeChanged receives the option value that is picked and ignores a null
            // value.
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnOfferTypeChanged));
            // Binding value to selectedOfferType keeps the chosen option displayed after a
            // re-render.
            builder.AddAttribute(10, "value", selectedOfferType);

            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", "All");
            builder.AddContent(13, localizer["All"].Value);
            builder.CloseElement();

            // Each option value is the offer type's ToString, which SelectOfferType later passes
            // to OfferType.FromName, so the two must agree on the same text.
            foreach (var offerType in OfferType.AvailableList().OrderBy(x => x.Name))
            {
                builder.OpenElement(14, "option");
                builder.AddAttribute(15, "value", offerType.ToString());
                builder.AddContent(16, localizer[offerType.Name].Value);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Toolbar with a button linking to the offers page for the same route. It stays in the
        /// markup even without the Order.Create permission and is hidden through the d-none class
        /// from HideComponent.
        /// </summary>
        private void BuildNewSubscriptionToolbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card-toolbar col-12 w-sm-unset mw-100 d-flex flex-column ms-sm-5 " + HideComponent("Order.Create"));

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "fs-6 fw-bold text-gray-800 mb-2");
            // The label is transparent, so it only takes up space and lines the button up with the
            // labelled filters beside it.
            builder.AddAttribute(4, "style", "opacity: 0;");
            builder.AddContent(5, localizer["NewSubscription"].Value);
            builder.AddContent(6, ":   ");
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "d-flex flex-column justify-content-end flex-sm-row col-12 w-sm-unset gap-3 gap-sm-6");
            builder.OpenElement(9, "a");
            builder.AddAttribute(10, "href", GetAddSubscriptionUrl());
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "btn btn-primary btn-sm w-100 w-sm-auto d-flex align-items-center justify-content-center");
            builder.AddMarkupContent(13, "<i class=\"ki-duotone ki-plus fs-2\"></i>");
            builder.AddContent(14, localizer["NewSubscription"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Hosts the generic Table component. The table asks for each page through
        /// FetchSubscriptions, renders rows and expandable details through the two templates, and
        /// is captured into tableComponent for RefreshItems.
        /// </summary>
        private void BuildSubscriptionsTable(RenderTreeBuilder builder)
        {
            // Both templates close over the row item, so every row and its expanded details are
            // built from the same SubscriptionListItem.
            RenderFragment<SubscriptionListItem> rowTemplate = subscription => rowBuilder => BuildSubscriptionRow(rowBuilder, subscription);
            RenderFragment<SubscriptionListItem> detailsTemplate = subscription => detailsBuilder => BuildSubscriptionDetails(detailsBuilder, subscription);

            builder.OpenComponent<Table<SubscriptionListItem>>(0);
            // The field is passed by value at render time; after FetchSubscriptions replaces it,
            // the next render hands the table the new page.
            builder.AddComponentParameter(1, "Items", subscriptions);
            builder.AddComponentParameter(2, "DefaultSortFilter", defaultSortFilter);
            builder.AddComponentParameter(3, "FetchItemsEventCallback", EventCallback.Factory.Create<TableRequestArgs>(this, FetchSubscriptions));
            builder.AddComponentParameter(4, "TableColumnHeaders", tableColumnHeaders);
            builder.AddComponentParameter(5, "HeaderCssClasses", "text-start text-gray-600 fw-medium fs-7 text gs-0");
            builder.AddComponentParameter(6, "BodyCssClasses", "fw-medium text-gray-700");
            builder.AddComponentParameter(7, "RowTemplate", rowTemplate);
            builder.AddComponentParameter(8, "ExpandedRowTemplate", detailsTemplate);
            builder.AddComponentReferenceCapture(9, reference => tableComponent = (Table<SubscriptionListItem>)reference);
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one row whose cells line up with tableColumnHeaders. The renewal, term and
        /// quantity cells add "renews to" details only for subscriptions that are both Active and
        /// auto-renewing.
        /// </summary>
        private void BuildSubscriptionRow(RenderTreeBuilder builder, SubscriptionListItem subscription)
        {
            var isActive = subscription.SubscriptionStatus.Equals(SubscriptionStatus.Active);
            var isAutoRenewingActive = subscription.AutoRenewal && isActive;

            // Name cell content: offer name, optional Add-on and Legacy badges, and the
            // subscription name as secondary text.
            RenderFragment nameContent = nameBuilder =>
            {
                nameBuilder.OpenElement(0, "div");
                nameBuilder.AddAttribute(1, "class", "d-flex flex-column justify-content-center");
                nameBuilder.OpenElement(2, "div");
                nameBuilder.AddAttribute(3, "class", "text-gray-800 fw-bold text-hover-primary fs-6");
                nameBuilder.AddContent(4, subscription.OfferName);
                if (subscription.IsAddonOffer)
                {
                    nameBuilder.AddMarkupContent(5, "<span class=\"badge badge-light-primary ms-2\">Add-on</span>");
                }
                // Legacy means AzureLegacy or LicenseLegacy, as decided by IsLegacyOfferType.
                if (IsLegacyOfferType(subscription.OfferType))
                {
                    nameBuilder.AddMarkupContent(6, "<span class=\"badge badge-light-warning ms-2\">Legacy</span>");
                }
                nameBuilder.CloseElement();
                nameBuilder.OpenComponent<TableDescriptionText>(7);
                nameBuilder.AddComponentParameter(8, "Text", subscription.SubscriptionName);
                nameBuilder.CloseComponent();
                nameBuilder.CloseElement();
            };

            // Name
            builder.OpenElement(0, "td");
            builder.OpenComponent<NavLink>(1);
            // Links to the subscription's detail route; for an Azure plan with a parent this is
            // the parent's route (see GetSubscriptionUrl).
            builder.AddComponentParameter(2, "href", GetSubscriptionUrl(subscription));
            builder.AddComponentParameter(3, "Match", NavLinkMatch.All);
            builder.AddComponentParameter(4, "ChildContent", nameContent);
            builder.CloseComponent();
            builder.CloseElement();

            // Status
            builder.OpenElement(5, "td");
            builder.OpenElement(6, "span");
            // Badge colour comes from MappersToCss.SubscriptionStatusMapper, looked up by
            // subscription status.
            builder.AddAttribute(7, "class", "badge " + MappersToCss.SubscriptionStatusMapper[subscription.SubscriptionStatus]);
            builder.AddContent(8, localizer[subscription.SubscriptionStatus.Name].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Start date
            builder.OpenElement(9, "td");
            // The date is formatted as "MMM d, yyyy" in the current culture, and that formatted
            // text is then passed through the localizer before display.
            builder.AddContent(10, localizer[FormatDate(subscription.StartDate)].Value);
            builder.CloseElement();

            // Renewal status
            builder.OpenElement(11, "td");
            // DateTime.MaxValue marks a subscription with no end date. Checking for it first also
            // keeps EndDate.AddDays(1) from going past the largest DateTime value, which would
            // throw.
            if (subscription.EndDate < DateTime.MaxValue)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "d-flex flex-column");
                if (isActive)
                {
                    builder.OpenElement(14, "span");
                    // Only Active subscriptions get the green "auto renews on" or red "expires on"
                    // caption above the date.
                    builder.AddAttribute(15, "class", subscription.AutoRenewal ? "text-success fw-semibold fs-7" : "text-danger fw-semibold fs-7");
                    builder.AddContent(16, localizer[subscription.AutoRenewal ? "AutoRenewsOn" : "ExpiresOn"].Value);
                    builder.CloseElement();
                }
                // The displayed date is the day after EndDate, meaning the day the subscription
                // renews or lapses rather than its last covered day.
                builder.AddContent(17, localizer[FormatDate(subscription.EndDate.AddDays(1))].Value);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(18, NoValueMarkup);
            }
            builder.CloseElement();

            // Term
            builder.OpenElement(19, "td");
            // A NoTerm subscription shows the empty placeholder. Otherwise the term name is shown,
            // with the renewal term under it when the subscription auto-renews and is Active.
            if (subscription.TermDuration.Equals(TermDuration.NoTerm))
            {
                builder.AddMarkupContent(20, NoValueMarkup);
            }
            else
            {
                builder.AddContent(21, localizer[subscription.TermDuration.Name].Value);
                if (isAutoRenewingActive)
                {
                    builder.OpenComponent<TableDescriptionText>(22);
                    builder.AddComponentParameter(23, "Text", $"{localizer["RenewsTo"]} {localizer[subscription.AutoRenewSettings.Term.Name]}");
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();

            // Quantity
            builder.OpenElement(24, "td");
            builder.AddAttribute(25, "class", "text-end");
            // BillingType is re-resolved from its name before the comparison with
            // BillingType.Usage; usage-billed subscriptions show text instead of a number.
            if (BillingType.FromName(subscription.BillingType.Name) == BillingType.Usage)
            {
                builder.AddContent(26, localizer["Usage-based"].Value);
            }
            else if ((subscription.OfferType.Equals(OfferType.License) || subscription.OfferType.Equals(OfferType.LicenseLegacy))
                && subscription.AssignedLicenses.HasValue)
            {
                // License and LicenseLegacy subscriptions with a known AssignedLicenses value show
                // a usage bar; every other case shows the plain quantity.
                builder.OpenRegion(27);
                BuildAssignedLicenses(builder, subscription);
                builder.CloseRegion();
            }
            else
            {
                builder.AddContent(28, subscription.Quantity.ToString());
            }
            // Shown under any of the three quantity forms when the subscription auto-renews and is
            // Active.
            if (isAutoRenewingActive)
            {
                builder.OpenComponent<TableDescriptionText>(29);
                builder.AddComponentParameter(30, "Text", $"{localizer["RenewsTo"]} {subscription.AutoRenewSettings.Quantity}");
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Price
            builder.OpenElement(31, "td");
            builder.AddAttribute(32, "class", "text-end");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "d-flex flex-column justify-content-center");
            // Azure plans show an empty price placeholder; every other offer type shows the
            // computed price followed by a currency symbol.
            if (subscription.OfferType.Equals(OfferType.AzurePlan))
            {
                builder.AddMarkupContent(35, "<div class=\"text-gray-800 no-value\"></div>");
            }
            else
            {
                builder.OpenElement(36, "div");
                // The id includes the subscription Id, so each row's price element has its own id
                // on the page.
                builder.AddAttribute(37, "id", $"subscription-price-{subscription.Id}");
                builder.AddAttribute(38, "class", "text-gray-800");
                builder.AddContent(39, GetPrice(subscription));
                builder.AddContent(40, " ");
                // The currency symbol is looked up in CultureConstants.CurrencyMapping by the list
                // price's currency name, even when GetPrice used the revenue price.
                builder.AddContent(41, CultureConstants.CurrencyMapping[subscription.ListPrice.Currency.Name]);
                builder.CloseElement();
            }
            builder.OpenComponent<TableDescriptionText>(42);
            // Shows the billing frequency text from DisplayBillingFrequency under the price;
            // unmapped frequencies show an empty string.
            builder.AddComponentParameter(43, "Text", DisplayBillingFrequency(subscription.BillingFrequency.Name));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Actions
            builder.OpenElement(44, "td");
            builder.AddAttribute(45, "class", "text-end");
            // The actions menu needs the Subscription.Manage permission, a status other than
            // Deleted, and a loaded provider instance for the row's ProviderInstanceId; otherwise
            // the cell stays empty.
            if (permissions.Contains("Subscription.Manage")
                && !subscription.SubscriptionStatus.Equals(SubscriptionStatus.Deleted)
                && providerInstances.TryGetValue(subscription.ProviderInstanceId, out var providerInstance)
                && providerInstance != null)
            {
                builder.OpenRegion(46);
                BuildSubscriptionActions(builder, subscription, providerInstance);
                builder.CloseRegion();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Formats dates as month abbreviation, day and year in the current culture, for example
        /// "Mar 5, 2024".
        /// </summary>
        private static string FormatDate(DateTime date)
        {
            return date.ToString("MMM d, yyyy", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Draws the assigned-to-total license bar and its "assigned / total" label.
        /// </summary>
        private static void BuildAssignedLicenses(RenderTreeBuilder builder, SubscriptionListItem subscription)
        {
            var assignedLicenses = subscription.AssignedLicenses.Value;
            // A quantity of zero or less gives 0% instead of dividing by zero, which with doubles
            // would produce Infinity or NaN. Example: 3 assigned of 4 gives 75, and 2 of 3 gives
            // 66.666….
            var usagePercentage = subscription.Quantity <= 0
                ? 0d
                : (double)assignedLicenses / subscription.Quantity * 100;
            // Invariant culture keeps a dot as the decimal separator, as CSS widths require, and
            // "0.##" trims the value to at most two decimals: 66.666… becomes "66.67" and 75
            // becomes "75".
            var percentage = usagePercentage.ToString("0.##", CultureInfo.InvariantCulture);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-items-center mb-1 justify-content-between text-nowrap");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "progress w-100px h-8px me-2");
            builder.AddAttribute(4, "data-testid", "assigned-progress-bar");
            builder.AddAttribute(5, "style", "background-color: #e9ecef;");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "progress-bar");
            builder.AddAttribute(8, "role", "progressbar");
            // The same percentage sets the bar width and its aria-valuenow.
            builder.AddAttribute(9, "style", "width: " + percentage + "%;");
            builder.AddAttribute(10, "aria-valuenow", percentage);
            builder.AddAttribute(11, "aria-valuemin", "0");
            builder.AddAttribute(12, "aria-valuemax", "100");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "ms-2 text-end text-nowrap d-inline-block");
            // Can read above 100% when more licenses are assigned than the quantity; the bar width
            // is not clamped.
            builder.AddContent(15, $"{assignedLicenses} / {subscription.Quantity}");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Adds the three-dots menu trigger and a provider-specific actions menu for one row.
        /// </summary>
        private void BuildSubscriptionActions(RenderTreeBuilder builder, SubscriptionListItem subscription, ProviderInstanceViewModel providerInstance)
        {
            // The data-kt-menu attributes make this anchor open the menu component that follows it
            // on click.
            builder.AddMarkupContent(0, "<a id=\"kt_subscriptions_actions\" data-testid=\"kt_subscriptions_actions\" class=\"btn bte-sm btn-icon\" data-kt-menu-trigger=\"click\" data-kt-menu-placement=\"bottom-end\"><i class=\"ki-solid ki-dots-vertical fs-2qx\"></i></a>");
            // Instances whose provider name equals this string get the full menu wired to
            // reactivate, suspend, sync, cancel and grant-owner-access; every other provider gets
            // only cancel.
            if (providerInstance.Provider.Name.Equals("Microsoft"))
            {
                builder.OpenComponent<MicrosoftSubscriptionActions>(1);
                builder.AddComponentParameter(2, "MenuCssClasses", "w-200px py-3");
                builder.AddComponentParameter(3, "ItemsCssClasses", "px-3");
                builder.AddComponentParameter(4, "CustomerId", Customer.Id);
                builder.AddComponentParameter(5, "SubscriptionListItem", subscription);
                builder.AddComponentParameter(6, "ReactivateSubscriptionEventCallback", EventCallback.Factory.Create<SubscriptionListItem>(this, ReactivateSubscription));
                builder.AddComponentParameter(7, "SuspendSubscriptionEventCallback", EventCallback.Factory.Create<SubscriptionListItem>(this, OpenSuspendModal));
                builder.AddComponentParameter(8, "SyncSubscriptionEventCallback", EventCallback.Factory.Create<SubscriptionListItem>(this, OpenSyncSubscriptionModal));
                builder.AddComponentParameter(9, "CancelSubscriptionEventCallback", EventCallback.Factory.Create<SubscriptionListItem>(this, OpenCancelModal));
                builder.AddComponentParameter(10, "OwnerAccessGrantedEventCallback", EventCallback.Factory.Create<SubscriptionListItem>(this, OpenGrantOwnerAccessModal));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<GenericProviderSubscriptionActions>(11);
                builder.AddComponentParameter(12, "MenuCssClasses", "w-200px py-3");
                builder.AddComponentParameter(13, "ItemsCssClasses", "px-3");
                builder.AddComponentParameter(14, "CustomerId", Customer.Id);
                builder.AddComponentParameter(15, "SubscriptionListItem", subscription);
                builder.AddComponentParameter(16, "CancelSubscriptionEventCallback", EventCallback.Factory.Create<SubscriptionListItem>(this, OpenCancelModal));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Expanded-row content with the provider subscription id and the internal id.
        /// </summary>
        private void BuildSubscriptionDetails(RenderTreeBuilder builder, SubscriptionListItem subscription)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "px-8");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ms-4");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex-wrap pt-5");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "fs-6 fw-medium gs-0 gy-2 gx-2 m-0");

            builder.OpenRegion(8);
            BuildDetailRow(builder, "ProviderSubscriptionId", subscription.ProviderSubscriptionId);
            builder.CloseRegion();

            builder.OpenRegion(9);
            // A blank or whitespace internal id is shown as "-".
            BuildDetailRow(builder, "InternalSubscriptionId", string.IsNullOrWhiteSpace(subscription.InternalId) ? "-" : subscription.InternalId);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// One label-and-value row; the label is a localization key and the value is shown as plain
        /// text.
        /// </summary>
        private void BuildDetailRow(RenderTreeBuilder builder, string labelResourceKey, string value)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row mb-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md-3 text-gray-500 min-w-25px w-200px");
            builder.AddContent(4, localizer[labelResourceKey].Value);
            builder.AddContent(5, ": ");
            builder.CloseElement();
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-md-3 text-gray-800 min-w-500px");
            builder.AddContent(8, value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Opens a modal component, passes it RefreshItems under the parameter name it expects, and
        /// stores its reference through captureReference so the Open* handlers can call it later.
        /// </summary>
        private void BuildModal<TComponent>(RenderTreeBuilder builder, string refreshCallbackName, Action<TComponent> captureReference)
            where TComponent : IComponent
        {
            builder.OpenComponent<TComponent>(0);
            builder.AddComponentParameter(1, refreshCallbackName, EventCallback.Factory.Create(this, RefreshItems));
            // The reference object is cast to TComponent, so captureReference must set a field of
            // the same modal type.
            builder.AddComponentReferenceCapture(2, reference => captureReference((TComponent)reference));
            builder.CloseComponent();
        }

        #endregion - Rendering -

        /// <summary>
        /// Order matters here: self and the fixed headers come first, then permissions and role,
        /// which decide the price info text and whether an actions column is added. Active orders
        /// and provider instances are loaded next, and isInitializing is cleared only at the end so
        /// nothing depending on them renders early.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Points the static JS-invokable filters at this instance.
            self = this;
            // The table's initial sort is on Offer.Name, the only header created as sortable.
            defaultSortFilter = SortFilter.CreateNew("Offer.Name");
            tableColumnHeaders = new List<TableColumnHeaderModel>
            {
                TableColumnHeaderModel.CreateNew(localizer["Name"], "Offer.Name", "min-w-150px", true, false, ""),
                TableColumnHeaderModel.CreateNew(localizer["Status"], "Status", "min-w-100px", false, false, ""),
                TableColumnHeaderModel.CreateNew(localizer["StartDate"], "StartDate", "min-w-125px", false, false, ""),
                TableColumnHeaderModel.CreateNew(localizer["Renewal Status"], "Renewal Status", "min-w-125px", false, false, ""),
                TableColumnHeaderModel.CreateNew(localizer["Term"], "Term", "min-w-150px", false, false, ""),
                TableColumnHeaderModel.CreateNew(localizer["Quantity"], "Quantity", "text-end min-w-150px", false, true, localizer["QuantityInfo"])
            };
            permissions = await claimsTokenService.GetPermissions();
            userRole = UserRole.FromName(await claimsTokenService.GetUserRole());
            // CSP and Reseller users get the price info text and Customer users get the cost info
            // text, matching the revenue price or list price chosen in GetPrice; any other role
            // gets no info text.
            var infoText = UserRole.CSP.Equals(userRole) || UserRole.Reseller.Equals(userRole)
                ? localizer["PriceInfo"]
                : UserRole.Customer.Equals(userRole)
                    ? localizer["CostInfo"]
                    : string.Empty;
            tableColumnHeaders.Add(TableColumnHeaderModel.CreateNew(localizer["Price"], string.Empty, "text-end min-w-100px", false, true, infoText));
            if (!permissions.Contains("Subscription.View") || !permissions.Contains("Order.View"))
            {
                navigationManager.NavigateTo("/Forbidden");
            }
            // The actions header is added only with Subscription.Manage.
            if (permissions.Contains("Subscription.Manage"))
            {
                tableColumnHeaders.Add(TableColumnHeaderModel.CreateNew(string.Empty, string.Empty, "text-end min-w-50px", false, false, ""));
            }
            // A non-empty ResellerId must be a valid GUID string, because Guid.Parse throws a
            // FormatException otherwise; an empty one sends null to the orders service.
            Guid? resellerId = !string.IsNullOrEmpty(ResellerId)
                ? Guid.Parse(ResellerId)
                : null;
            // Uses the component's own cancellation token, so leaving the page can abort this
            // request.
            orders = await ordersService.GetActiveOrders(1, 5, null, Customer.Id, resellerId, ComponentCancellationToken);
            // Adjust date time with current user timezone
            foreach (var order in orders.Items)
            {
                order.CreatedDate = await dateTimeService.ToLocalTime(order.CreatedDate);
            }

            // One provider-instance lookup per provider customer, stored by instance Id for the
            // action-menu checks in each row.
            foreach (var providerCustomer in Customer.ProviderCustomers.Values)
            {
                var providerInstance = await providersService.GetProviderInstanceById(providerCustomer.ProviderInstanceId, CancellationToken.None);
                providerInstances.Add(providerInstance.Id, providerInstance);
            }

            // Clearing this lets the next render show both tables, the toolbar and the
            // subscriptions table, whose reference capture then fills tableComponent.
            isInitializing = false;
        }
        /// <summary>
        /// Handles the category select's change event: it stores the new value for the select's
        /// binding and applies it as the offer-type filter.
        /// </summary>
        private async Task OnOfferTypeChanged(ChangeEventArgs e)
        {
            if (e != null && e.Value != null)
            {
                selectedOfferType = e.Value.ToString();
                await SelectOfferType(selectedOfferType);
            }
        }

        /// <summary>
        /// Invoked through self, so it changes the filters of the most recently initialized
        /// instance. "All" restores every offer type; any other name becomes the only type in the
        /// filter. In both cases the table then reloads.
        /// </summary>
        [JSInvokable]
        public static async Task SelectOfferType(string offerTypeName)
        {
            if (offerTypeName == "All")
            {
                self.filteredOfferTypes.Clear();
                self.filteredOfferTypes = new HashSet<OfferType>
                {
                    OfferType.LicenseLegacy,
                    OfferType.SoftwareSubscription,
                    OfferType.PerpetualSoftware,
                    OfferType.License,
                    OfferType.AzurePlan,
                    OfferType.AzureReservation,
                    OfferType.AzureLegacy,
                    OfferType.AzureSavingsPlan,
                    OfferType.Marketplace
                };
            }
            else
            {
                // Parses the name into an OfferType before it replaces the set's contents.
                var selectedOfferType = OfferType.FromName(offerTypeName);
                self.filteredOfferTypes.Clear();
                self.filteredOfferTypes.Add(selectedOfferType);
            }
            await self.RefreshItems();
        }

        /// <summary>
        /// Resolves a frequency name through billingFrequencyMap without regard to case, for
        /// example "Monthly" to the localized "paid_monthly" text; names not in the map give an
        /// empty string.
        /// </summary>
        private string DisplayBillingFrequency(string frequency)
        {
            if (billingFrequencyMap.TryGetValue(frequency.ToLowerInvariant(), out var resourceKey))
            {
                return localizer[resourceKey];
            }

            return string.Empty;
        }

        /// <summary>
        /// Reloads only when the text differs from the stored search, so repeating the same search
        /// costs no request. The first search always reloads because the stored value starts out
        /// null.
        /// </summary>
        public async Task SearchSubscriptions(string searchValue)
        {
            if (this.searchValue == null || !this.searchValue.Equals(searchValue))
            {
                this.searchValue = searchValue;
                await RefreshItems();
            }
        }

        /// <summary>
        /// Called by the table each time it needs a page. The current search, status and offer-type
        /// filters travel with the table's page number, page size and sort. A null request leaves
        /// the current page unchanged.
        /// </summary>
        private async Task FetchSubscriptions(TableRequestArgs tableRequestArgs)
        {
            if (tableRequestArgs != null)
            {
                // Cancels and disposes the previous fetch's token source before creating a new
                // one, so only the newest request keeps an uncancelled token.
                cts?.Cancel();
                cts?.Dispose();
                cts = new CancellationTokenSource();
                subscriptions = await subscriptionService.GetSubscriptions(
                    tableRequestArgs.PageNumber,
                    searchValue,
                    tableRequestArgs.PageSize,
                    tableRequestArgs.SortFilter,
                    filteredStatuses,
                    filteredOfferTypes,
                    Customer.Id,
                    ResellerId,
                    cts.Token);
            }
        }

        /// <summary>
        /// Derives the new-subscription link from the current route by replacing each
        /// "Subscriptions" segment with "Offers", for example "Customers/42/Subscriptions" becomes
        /// "Customers/42/Offers".
        /// </summary>
        private string GetAddSubscriptionUrl()
        {
            var uri = navigationManager.ToBaseRelativePath(navigationManager.Uri);
            return uri.Replace("Subscriptions", "Offers");
        }

        /// <summary>
        /// Returns the Bootstrap d-none class, which hides the element, when the loaded permissions
        /// do not authorize the given permission, and an empty class otherwise.
        /// </summary>
        private string HideComponent(string permission)
        {
            return claimsTokenService.IsAuthorized(permissions!, [permission]) ? string.Empty : "d-none";
        }

        /// <summary>
        /// Builds a subscription's detail route, using the reseller-prefixed form when ResellerId
        /// is set.
        /// </summary>
        private string GetSubscriptionUrl(SubscriptionListItem subscription)
        {
            // An Azure plan with a parent subscription links to the parent's Id; all other
            // subscriptions link to their own Id.
            var subId = OfferType.AzurePlan.Equals(subscription.OfferType) && subscription.ParentSubscriptionId is not null
                ? subscription.ParentSubscriptionId.Value
                : subscription.Id;
            return string.IsNullOrWhiteSpace(ResellerId)
                ? $"/Customers/{Customer.Id.ToString()}/Subscriptions/{subId}/Subscription"
                : $"Resellers/{ResellerId}/Customers/{Customer.Id.ToString()}/Subscriptions/{subId}/Subscription";
        }

        /// <summary>
        /// Opens the cancel modal for the chosen row. When it finishes, the modal calls
        /// RefreshItems through the callback set up in BuildModal.
        /// </summary>
        private async Task OpenCancelModal(SubscriptionListItem subscription)
        {
            await cancelComponent.OpenModal(subscription, Customer.Id);
        }

        private void OpenSuspendModal(SubscriptionListItem subscription)
        {
            suspendComponent.OpenModal(subscription, Customer.Id);
        }

        /// <summary>
        /// Single reload path for search, filters and modal completions. It goes through the
        /// captured table reference, so it requires the subscriptions table to have rendered, and
        /// it passes 1 to the table's FetchItems.
        /// </summary>
        private async Task RefreshItems()
        {
            await tableComponent.FetchItems(1);
        }

        /// <summary>
        /// Hands the row to the reactivate component, which was given RefreshItems to call when it
        /// is done.
        /// </summary>
        private async Task ReactivateSubscription(SubscriptionListItem subscription)
        {
            await reactivateComponent.ReactivateSubscription(subscription, Customer.Id);
        }

        private string GetUpgradeSubscriptionUrl(Guid subscriptionId)
        {
            return $"/Customers/{Customer.Id}/Subscriptions/{subscriptionId}/Upgrade";
        }

        /// <summary>
        /// True only for AzureLegacy and LicenseLegacy, the two types shown with a Legacy badge.
        /// </summary>
        private bool IsLegacyOfferType(OfferType offerType)
        {
            return OfferType.AzureLegacy.Equals(offerType) || OfferType.LicenseLegacy.Equals(offerType);
        }

        private void OpenSyncSubscriptionModal(SubscriptionListItem subscription)
        {
            syncSubscriptionComponent.OpenModal(subscription, Customer.Id);
        }

        /// <summary>
        /// Called from the JavaScript status picker through the "SelectSubscriptionStatus" name set
        /// in BuildStatusFilter. A status that is already in the filter is ignored, so a repeated
        /// select event does not trigger a reload.
        /// </summary>
        [JSInvokable]
        public static async Task SelectSubscriptionStatus(string status)
        {
            var selectedStatus = SubscriptionStatus.FromName(status);
            if (!self.filteredStatuses.Contains(selectedStatus))
            {
                self.filteredStatuses.Add(selectedStatus);
                await self.RefreshItems();
            }
        }

        /// <summary>
        /// Called from the JavaScript status picker through the "UnselectSubscriptionStatus" name
        /// set in BuildStatusFilter. It reloads only when the status was actually in the filter.
        /// </summary>
        [JSInvokable]
        public static async Task UnselectSubscriptionStatus(string status)
        {
            var selectedStatus = SubscriptionStatus.FromName(status);
            if (self.filteredStatuses.Contains(selectedStatus))
            {
                self.filteredStatuses.Remove(selectedStatus);
                await self.RefreshItems();
            }
        }

        private bool IsSubscriptionFromGenericProvider(SubscriptionListItem subscription)
        {
            return providerInstances.TryGetValue(subscription.ProviderInstanceId, out var providerInstance) && providerInstance.Provider.Name.Equals("Generic");
        }

        /// <summary>
        /// CSP and Reseller users see the revenue price and others see the list price. That price
        /// is passed through the term's CalculatePriceWithBillingFrequency with the billing
        /// frequency, then multiplied by the quantity: a per-period value of 10 with quantity 3
        /// shows 30. A quantity of zero or less shows 0.
        /// </summary>
        private decimal GetPrice(SubscriptionListItem subscription)
        {
            var priceToUse = UserRole.CSP.Equals(userRole) || UserRole.Reseller.Equals(userRole)
                ? subscription.RevenuePrice.Value
                : subscription.ListPrice.Value;
            var displayPrice = subscription.TermDuration.CalculatePriceWithBillingFrequency(priceToUse, subscription.BillingFrequency);
            if (subscription.Quantity <= 0) { return decimal.Zero; }
            return displayPrice * subscription.Quantity;
        }

        /// <summary>
        /// Runs the base cleanup first, then cancels and disposes any token source left from the
        /// last subscriptions fetch.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            cts?.Cancel();
            cts?.Dispose();
        }

        /// <summary>
        /// Opens the grant-owner-access modal, which is reachable only from the provider menu that
        /// exposes that action.
        /// </summary>
        private void OpenGrantOwnerAccessModal(SubscriptionListItem subscription)
        {
            grantOwnerAccessComponent.OpenModal(subscription, Customer.Id);
        }
    }
}
