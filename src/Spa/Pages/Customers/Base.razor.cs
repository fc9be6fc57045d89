/*
 * One routed page for a customer, used both directly and under a reseller. It loads the customer,
 * the optional reseller and the optional subscription named in the URL, and shows a spinner while
 * they load. It then draws a header with breadcrumbs, a permission-filtered row of tabs, and the
 * child component for the current tab. The tab is never a route parameter: GetCurrentTab reads it
 * from the last segment of the live URL. Subscription data is loaded in three places:
 * OnInitializedAsync on first load, OnParametersSetAsync when SubscriptionId changes, and
 * OnLocationChanged when the URL lands back on a subscription. All three share the isLoading flag,
 * and it keeps their fetches from overlapping.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Resellers;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Spa.Services;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;

namespace Spa.Pages.Customers
{
    #region Customers
    // Every route below maps to this same component, so moving between tabs only updates
    // parameters and the URL and does not create a new page. Route parameters bind to the
    // properties below by name, ignoring case, so {ProviderInstanceId} and {providerInstanceId}
    // fill the same property.
    [Route("/Customers/{id}")]
    #endregion
    #region Customer Account
    [Route("/Customers/{id}/Account")]
    #endregion
    #region Customer Subscriptions
    [Route("/Customers/{id}/Subscriptions")]
    [Route("/Customers/{id}/Offers")]
    #endregion
    #region Customer Users
    [Route("/Customers/{id}/Users")]
    #endregion
    #region Customer GDAP
    [Route("/Customers/{id}/GDAP")]
    #endregion
    #region Customer Licenses
    [Route("/Customers/{id}/Licenses")]
    #endregion
    #region Customer ServiceManagement
    [Route("/Customers/{id}/ServiceManagement")]
    #endregion
    #region Customer Administration
    [Route("/Customers/{id}/Administration")]
    #endregion
    #region Customer Generated Reports
    [Route("/Customers/{id}/GeneratedReports")]
    #endregion
    #region Customer Sync Subscription To Connection
    [Route("/Customers/{id}/Orders/{orderId}/ConnectionMapping")]
    #endregion
    #region Customer Add Subscription
    [Route("/Customers/{id}/Subscriptions/{subscriptionId}/Subscription")]
    [Route("/Customers/{id}/Subscriptions/{subscriptionId}/Upgrade")]
    [Route("/Customers/{id}/Subscriptions/{subscriptionId}/Migrate")]
    [Route("/Customers/{id}/Provider/{providerInstanceId}/Offer/{offerId}/NewSubscription")]
    #endregion
    #region Customer Invoices
    [Route("/Customers/{id}/Invoices")]
    #endregion
    #region Reseller Customers
    [Route("/Resellers/{resellerId}/Customers/{id}")]
    #endregion
    #region Reseller Customers Account
    [Route("/Resellers/{resellerId}/Customers/{id}/Account")]
    #endregion
    #region Reseller Customer GDAP
    [Route("/Resellers/{resellerId}/Customers/{id}/GDAP")]
    #endregion
    #region Reseller Customer Subscriptions
    [Route("/Resellers/{resellerId}/Customers/{id}/Subscriptions")]
    [Route("/Resellers/{resellerId}/Customers/{id}/Offers")]
    #endregion
    #region Reseller Customer Users
    [Route("/Resellers/{resellerId}/Customers/{id}/Users")]
    #endregion
    #region Reseller Customer Licenses
    [Route("/Resellers/{resellerId}/Customers/{id}/Licenses")]
    #endregion
    #region Reseller Customer ServiceManagement
    [Route("/Resellers/{resellerId}/Customers/{id}/ServiceManagement")]
    #endregion
    #region Reseller Customer Administration
    [Route("/Resellers/{resellerId}/Customers/{id}/Administration")]
    #endregion
    #region Reseller Customer Generated Reports
    [Route("/Resellers/{resellerId}/Customers/{id}/GeneratedReports")]
    #endregion
    #region Reseller Customer Add Subscription
    [Route("/Resellers/{resellerId}/Customers/{id}/Subscriptions/{subscriptionId}/Subscription")]
    [Route("/Resellers/{resellerId}/Customers/{id}/Provider/{ProviderInstanceId}/Offer/{OfferId}/NewSubscription")]
    #endregion
    #region Reseller Customer Invoices
    [Route("/Resellers/{resellerId}/Customers/{id}/Invoices")]
    #endregion
    [Layout(typeof(PrivateLayout))]
    public class Base: ComponentWithCancellationToken, IDisposable
    {
        #region Properties
        // Customer id from the URL, as text. It is parsed with Guid.Parse during initialization,
        // so a malformed value throws inside the try block and ends in the error message.
        [Parameter]
        public string Id { get; set; }
        // Set only by the /Resellers/{resellerId}/... routes. When present, it switches links to
        // the reseller URL prefix, adds the reseller breadcrumbs and is passed on to the child
        // components.
        [Parameter]
        public string ResellerId { get; set; }        
        [Parameter]
        public string OfferId { get; set; }
        // Present only on the subscription detail, upgrade and migrate routes.
        // OnParametersSetAsync compares it with the loaded subscription to decide whether to fetch
        // again.
        [Parameter]
        public string SubscriptionId { get; set; }
        [Parameter]
        public string ProviderInstanceId { get; set; }
        [Parameter]
        public string OrderId { get; set; }

        [Inject]
        IClaimsTokenService claimsTokenService { get; set; }
        [Inject]
        ITelemetryService TelemetryService { get; set; }
        [Inject]
        NavigationManager navigationManager { get; set; }
        [Inject]
        IStringLocalizer<Resources> localizer { get; set; }
        [Inject]
        ISubscriptionsService subscriptionsService { get; set; }
        [Inject]
        IResellersService resellersService { get; set; }
        [Inject]
        ICustomersService customersService { get; set; }

        // These start as empty view models rather than null, so members such as CompanyName or
        // Name can be read even when their load was skipped. customer is later replaced by the
        // service result, which is checked for null.
        CustomerViewModel customer = new CustomerViewModel();
        ResellerViewModel reseller = new ResellerViewModel();
        SubscriptionViewModel subscription = new SubscriptionViewModel();

        // When set, rendering shows only its localized message, in place of the page.
        ErrorResponseViewModel? errorResponse { get; set; } 
        // Shared guard between the initial load, LoadSubscription and OnLocationChanged. While
        // true, BuildRenderTree draws only the spinner, and OnLocationChanged does not start
        // another subscription fetch.
        bool isLoading { get; set; } = false;
        UserRole userRole { get; set; }

        // Empty for direct customer routes, and "/Resellers/{ResellerId}" under a reseller. It is
        // the prefix for every tab and breadcrumb href built below.
        string urlContext = string.Empty;
        #endregion Properties


        #region Initial Load
        // Starts as an empty set so that the Contains checks in rendering are valid before the
        // claims are read.
        HashSet<string> permissions { get; set; } = new HashSet<string>();
        // Runs once per component instance, before OnParametersSetAsync. isLoading is set before
        // the first await, so the first render already shows the spinner instead of empty view
        // models.
        protected override async Task OnInitializedAsync()
        {
            isLoading = true;
            permissions = await claimsTokenService.GetPermissions();
            // Navigation is requested with forceLoad false and replace false, so the browser
            // history keeps the customer URL.
            if (!permissions.Contains("Customer.View"))
            {
                navigationManager.NavigateTo("/Forbidden", false, false);
            }

            // With an empty Id, nothing is loaded, no LocationChanged handler is attached and
            // userRole keeps its default value.
            if (!string.IsNullOrWhiteSpace(Id))
            {
                try
                {

                    userRole = UserRole.FromName(await claimsTokenService.GetUserRole());
                    // Attached only on this path, after the Id check. Dispose removes it in every
                    // case, which does nothing when no handler was added.
                    navigationManager.LocationChanged += OnLocationChanged;
                    Guid? resellerId = null;
                    // The reseller is fetched before the customer because its parsed Guid is
                    // passed to GetCustomerById, where null means a direct customer lookup.
                    if (!string.IsNullOrWhiteSpace(ResellerId))
                    {
                        resellerId = Guid.Parse(ResellerId);
                        urlContext = $"/Resellers/{ResellerId}";
                        reseller = await resellersService.GetResellerById((Guid)resellerId!, ComponentCancellationToken);
                    }

                    customer = await customersService.GetCustomerById(Guid.Parse(Id), resellerId, ComponentCancellationToken);

                    // isLoading is left true on this path, so the spinner stays on screen until
                    // the navigation to /PageNotFound replaces the page.
                    if(customer == null)
                    {
                        await TelemetryService.TrackLog($"Could not find customer with id:{Id}", LogEventLevel.Error);
                        navigationManager.NavigateTo("/PageNotFound", false, false);
                        return;
                    }

                    // Loads the subscription for the detail, upgrade and migrate routes. On the
                    // first load, OnParametersSetAsync then finds a matching Id and does not fetch
                    // again.
                    if (!string.IsNullOrWhiteSpace(SubscriptionId))
                    {
                        subscription = await subscriptionsService.GetSubscriptionById(customer!.Id, Guid.Parse(SubscriptionId), ComponentCancellationToken);
                    }

                    // isLoading is cleared only after every fetch has finished, so the first real
                    // render already has the customer, the reseller and the subscription together.
                    isLoading = false;    
                    
                }
                catch (Exception ex)
                {
                    // Any failure in the block ends here, including a FormatException from one of
                    // the Guid.Parse calls. Clearing isLoading lets BuildRenderTree reach the
                    // errorResponse branch.
                    errorResponse = new ErrorResponseViewModel { LocalizedDescription = localizer["ErrorRetreivingCustomerInfo"], CorrelationId = string.Empty };
                    await TelemetryService.TrackException("Error retreiving customer.", ex, LogEventLevel.Fatal);
                    isLoading = false;

                }
            }
            else
            {
                navigationManager.NavigateTo("/PageNotFound", false, false);
            }
        }

        // The comparison is on text, and Guid.ToString() gives lowercase digits with hyphens. For
        // example, a URL id written in uppercase never matches the loaded subscription, so it
        // triggers a fetch on each parameter update.
        protected override async Task OnParametersSetAsync()
        {
            // The tabs share this page: opening another subscription from the list keeps the page and changes SubscriptionId.
            if (customer != null && !string.IsNullOrWhiteSpace(SubscriptionId) && subscription?.Id.ToString() != SubscriptionId)
            {
                await LoadSubscription();
            }
        }

        // Sets isLoading and renders at once so the spinner replaces the old subscription during
        // the fetch. It does not render again at the end: the caller does that, either through
        // Blazor after OnParametersSetAsync or through the RefreshState call in OnLocationChanged.
        async Task LoadSubscription()
        {
            isLoading = true;
            RefreshState();
            subscription = await subscriptionsService.GetSubscriptionById(customer.Id, Guid.Parse(SubscriptionId), ComponentCancellationToken);
            isLoading = false;
        }

        // Removing the handler lets NavigationManager, which outlives this page, stop holding a
        // reference to it and stop calling it after the page is gone.
        public override void Dispose()
        {
            base.Dispose();
            navigationManager.LocationChanged -= OnLocationChanged;
        }

        #endregion Initial Load


        #region Rendering
        // Sequence numbers are hard-coded and distinct across the branches of this method. The
        // error branch uses 85 to 87, above every number used later, so the diff algorithm can
        // match frames correctly when the page switches between spinner, error and content.
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (isLoading)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "container-center");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "d-flex justify-content-center pt-10 mb-10");
                builder.OpenComponent<LoadingSpinner>(4);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // The error check comes after the loading check, so while a load is in progress the
            // spinner wins even if an earlier error is still set.
            if (errorResponse != null)
            {
                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "container-center");
                builder.AddContent(87, errorResponse.LocalizedDescription);
                builder.CloseElement();
                return;
            }

            // The breadcrumb is passed as a RenderFragment. It is therefore built later, inside
            // Subheader's own render, with BuildBreadCrumb's own sequence numbers.
            builder.OpenComponent<Subheader>(5);
            builder.AddAttribute(6, "Title", customer.CompanyName);
            builder.AddAttribute(7, "BreadCrumb", (RenderFragment)BuildBreadCrumb);
            builder.CloseComponent();

            // Computed once here and used both for the active tab and for the switch below, so
            // both agree during one render.
            string currentTab = GetCurrentTab();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "d-flex");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "id", "kt_app_content_container");
            builder.AddAttribute(12, "class", "app-container container-xxl");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "flex-lg-row-fluid");
            builder.OpenElement(15, "ul");
            builder.AddAttribute(16, "class", "nav nav-custom nav-tabs nav-line-tabs nav-line-tabs-2x border-1 border-gray-300 fs-6 fw-bold mb-8");

            AddNavTab(builder, 17, "Account", localizer["Account"], currentTab == "Account");
            // The Subscriptions tab stays highlighted on every page reached from it, such as
            // offers, a new subscription, subscription detail, upgrade, migrate and connection
            // mapping.
            AddNavTab(builder, 18, "Subscriptions", localizer["Subscriptions"],
                currentTab is "Subscriptions" or "Offers" or "NewSubscription" or "Subscription" or "Upgrade" or "ConnectionMapping" or "Migrate");
            AddNavTab(builder, 19, "Users", localizer["Users"], currentTab == "Users");
            AddNavTab(builder, 20, "GDAP", localizer["GDAP"], currentTab == "GDAP");
            AddNavTab(builder, 21, "Licenses", localizer["Licenses"], currentTab == "Licenses");

            // Tabs only control which links appear. The same route can still be opened directly,
            // which is why the switch below checks the same permissions again for Invoices,
            // Administration and GeneratedReports.
            if (permissions.Contains("Customer.Manage") && !userRole.Equals(UserRole.Customer))
            {
                AddNavTab(builder, 22, "ServiceManagement", localizer["ServiceManagement"], currentTab == "ServiceManagement");
            }

            if (permissions.Contains("Reporting.View"))
            {
                AddNavTab(builder, 23, "GeneratedReports", localizer["GeneratedReports"], currentTab == "GeneratedReports");
            }

            if (permissions.Contains("Invoice.View"))
            {
                AddNavTab(builder, 24, "Invoices", localizer["Invoices"], currentTab == "Invoices");
            }

            // This tab needs only ApiAccess.View. The Administration body below also requires the
            // role not to be Customer, so for a Customer-role user the tab shows with no content
            // under it.
            if (permissions.Contains("ApiAccess.View"))
            {
                AddNavTab(builder, 25, "Administration", localizer["Administration"], currentTab == "Administration");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Any value not listed falls to the Account partial, including "Account" itself. For
            // example, a URL ending in a slash gives an empty last segment, which also lands here.
            switch (currentTab)
            {
                case "Subscriptions":
                    builder.OpenComponent<Spa.Pages.Customers.Partials.Subscriptions.List>(30);
                    builder.AddAttribute(31, "Customer", customer);
                    builder.AddAttribute(32, "ResellerId", ResellerId);
                    builder.CloseComponent();
                    break;
                case "Offers":
                    builder.OpenComponent<Spa.Pages.Offers.List>(33);
                    builder.AddAttribute(34, "Customer", customer);
                    builder.AddAttribute(35, "ResellerId", ResellerId);
                    builder.CloseComponent();
                    break;
                case "NewSubscription":
                    builder.OpenComponent<Spa.Pages.Customers.Partials.Subscriptions.Create>(36);
                    builder.AddAttribute(37, "CustomerId", Id);
                    builder.AddAttribute(38, "ResellerId", ResellerId);
                    builder.AddAttribute(39, "OfferId", OfferId);
                    builder.AddAttribute(40, "ProviderInstanceId", ProviderInstanceId);
                    builder.CloseComponent();
                    break;
                case "Subscription":
                    builder.OpenComponent<Spa.Pages.Customers.Partials.Subscriptions.Manage>(41);
                    builder.AddAttribute(42, "Subscription", subscription);
                    builder.CloseComponent();
                    break;
                case "ConnectionMapping":
                    builder.OpenComponent<Spa.Pages.Customers.Partials.Subscriptions.SyncSubscriptionToConnection>(43);
                    builder.AddAttribute(44, "CustomerId", customer.Id.ToString());
                    builder.AddAttribute(45, "OrderId", OrderId);
                    builder.CloseComponent();
                    break;
                case "Upgrade":
                    builder.OpenComponent<Spa.Pages.Customers.Partials.Subscriptions.Upgrade>(46);
                    builder.AddAttribute(47, "Subscription", subscription);
                    builder.AddAttribute(48, "ResellerId", ResellerId);
                    builder.CloseComponent();
                    break;
                case "Users":
                    builder.OpenComponent<Microsoft.RazorClassLibrary.Partials.Customers.Users.List>(49);
                    builder.AddAttribute(50, "Customer", customer);
                    builder.AddAttribute(51, "ResellerId", ResellerId);
                    builder.CloseComponent();
                    break;
                case "GDAP":
                    builder.OpenComponent<Microsoft.RazorClassLibrary.Partials.Customers.GDAP.List>(52);
                    builder.AddAttribute(53, "Customer", customer);
                    builder.CloseComponent();
                    break;
                case "Licenses":
                    builder.OpenComponent<Microsoft.RazorClassLibrary.Partials.Customers.Licenses.List>(54);
                    builder.AddAttribute(55, "Customer", customer);
                    builder.AddAttribute(56, "ResellerId", ResellerId);
                    builder.CloseComponent();
                    break;
                case "ServiceManagement":
                    builder.OpenComponent<Microsoft.RazorClassLibrary.Partials.Customers.ServiceManagement>(57);
                    builder.AddAttribute(58, "Customer", customer);
                    builder.CloseComponent();
                    break;
                case "Migrate":
                    builder.OpenComponent<Microsoft.RazorClassLibrary.Partials.Subscriptions.Migrate>(59);
                    builder.AddAttribute(60, "Subscription", subscription);
                    builder.AddAttribute(61, "ResellerId", ResellerId);
                    builder.CloseComponent();
                    break;
                case "Invoices":
                    // Invoices, Administration and GeneratedReports take ids as nullable Guids,
                    // while the other partials take ResellerId as the raw string.
                    if (permissions.Contains("Invoice.View"))
                    {
                        builder.OpenComponent<Spa.Pages.Invoices.Base>(62);
                        builder.AddAttribute(63, "CustomerId", (Guid?)customer.Id);
                        builder.AddAttribute(64, "ResellerId", GetResellerGuid());
                        builder.CloseComponent();
                    }
                    break;
                case "Administration":
                    // Requires both the permission and a non-Customer role. If either check fails,
                    // nothing is rendered under the tabs.
                    if (permissions.Contains("ApiAccess.View") && !userRole.Equals(UserRole.Customer))
                    {
                        builder.OpenElement(65, "div");
                        builder.AddAttribute(66, "class", "flex-column-fluid");
                        builder.OpenElement(67, "div");
                        builder.AddAttribute(68, "id", "kt_app_content_container");
                        builder.AddAttribute(69, "class", "app-container container-xxl");
                        builder.OpenComponent<Spa.Pages.Settings.Partials.ApiAccess.Details>(70);
                        builder.AddAttribute(71, "ResellerId", GetResellerGuid());
                        builder.AddAttribute(72, "CustomerId", (Guid?)customer.Id);
                        builder.CloseComponent();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    break;
                case "GeneratedReports":
                    if (permissions.Contains("Reporting.View"))
                    {
                        builder.OpenElement(73, "div");
                        builder.AddAttribute(74, "class", "flex-column-fluid");
                        builder.OpenElement(75, "div");
                        builder.AddAttribute(76, "id", "kt_app_content_container");
                        builder.AddAttribute(77, "class", "app-container container-xxl");
                        builder.OpenComponent<Spa.Pages.Reports.GeneratedReports>(78);
                        builder.AddAttribute(79, "CustomerId", (Guid?)customer.Id);
                        builder.AddAttribute(80, "ResellerId", GetResellerGuid());
                        builder.CloseComponent();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    break;
                default:
                    builder.OpenComponent<Spa.Pages.Customers.Partials.Account>(81);
                    builder.AddAttribute(82, "Customer", customer);
                    builder.AddAttribute(83, "ResellerId", ResellerId);
                    // Hands this page instance to the Account partial, which gives the child
                    // access to the page's public members such as RefreshState.
                    builder.AddAttribute(84, "ParentPage", this);
                    builder.CloseComponent();
                    break;
            }
        }

        // Builds the breadcrumb fragment: a chain of root links, then a last plain item for the
        // current tab.
        void BuildBreadCrumb(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "breadcrumb breadcrumb-custom fw-bold fs-7 my-1");

            // Customer-role users get no root links, only the tab item. Every other role gets the
            // Resellers, reseller and Customers links, or just Customers, followed by the customer
            // name.
            if (!userRole.Equals(UserRole.Customer))
            {
                if (!string.IsNullOrWhiteSpace(ResellerId))
                {
                    AddBreadcrumbLink(builder, 2, "/Resellers", localizer["Resellers"], "text-muted text-hover-primary");
                    AddBreadcrumbLink(builder, 3, $"/Resellers/{ResellerId}", reseller.CompanyName, "text-muted text-hover-primary");
                    AddBreadcrumbLink(builder, 4, $"/Resellers/{ResellerId}/Customers", localizer["Customers"], "text-muted text-hover-primary");
                }
                else
                {
                    AddBreadcrumbLink(builder, 5, "/Customers", localizer["Customers"], "text-muted text-hover-primary");
                }

                AddBreadcrumbLink(builder, 6, $"{urlContext}/Customers/{Id}", customer.CompanyName, "text-muted text-hover-primary cursor-pointer");
            }

            // With urlContext "/Resellers/r1" and Id "c1", this gives
            // "/Resellers/r1/Customers/c1/Subscriptions".
            string subscriptionsUrl = $"{urlContext}/Customers/{Id}/Subscriptions";

            // Tabs with no case here, such as ServiceManagement, Upgrade and Migrate, end the
            // breadcrumb at the customer link.
            switch (GetCurrentTab())
            {
                case "Account":
                    AddBreadcrumbItem(builder, 7, localizer["Account"]);
                    break;
                case "Subscriptions":
                    AddBreadcrumbItem(builder, 8, localizer["Subscriptions"]);
                    break;
                case "Users":
                    AddBreadcrumbItem(builder, 9, localizer["Users"]);
                    break;
                case "Offers":
                    AddBreadcrumbLink(builder, 10, subscriptionsUrl, localizer["Subscriptions"], "text-muted text-hover-primary cursor-pointer");
                    AddBreadcrumbItem(builder, 11, localizer["Offers"]);
                    break;
                case "NewSubscription":
                    AddBreadcrumbLink(builder, 12, subscriptionsUrl, localizer["Subscriptions"], "text-muted text-hover-primary cursor-pointer");
                    AddBreadcrumbLink(builder, 13, $"{urlContext}/Customers/{Id}/Offers", localizer["Offers"], "text-muted text-hover-primary cursor-pointer");
                    AddBreadcrumbItem(builder, 14, localizer["NewSubscription"]);
                    break;
                case "Subscription":
                    AddBreadcrumbLink(builder, 15, subscriptionsUrl, localizer["Subscriptions"], "text-muted text-hover-primary cursor-pointer");
                    // Uses the loaded subscription's name. On the subscription detail route,
                    // initialization or OnParametersSetAsync has already filled it.
                    AddBreadcrumbItem(builder, 16, subscription.Name);
                    break;
                case "GDAP":
                    AddBreadcrumbItem(builder, 17, localizer["GDAP"]);
                    break;
                case "Licenses":
                    AddBreadcrumbItem(builder, 18, localizer["Licenses"]);
                    break;
                case "GeneratedReports":
                    AddBreadcrumbItem(builder, 19, localizer["GeneratedReports"]);
                    break;
                case "Invoices":
                    AddBreadcrumbItem(builder, 20, localizer["Invoices"]);
                    break;
                case "Administration":
                    AddBreadcrumbItem(builder, 21, localizer["Administration"]);
                    break;
                case "ConnectionMapping":
                    AddBreadcrumbItem(builder, 22, localizer["SyncSubscriptionToConnection"]);
                    break;
            }

            builder.CloseElement();
        }

        // Each call opens a region keyed by the caller's sequence, so the inner numbers 0 to 5 can
        // repeat across calls without clashing in the diff.
        void AddBreadcrumbLink(RenderTreeBuilder builder, int sequence, string href, string text, string linkClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "breadcrumb-item text-muted");
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", href);
            builder.AddAttribute(4, "class", linkClass);
            builder.AddContent(5, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        void AddBreadcrumbItem(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "breadcrumb-item text-dark");
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        // Renders one tab as a link built from urlContext, Id and the tab's route segment. For
        // example, urlContext "" and Id "c1" with tab "Users" give "/Customers/c1/Users".
        void AddNavTab(RenderTreeBuilder builder, int sequence, string tab, string text, bool isActive)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "nav-item");
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", $"{urlContext}/Customers/{Id}/{tab}");
            // When the tab is inactive, the class string ends in a trailing space instead of
            // "active". Browsers ignore that space when they parse the class list.
            builder.AddAttribute(4, "class", "nav-link text-active-primary pb-4 cursor-pointer " + (isActive ? "active" : string.Empty));
            builder.AddContent(5, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        // Returns null off reseller routes. A malformed ResellerId already failed during
        // initialization and set errorResponse, so rendering stops before any call that reaches
        // this parse.
        Guid? GetResellerGuid()
        {
            return !string.IsNullOrWhiteSpace(ResellerId) ? Guid.Parse(ResellerId) : null;
        }
        #endregion Rendering


        #region Helpers
        // Derives the tab from the URL, not from route parameters. "Customers/c1" has 2 segments
        // and "Resellers/r1/Customers/c1" has 4; both mean the Account tab. Otherwise the last
        // segment is used, so "Customers/c1/Subscriptions/s1/Upgrade" gives "Upgrade".
        string GetCurrentTab()
        {
            string[]? splitUrl = GetSplitUrl();

            // No route has exactly 2 or 4 segments with a tab name at the end, so these lengths
            // mark the bare customer URL.
            if (splitUrl.Length == 2 || splitUrl.Length == 4)
                return "Account";

            return splitUrl.Last();
        }

        // Wraps NavigationManager.NavigateTo with forceLoad false and replace false, the same
        // arguments the page passes elsewhere.
        void NavigateTo(string url)
        {
            navigationManager.NavigateTo(url, false, false);
        }

        // Raised by NavigationManager on every in-app navigation, including moves between tabs of
        // this same page, and possibly outside the renderer's synchronization context.
        void OnLocationChanged(object? sender, LocationChangedEventArgs args)
        {
            //We need to invoke the state changed on the UI thread. Hence the InvokeAsync(()) method
            InvokeAsync(async () =>
            {
                // A one-millisecond delay runs before the URL and isLoading are read.
                await Task.Delay(1);
                // Back on a subscription from another of its tabs (an upgrade, the list): show it as it is stored now.
                if (GetCurrentTab() == "Subscription" && !isLoading)
                {
                    await LoadSubscription();
                }
                RefreshState();
            });
        }

        // Public wrapper around StateHasChanged, also called by LoadSubscription before its fetch
        // so the spinner appears right away.
        public void RefreshState()
        {
            this.StateHasChanged();
        }

        // Works on the base-relative path, which has no leading slash, so the first segment is
        // "Customers" or "Resellers".
        string[] GetSplitUrl()
        {
            // The query string is cut off before splitting on '/'. For example,
            // "Customers/c1/Invoices?page=2" becomes ["Customers", "c1", "Invoices"].
            string[] splitUrl = navigationManager.ToBaseRelativePath(navigationManager.Uri).Split('?')[0].Split('/');
            return splitUrl;
        }
        #endregion Methods
    }
}
