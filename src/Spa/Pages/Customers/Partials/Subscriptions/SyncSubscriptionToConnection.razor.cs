/*
 * Renders a form that links one order's subscription to an external connector connection, after
 * first making sure the order's customer and offer are mapped on that connection.
 * OnInitializedAsync checks the user's permissions and then loads the available connections,
 * followed by the customer, the order and the offer, in that order. Choosing a connection runs an
 * eligibility check for the offer and loads any existing customer and offer mappings into the
 * three connection view models. Three searchable dropdowns fill name-to-id lists that the user
 * picks from, and each pick is stored in the matching view model. Submitting maps the customer,
 * then the offer, then triggers the subscription mapping, and a success modal returns the user to
 * the customer's subscriptions page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Exceptions;
using BaseRazorClassLibrary.Models.Connectors;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Services.Connectors;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Offers;
using BaseRazorClassLibrary.ViewModels.Orders;
using Spa.Services;

namespace Spa.Pages.Customers.Partials.Subscriptions
{
    /// <summary>
    /// Uses the private layout and inherits ComponentCancellationToken from its base class; every
    /// service call in this component passes that token.
    /// </summary>
    [Layout(typeof(PrivateLayout))]
    public class SyncSubscriptionToConnection : ComponentWithCancellationToken
    {
        #region Services

        /// <summary>
        /// Drives every redirect this page makes: to /PageNotFound and /Forbidden during
        /// initialization, and back to the customer's subscriptions page on cancel or after
        /// success.
        /// </summary>
        [Inject]
        NavigationManager navigationManager { get; set; }

        [Inject]
        IStringLocalizer<Resources> localizer { get; set; }

        [Inject]
        IOffersService offersService { get; set; }

        [Inject]
        IOrdersService ordersService { get; set; }

        [Inject]
        ICustomersService customersService { get; set; }

        /// <summary>
        /// These connection services serve different steps: the subscription service searches
        /// contracts and triggers the mapping, the offer service checks eligibility and reads,
        /// searches and creates offer mappings, and the customer service does the same for customer
        /// mappings.
        /// </summary>
        [Inject]
        IConnectionSubscriptionService connectionSubscriptionService { get; set; }

        [Inject]
        IConnectionOfferService connectionOfferService { get; set; }

        [Inject]
        IConnectionCustomerService connectionCustomerService { get; set; }

        /// <summary>
        /// Supplies the list of connections that fills the connection select.
        /// </summary>
        [Inject]
        IConnectorConnectionsService connectorConnectionsService { get; set; }

        [Inject]
        IConnectorsService connectorService { get; set; }

        /// <summary>
        /// Read only during initialization, to get the permission set, the user role and the
        /// reseller context id that is passed to the customer and offer lookups.
        /// </summary>
        [Inject]
        IClaimsTokenService claimsTokenService { get; set; }

        #endregion Services

        #region Parameters

        /// <summary>
        /// Route value kept as a string; GetCustomerAsync parses it as a GUID, and it is also
        /// inserted unchanged into the URL of the subscriptions page.
        /// </summary>
        [Parameter]
        public string CustomerId { get; set; }

        /// <summary>
        /// Parsed into parsedOrderId by GetOrderAsync, and that GUID is what the contract search
        /// and the mapping trigger receive.
        /// </summary>
        [Parameter]
        public string OrderId { get; set; }

        #endregion Parameters

        #region Local variables

        /// <summary>
        /// Stays null until a select value parses as a GUID; the customer, service and contract
        /// sections and the submit button all depend on it being set.
        /// </summary>
        private ConnectorConnectionViewModel connection;
        /// <summary>
        /// Each of the three view models starts empty and is replaced rather than edited when the
        /// connection changes, so a choice made for one connection does not carry over to the next
        /// through these models.
        /// </summary>
        private ConnectionCustomerViewModel connectionCustomerViewModel = new ConnectionCustomerViewModel();
        private ConnectionOfferViewModel connectionOfferViewModel = new ConnectionOfferViewModel();
        private ConnectionSubscriptionViewModel connectionSubscriptionViewModel = new ConnectionSubscriptionViewModel();
        /// <summary>
        /// Filled once from the claims service and checked only by
        /// ValidateUserPermissionsAndRedirectIfNotEnoughPermissions.
        /// </summary>
        private HashSet<string> permissions;
        /// <summary>
        /// Null until initialization succeeds; the render code walks it only when isInitializing is
        /// false.
        /// </summary>
        private List<ConnectorConnectionViewModel> connections;
        /// <summary>
        /// Starts true so that no warning notice appears before a connection has been chosen; only
        /// the eligibility call sets it false.
        /// </summary>
        private bool isOfferSupportedOnConnection = true;
        /// <summary>
        /// Bound one-way to the select's value; holds the chosen connection id in GUID string form,
        /// or null after the empty option is chosen.
        /// </summary>
        private string connectionId;
        /// <summary>
        /// While true, BuildRenderTree skips the form, because offer, order and connections may
        /// still be null.
        /// </summary>
        private bool isInitializing;
        private CustomerViewModel customer;
        private OrderViewModel order;
        private OfferViewModel offer;
        /// <summary>
        /// Each list pairs display text (key) with an external id (value) and feeds one dropdown; a
        /// search replaces the whole list, and loading an existing mapping reduces it to that
        /// single entry.
        /// </summary>
        private List<KeyValuePair<string, string>> connectionCompanyNamesToIds = new List<KeyValuePair<string, string>>();
        private List<KeyValuePair<string, string>> connectionOfferNamesToIds = new List<KeyValuePair<string, string>>();
        private List<KeyValuePair<string, string>> connectionContractNamesToIds = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Each flag is true only while its own search call is pending; IsSearching combines the
        /// three to disable the connection select and the submit button.
        /// </summary>
        private bool isSearchingCustomers;
        private bool isSearchingServices;
        private bool isSearchingContracts;
        /// <summary>
        /// True while a connection change loads eligibility and existing mappings, which shows the
        /// page spinner.
        /// </summary>
        private bool isFetchingExistingMappings;
        private bool isSubmitting;
        private bool showErrorMessage;
        private bool showSuccessMessage;
        /// <summary>
        /// Holds the details shown by the error modal; set by the mapping and trigger methods when
        /// they fail.
        /// </summary>
        private ErrorResponseViewModel errorResponse;
        private Guid? userContextResellerId;
        /// <summary>
        /// Keeps Guid.Empty unless GetOrderAsync actually parses OrderId, because short-circuit
        /// evaluation can skip the TryParse that writes it.
        /// </summary>
        private Guid parsedOrderId;
        /// <summary>
        /// These three are copied from the order's segment, term and billing names and are passed
        /// together to the eligibility and offer-mapping lookups; term and billing are also used as
        /// localizer keys in the offer summary.
        /// </summary>
        private string segment;
        private string termDuration;
        private string billingFrequency;

        #endregion Local variables

        #region Protected methods

        /// <summary>
        /// Builds the markup by hand; the integer passed with each call is a fixed sequence number
        /// that Blazor's diffing uses to match output from the same source position, so loop bodies
        /// reuse their numbers on every pass and gaps in the numbering are harmless.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The offer summary reads offer, order and connections directly, so the form is built
            // only after initialization has filled them.
            if (!isInitializing)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "flex-column-fluid");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "id", "kt_app_content_container");
                builder.AddAttribute(4, "class", "app-container container-xxl");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "d-flex flex-column flex-lg-row");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "flex-lg-row-fluid me-lg-15 order-2 order-lg-1 mb-10 mb-lg-0");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "card mb-5 mb-xl-10");

                // Card header with the localized page title.
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "card-header border-0 py-5");
                builder.OpenElement(13, "h3");
                builder.AddAttribute(14, "class", "card-title align-items-start flex-column");
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "card-label fw-bolder text-dark");
                builder.AddContent(17, localizer["SyncSubscriptionToConnection"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "card-body pt-0");

                // Offer summary block: image, name, provider offer id, term, billing frequency and
                // order quantity.
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "d-flex align-items-center col-md-5 col-lg-5 col-sm-5");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "d-flex flex-center flex-shrink-0 rounded w-100px h-100px w-lg-150px h-lg-150px me-4 mb-4");
                builder.OpenElement(25, "img");
                builder.AddAttribute(26, "class", "mw-75px mw-lg-100px");
                // The image URL comes from the offer model's own GetImageUrl method.
                builder.AddAttribute(27, "src", offer.GetImageUrl());
                builder.AddAttribute(28, "alt", "offer-image");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "d-flex flex-grow-1 flex-column");
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "text-gray-800 fs-2 fw-bolder me-3");
                builder.AddContent(34, offer.Name);
                builder.CloseElement();

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "d-flex flex-stack");
                builder.OpenElement(38, "span");
                builder.AddAttribute(39, "class", "fw-bold text-gray-500");
                builder.AddContent(40, localizer["OfferId"]);
                builder.CloseElement();
                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "fw-bold text-gray-700");
                builder.AddContent(44, offer.ProviderOfferId);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "d-flex flex-stack");
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "fw-bold text-gray-500");
                builder.AddContent(50, localizer["Term"]);
                builder.CloseElement();
                builder.OpenElement(52, "span");
                builder.AddAttribute(53, "class", "fw-bold text-gray-700");
                // termDuration is used as a resource key; IStringLocalizer returns the key text
                // itself when no resource matches, so an unlocalized term name still shows.
                builder.AddContent(54, localizer[termDuration]);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "d-flex flex-stack");
                builder.OpenElement(58, "span");
                builder.AddAttribute(59, "class", "fw-bold text-gray-500");
                builder.AddContent(60, localizer["BillingFrequency"]);
                builder.CloseElement();
                builder.OpenElement(62, "span");
                builder.AddAttribute(63, "class", "fw-bold text-gray-700");
                // billingFrequency is looked up the same way as the term, so it also falls back to
                // its own name.
                builder.AddContent(64, localizer[billingFrequency]);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "d-flex flex-stack");
                builder.OpenElement(68, "span");
                builder.AddAttribute(69, "class", "fw-bold text-gray-500");
                builder.AddContent(70, localizer["Quantity"]);
                builder.CloseElement();
                builder.OpenElement(72, "span");
                builder.AddAttribute(73, "class", "fw-bold text-gray-700");
                // Shows the quantity straight from the loaded order.
                builder.AddContent(74, order.Quantity);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(75, "<div class=\"separator separator-dashed my-6\"></div>");

                builder.OpenElement(76, "h3");
                builder.AddAttribute(77, "class", "mb-2");
                builder.AddContent(78, localizer["Connection"]);
                builder.CloseElement();
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "text-muted fs-6 fw-normal mb-6");
                builder.AddContent(82, localizer["ChooseTheConnection"]);
                builder.CloseElement();

                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "row mb-6");
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "col-lg-5 col-md-5 col-sm-5");
                builder.OpenElement(88, "label");
                builder.AddAttribute(89, "class", "form-label fw-bold fs-6 required");
                builder.AddAttribute(90, "for", "connection");
                builder.AddContent(91, localizer["Connection"]);
                builder.CloseElement();
                // Changing the select calls HandleConnectionChangeEvent, while the value attribute
                // shows connectionId from component state; the select is locked during any search
                // or submission so the connection cannot change under a pending call.
                builder.OpenElement(93, "select");
                builder.AddAttribute(94, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleConnectionChangeEvent));
                builder.AddAttribute(95, "id", "connection");
                builder.AddAttribute(96, "value", connectionId);
                builder.AddAttribute(97, "class", "form-select form-select");
                builder.AddAttribute(98, "disabled", IsSearching() || isSubmitting);
                // The placeholder option has an empty value, which fails GUID parsing in the
                // change handler and clears every connection-dependent field.
                builder.OpenElement(99, "option");
                builder.AddAttribute(100, "value");
                builder.AddAttribute(101, "class", "text-muted");
                builder.AddContent(102, localizer["SelectAnOption"]);
                builder.CloseElement();
                // Each option's value is the connection id and its text reads "Alias
                // (ConnectorName)", so an alias of "Main" on a connector named "Billing" shows as
                // "Main (Billing)"; the list is already sorted by alias.
                foreach (ConnectorConnectionViewModel connectionOption in connections)
                {
                    builder.OpenElement(103, "option");
                    builder.AddAttribute(104, "value", connectionOption.Id);
                    builder.AddContent(105, connectionOption.Alias);
                    builder.AddContent(106, " (");
                    builder.AddContent(107, connectionOption.ConnectorName);
                    builder.AddContent(108, ")");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Shown only after the eligibility call returned false for the chosen connection.
                if (!isOfferSupportedOnConnection)
                {
                    builder.OpenComponent<Notice>(109);
                    builder.AddComponentParameter(110, "Type", NoticeType.Warning);
                    builder.AddAttribute(111, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        childBuilder.AddContent(112, localizer["SelectedOfferIsNotSupportedOnConnectionChooseAnother"]);
                    }));
                    builder.CloseComponent();
                }

                builder.AddMarkupContent(113, "<div class=\"separator separator-dashed my-6\"></div>");

                // The three mapping sections appear only when a connection is chosen and the offer
                // is eligible on it, so the section code can assume connection is not null.
                if (connection is not null && isOfferSupportedOnConnection)
                {
                    builder.OpenElement(114, "h3");
                    builder.AddAttribute(115, "class", "mb-2");
                    builder.AddContent(116, localizer["Customer"]);
                    builder.CloseElement();
                    // Fills the localized description template with the chosen connector's name.
                    string customerDescription = string.Format(localizer["MapCustomerToConnectionCompany"].Value, connection.ConnectorName);
                    builder.OpenElement(117, "div");
                    builder.AddAttribute(118, "class", "text-muted fs-6 fw-normal mb-6");
                    builder.AddContent(119, customerDescription);
                    builder.CloseElement();

                    builder.OpenElement(120, "div");
                    builder.AddAttribute(121, "class", "row mb-6");
                    builder.OpenElement(122, "div");
                    builder.AddAttribute(123, "class", "col-lg-5 col-md-5 col-sm-5");
                    builder.OpenElement(124, "label");
                    builder.AddAttribute(125, "class", "form-label fw-bold fs-6 required");
                    builder.AddAttribute(126, "for", "customer-company-input");
                    builder.AddContent(127, localizer["Company"]);
                    builder.CloseElement();
                    // Company picker: typing calls GetAndSearchCompaniesAsync, and it is disabled
                    // once the customer already has a mapping on this connection, so an existing
                    // mapping is shown but cannot be replaced here.
                    builder.OpenComponent<SearchableSelect>(129);
                    builder.AddComponentParameter(130, "SearchCallback", EventCallback.Factory.Create<string>(this, GetAndSearchCompaniesAsync));
                    builder.AddComponentParameter(131, "SearchPlaceholder", localizer["SelectAnOption"].Value);
                    builder.AddComponentParameter(132, "IsSearching", isSearchingCustomers);
                    builder.AddComponentParameter(133, "SelectOptionText", connectionCustomerViewModel.TextToDisplayIfMapped);
                    builder.AddComponentParameter(134, "IsDisabled", connectionCustomerViewModel.IsMapped);
                    builder.AddComponentParameter(135, "ParentElementSelector", "div.col-lg-5");
                    builder.AddComponentParameter(136, "InputId", "customer-company-input");
                    // Builds the dropdown's buttons from connectionCompanyNamesToIds on every
                    // render, so a new search result appears on the next render.
                    builder.AddAttribute(137, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        if (connectionCompanyNamesToIds is null)
                        {
                            return;
                        }

                        // Ensures at most one button is marked active even when several entries
                        // share the selected id; the first match wins.
                        bool activeItemFound = false;
                        // The placeholder entry is offered only for an unmapped customer; clicking
                        // it stores the placeholder text with a null value, which clears the
                        // selection and keeps submit disabled.
                        if (!connectionCustomerViewModel.IsMapped)
                        {
                            string selectAnOptionText = localizer["SelectAnOption"];
                            childBuilder.OpenElement(138, "button");
                            childBuilder.AddAttribute(139, "class", "dropdown-item text-muted");
                            childBuilder.AddAttribute(140, "style", "white-space: normal;");
                            childBuilder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickCustomerDropdownItem(selectAnOptionText, null)));
                            childBuilder.AddAttribute(142, "disabled", isSearchingCustomers || isSubmitting);
                            childBuilder.AddContent(143, selectAnOptionText);
                            childBuilder.CloseElement();
                        }

                        foreach ((string text, string value) in connectionCompanyNamesToIds)
                        {
                            string cssClass = "dropdown-item";
                            bool isActive = false;
                            // Marks the entry whose id equals the stored ValueToMap, using an
                            // ordinal, case-sensitive string comparison.
                            if (!activeItemFound && connectionCustomerViewModel.ValueToMap is not null && connectionCustomerViewModel.ValueToMap.Equals(value))
                            {
                                activeItemFound = true;
                                isActive = true;
                                cssClass += " active";
                            }

                            childBuilder.OpenElement(144, "button");
                            childBuilder.AddAttribute(145, "class", cssClass);
                            childBuilder.AddAttribute(146, "style", "white-space: normal;");
                            // The foreach variables are fresh on each pass, so every button's
                            // handler captures its own text and id pair.
                            childBuilder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickCustomerDropdownItem(text, value)));
                            // Entries are also locked while the customer is already mapped,
                            // matching the disabled picker.
                            childBuilder.AddAttribute(148, "disabled", isSearchingCustomers || isSubmitting || connectionCustomerViewModel.IsMapped);
                            childBuilder.AddAttribute(149, "aria-selected", isActive);
                            // Company entries show both name and id, for example "North - 42",
                            // which tells apart companies that share a name.
                            childBuilder.AddContent(150, $"{text} - {value}");
                            childBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(151, "<div class=\"separator separator-dashed my-6\"></div>");

                    builder.OpenElement(152, "h3");
                    builder.AddAttribute(153, "class", "mb-2");
                    builder.AddContent(154, localizer["Service"]);
                    builder.CloseElement();
                    string serviceDescription = string.Format(localizer["MapOfferToConnection"].Value, connection.ConnectorName);
                    builder.OpenElement(155, "div");
                    builder.AddAttribute(156, "class", "text-muted fs-6 fw-normal mb-6");
                    builder.AddContent(157, serviceDescription);
                    builder.CloseElement();

                    builder.OpenElement(158, "div");
                    builder.AddAttribute(159, "class", "row mb-6");
                    builder.OpenElement(160, "div");
                    builder.AddAttribute(161, "class", "col-lg-5 col-md-5 col-sm-5");
                    builder.OpenElement(162, "label");
                    builder.AddAttribute(163, "class", "form-label fw-bold fs-6 required");
                    builder.AddAttribute(164, "for", "service-input");
                    builder.AddContent(165, localizer["Service"]);
                    builder.CloseElement();
                    // Service picker, built the same way as the company picker but searched
                    // through GetAndSearchServicesAsync and locked when the offer is already
                    // mapped on this connection.
                    builder.OpenComponent<SearchableSelect>(167);
                    builder.AddComponentParameter(168, "SearchCallback", EventCallback.Factory.Create<string>(this, GetAndSearchServicesAsync));
                    builder.AddComponentParameter(169, "SearchPlaceholder", localizer["SelectAnOption"].Value);
                    builder.AddComponentParameter(170, "IsSearching", isSearchingServices);
                    builder.AddComponentParameter(171, "SelectOptionText", connectionOfferViewModel.TextToDisplayIfMapped);
                    builder.AddComponentParameter(172, "IsDisabled", connectionOfferViewModel.IsMapped);
                    builder.AddComponentParameter(173, "ParentElementSelector", "div.col-lg-5");
                    builder.AddComponentParameter(174, "InputId", "service-input");
                    // Builds the service buttons from connectionOfferNamesToIds; the placeholder,
                    // active-marking and locking rules are the same as for companies.
                    builder.AddAttribute(175, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        if (connectionOfferNamesToIds is null)
                        {
                            return;
                        }

                        bool activeItemFound = false;
                        if (!connectionOfferViewModel.IsMapped)
                        {
                            string selectAnOptionText = localizer["SelectAnOption"];
                            childBuilder.OpenElement(176, "button");
                            childBuilder.AddAttribute(177, "class", "dropdown-item text-muted");
                            childBuilder.AddAttribute(178, "style", "white-space: normal;");
                            childBuilder.AddAttribute(179, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickOfferDropdownItem(selectAnOptionText, null)));
                            childBuilder.AddAttribute(180, "disabled", isSearchingServices || isSubmitting);
                            childBuilder.AddContent(181, selectAnOptionText);
                            childBuilder.CloseElement();
                        }

                        foreach ((string text, string value) in connectionOfferNamesToIds)
                        {
                            string cssClass = "dropdown-item";
                            bool isActive = false;
                            if (!activeItemFound && connectionOfferViewModel.ValueToMap is not null && connectionOfferViewModel.ValueToMap.Equals(value))
                            {
                                activeItemFound = true;
                                isActive = true;
                                cssClass += " active";
                            }

                            childBuilder.OpenElement(182, "button");
                            childBuilder.AddAttribute(183, "class", cssClass);
                            childBuilder.AddAttribute(184, "style", "white-space: normal;");
                            childBuilder.AddAttribute(185, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickOfferDropdownItem(text, value)));
                            childBuilder.AddAttribute(186, "disabled", isSearchingServices || isSubmitting || connectionOfferViewModel.IsMapped);
                            childBuilder.AddAttribute(187, "aria-selected", isActive);
                            // Service entries show only the name, unlike company entries.
                            childBuilder.AddContent(188, text);
                            childBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(189, "<div class=\"separator separator-dashed my-6\"></div>");

                    builder.OpenElement(190, "h3");
                    builder.AddAttribute(191, "class", "mb-2");
                    builder.AddContent(192, localizer["Contract"]);
                    builder.CloseElement();
                    string contractDescription = string.Format(localizer["MapContractToConnection"].Value, connection.ConnectorName);
                    builder.OpenElement(193, "div");
                    builder.AddAttribute(194, "class", "text-muted fs-6 fw-normal mb-6");
                    builder.AddContent(195, contractDescription);
                    builder.CloseElement();

                    builder.OpenElement(196, "div");
                    builder.AddAttribute(197, "class", "row mb-6");
                    builder.OpenElement(198, "div");
                    builder.AddAttribute(199, "class", "col-lg-5 col-md-5 col-sm-5");
                    builder.OpenElement(200, "label");
                    builder.AddAttribute(201, "class", "form-label fw-bold fs-6 required");
                    builder.AddAttribute(202, "for", "contract-input");
                    builder.AddContent(203, localizer["Contract"]);
                    builder.CloseElement();
                    // Contract picker; the contract search sends the selected company id, so the
                    // picker stays disabled until a company value is set as well as during
                    // submission.
                    builder.OpenComponent<SearchableSelect>(205);
                    builder.AddComponentParameter(206, "SearchCallback", EventCallback.Factory.Create<string>(this, SearchContractsAsync));
                    builder.AddComponentParameter(207, "SearchPlaceholder", localizer["SelectAnOption"].Value);
                    builder.AddComponentParameter(208, "IsSearching", isSearchingContracts);
                    builder.AddComponentParameter(209, "SelectOptionText", connectionSubscriptionViewModel.TextToDisplayIfMapped);
                    builder.AddComponentParameter(210, "IsDisabled", isSubmitting || string.IsNullOrWhiteSpace(connectionCustomerViewModel.ValueToMap));
                    builder.AddComponentParameter(211, "ParentElementSelector", "div.col-lg-5");
                    builder.AddComponentParameter(212, "InputId", "contract-input");
                    // Builds the contract buttons from connectionContractNamesToIds, following the
                    // same placeholder and single-active rules as the other pickers.
                    builder.AddAttribute(213, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        if (connectionContractNamesToIds is null)
                        {
                            return;
                        }

                        bool activeItemFound = false;
                        if (!connectionSubscriptionViewModel.IsMapped)
                        {
                            string selectAnOptionText = localizer["SelectAnOption"];
                            childBuilder.OpenElement(214, "button");
                            childBuilder.AddAttribute(215, "class", "dropdown-item text-muted");
                            childBuilder.AddAttribute(216, "style", "white-space: normal;");
                            childBuilder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickContractDropdownItem(selectAnOptionText, null)));
                            childBuilder.AddAttribute(218, "disabled", isSearchingContracts || isSubmitting);
                            childBuilder.AddContent(219, selectAnOptionText);
                            childBuilder.CloseElement();
                        }

                        foreach ((string text, string value) in connectionContractNamesToIds)
                        {
                            string cssClass = "dropdown-item";
                            bool isActive = false;
                            if (!activeItemFound && connectionSubscriptionViewModel.ValueToMap is not null && connectionSubscriptionViewModel.ValueToMap.Equals(value))
                            {
                                activeItemFound = true;
                                isActive = true;
                                cssClass += " active";
                            }

                            childBuilder.OpenElement(220, "button");
                            childBuilder.AddAttribute(221, "class", cssClass);
                            childBuilder.AddAttribute(222, "style", "white-space: normal;");
                            childBuilder.AddAttribute(223, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickContractDropdownItem(text, value)));
                            // Unlike the other two pickers, contract entries are not locked by an
                            // existing mapping, only by an active search or submission.
                            childBuilder.AddAttribute(224, "disabled", isSearchingContracts || isSubmitting);
                            childBuilder.AddAttribute(225, "aria-selected", isActive);
                            childBuilder.AddContent(226, text);
                            childBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(227, "<div class=\"separator separator-dashed my-6\"></div>");
                }

                // Closes the card body; the footer follows inside the same card.
                builder.CloseElement();

                // Cancel asks for confirmation and then leaves for the subscriptions page without
                // saving anything.
                builder.OpenElement(229, "div");
                builder.AddAttribute(230, "class", "card-footer border-0 d-flex justify-content-end py-6 px-9");
                builder.OpenComponent<ButtonWithConfirmationDialog>(231);
                builder.AddComponentParameter(232, "ButtonCss", "btn btn-light me-2");
                builder.AddComponentParameter(233, "ConfirmationMessage", localizer["AreYouSureYouWantToCancel"].Value);
                builder.AddComponentParameter(234, "ConfirmationYesAction", EventCallback.Factory.Create(this, NavigateToCustomerSubscriptionsPage));
                builder.AddComponentParameter(235, "IconType", IconType.None);
                builder.AddAttribute(236, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.AddContent(237, localizer["Cancel"]);
                }));
                builder.CloseComponent();

                // Submit runs SyncToConnectionAsync and is enabled only with a chosen connection,
                // no pending search or submission, and a customer, service and contract that are
                // each either mapped or picked.
                builder.OpenElement(239, "button");
                builder.AddAttribute(240, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SyncToConnectionAsync));
                builder.AddAttribute(241, "class", "btn btn-primary fw-bolder py-4 px-9");
                builder.AddAttribute(242, "disabled", isSubmitting || IsSearching() || connection is null || !AreCustomerAndServiceAndContractSelected());
                // During submission the label is swapped for a "submitting" text with a small
                // spinner.
                if (isSubmitting)
                {
                    builder.OpenElement(243, "span");
                    builder.AddAttribute(244, "class", "indicator-progress d-flex");
                    builder.AddContent(245, localizer["Submitting"]);
                    builder.OpenComponent<SmallSpinner>(247);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(248, "span");
                    builder.AddAttribute(249, "class", "indicator-label");
                    builder.AddContent(250, localizer["ConfirmSync"]);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The spinner shows alone during initialization; during submission or mapping loads it
            // shows below the form.
            if (isInitializing || isSubmitting || isFetchingExistingMappings)
            {
                builder.OpenElement(251, "div");
                builder.AddAttribute(252, "class", "d-flex justify-content-center pt-10 mb-10");
                builder.OpenComponent<PageSpinner>(253);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Always rendered and shown by showErrorMessage; the message prefers the localized
            // description over the raw one, and closing the modal only clears the flag.
            builder.OpenComponent<ErrorModal>(254);
            builder.AddComponentParameter(255, "Message", errorResponse?.LocalizedDescription ?? errorResponse?.Description);
            builder.AddComponentParameter(256, "CorrelationId", errorResponse?.CorrelationId);
            builder.AddComponentParameter(257, "Show", showErrorMessage);
            builder.AddComponentParameter(258, "OnClosed", EventCallback.Factory.Create(this, () => showErrorMessage = false));
            builder.CloseComponent();

            // Closing the success modal leaves for the subscriptions page, because the mapping
            // continues on the server.
            builder.OpenComponent<SuccessModal>(260);
            builder.AddComponentParameter(261, "Show", showSuccessMessage);
            builder.AddComponentParameter(262, "Message", localizer["SubscriptionMappingStartedInBackground"].Value);
            builder.AddComponentParameter(263, "OnClosed", EventCallback.Factory.Create(this, NavigateToCustomerSubscriptionsPage));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sets isInitializing first because Blazor renders once while this awaited method is still
        /// pending, and that render must not touch the unloaded data.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            isInitializing = true;

            // The permission set, role and reseller context are read before any data call; the
            // reseller id is needed by the customer and offer lookups.
            permissions = await claimsTokenService.GetPermissions();
            string userRole = await claimsTokenService.GetUserRole();
            userContextResellerId = await claimsTokenService.GetUserContextResellerId();

            // Sends users who lack any required permission, or who have the customer role, to the
            // forbidden page.
            ValidateUserPermissionsAndRedirectIfNotEnoughPermissions(userRole);

            // A missing or empty connection list makes the page pointless, so the user goes to the
            // not-found page.
            IEnumerable<ConnectorConnectionViewModel> connectionsInContext = await connectorConnectionsService.GetConnectorConnectionsAsync(ComponentCancellationToken);
            if (connectionsInContext is null || !connectionsInContext.Any())
            {
                navigationManager.NavigateTo("/PageNotFound");
                return;
            }

            // These calls run one after another because each needs the previous result: the order
            // is fetched only for a loaded customer, and the offer lookup needs the order and the
            // customer's id.
            await GetCustomerAsync();
            await GetOrderAsync();
            await GetOfferAsync();

            // Any failed lookup, whether from a bad route value or a missing record, ends in the
            // not-found page.
            if (customer is null || order is null || offer is null)
            {
                navigationManager.NavigateTo("/PageNotFound");
                return;
            }

            // Stores the names used later as lookup criteria and localizer keys; the order's
            // segment, term and billing objects are assumed present here.
            segment = order.Segment.Name;
            termDuration = order.TermDuration.Name;
            billingFrequency = order.BillingFrequency.Name;
            // Sorts the connections by alias for the select.
            connections = connectionsInContext.OrderBy(cc => cc.Alias).ToList();

            // Clearing the flag lets the next render build the full form.
            isInitializing = false;
        }

        /// <summary>
        /// Requires a non-empty role, a loaded permission set holding all seven listed permissions,
        /// and a role other than exactly "customer" (case-sensitive); failing any condition
        /// navigates to the forbidden page.
        /// </summary>
        private void ValidateUserPermissionsAndRedirectIfNotEnoughPermissions(string userRole)
        {
            if (permissions is null
                || string.IsNullOrWhiteSpace(userRole)
                || !permissions.Contains("ConnectorConnections.View")
                || !permissions.Contains("ConnectorConnectionSubscription.Map")
                || !permissions.Contains("ConnectorConnectionsOffer.Map")
                || !permissions.Contains("ConnectorConnectionCustomer.Map")
                || !permissions.Contains("Customer.View")
                || !permissions.Contains("Order.View")
                || !permissions.Contains("Offer.View")
                || userRole.Equals("customer"))
            {
                navigationManager.NavigateTo("/Forbidden");
                return;
            }
        }

        /// <summary>
        /// Builds the return URL from the raw CustomerId route value.
        /// </summary>
        private void NavigateToCustomerSubscriptionsPage()
        {
            navigationManager.NavigateTo($"/Customers/{CustomerId}/Subscriptions");
        }

        /// <summary>
        /// Calls the service only for a non-blank, parseable, non-empty GUID; otherwise customer
        /// stays null and initialization redirects.
        /// </summary>
        private async Task GetCustomerAsync()
        {
            if (!string.IsNullOrWhiteSpace(CustomerId)
                && Guid.TryParse(CustomerId, out Guid parsedCustomerId)
                && parsedCustomerId != Guid.Empty)
            {
                customer = await customersService.GetCustomerById(parsedCustomerId, userContextResellerId, ComponentCancellationToken);
            }
        }

        /// <summary>
        /// Runs only when a customer was loaded; the TryParse writes straight into the
        /// parsedOrderId field that later calls use.
        /// </summary>
        private async Task GetOrderAsync()
        {
            if (customer is not null
                && !string.IsNullOrWhiteSpace(OrderId)
                && Guid.TryParse(OrderId, out parsedOrderId)
                && parsedOrderId != Guid.Empty)
            {
                order = await ordersService.GetOrderByIdAsync(parsedOrderId, ComponentCancellationToken);
            }
        }

        /// <summary>
        /// Skips the lookup when there is no order or the order lacks an offer id, a provider
        /// instance id or a segment, leaving offer null so initialization redirects.
        /// </summary>
        private async Task GetOfferAsync()
        {
            if (order is null || order.OfferId == Guid.Empty || order.ProviderInstanceId == Guid.Empty || order.Segment is null)
            {
                return;
            }

            // The offer is resolved in the context of the order's provider instance, the customer
            // and the reseller, for the order's segment.
            offer = await offersService.GetOfferById(
                offerId: order.OfferId,
                providerInstanceId: order.ProviderInstanceId,
                customerId: customer.Id,
                userContextResellerId: userContextResellerId,
                segment: order.Segment,
                cancellationToken: ComponentCancellationToken
            );
        }

        /// <summary>
        /// Handles a connection choice: a non-GUID value clears everything, and a GUID loads
        /// eligibility and then, if the offer is eligible, the existing customer and offer
        /// mappings.
        /// </summary>
        private async Task HandleConnectionChangeEvent(ChangeEventArgs args)
        {
            // A null value is ignored and leaves all state as it is.
            if (args?.Value is null)
            {
                return;
            }

            // Clears any earlier warning before the new choice is evaluated.
            isOfferSupportedOnConnection = true;

            // The empty placeholder value lands here and resets view models, dropdown lists and
            // the connection.
            if (!Guid.TryParse(args.Value.ToString(), out Guid parsedConnectionId))
            {
                ResetConnectionViewModels();
                ResetDropdownLists();
                ResetConnection();

                return;
            }

            // Shows the spinner while the remote lookups run.
            isFetchingExistingMappings = true;

            // Resolves the chosen id against the loaded list to get the full connection model.
            connection = connections.Find(cc => cc.Id.Equals(parsedConnectionId));
            // Stores the id in GUID string form so the select shows the same value.
            connectionId = parsedConnectionId.ToString();

            // Asks whether the offer, with this order's segment, term and billing frequency, can
            // be mapped on the chosen connection.
            isOfferSupportedOnConnection = await connectionOfferService.GetOfferMappingEligibilityAsync(connection.Id, offer.Id, segment, termDuration, billingFrequency, ComponentCancellationToken);

            // Existing customer and offer mappings are loaded only for an eligible offer, since
            // the mapping sections are hidden otherwise.
            if (isOfferSupportedOnConnection)
            {
                await SetConnectionCustomerViewModelAsync();
                await SetConnectionOfferViewModelAsync();
            }

            // The contract selection is always reset when the connection changes, so a contract
            // from another connection cannot be submitted.
            connectionSubscriptionViewModel = new ConnectionSubscriptionViewModel();

            isFetchingExistingMappings = false;
        }

        /// <summary>
        /// Clears the selected connection and the select's value.
        /// </summary>
        private void ResetConnection()
        {
            connection = null;
            connectionId = null;
        }

        /// <summary>
        /// Replaces all three dropdown lists with empty ones.
        /// </summary>
        private void ResetDropdownLists()
        {
            connectionCompanyNamesToIds = new List<KeyValuePair<string, string>>();
            connectionOfferNamesToIds = new List<KeyValuePair<string, string>>();
            connectionContractNamesToIds = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Replaces all three view models with fresh, empty ones.
        /// </summary>
        private void ResetConnectionViewModels()
        {
            connectionCustomerViewModel = new ConnectionCustomerViewModel();
            connectionOfferViewModel = new ConnectionOfferViewModel();
            connectionSubscriptionViewModel = new ConnectionSubscriptionViewModel();
        }

        /// <summary>
        /// Loads the customer's existing mapping on the chosen connection; with none, it starts a
        /// fresh model that carries only the customer id.
        /// </summary>
        private async Task SetConnectionCustomerViewModelAsync()
        {
            connectionCustomerViewModel = await connectionCustomerService.GetCustomerConnectionMappingAsync(connection.Id, customer.Id, ComponentCancellationToken);

            if (connectionCustomerViewModel is null)
            {
                connectionCustomerViewModel = new ConnectionCustomerViewModel
                {
                    CustomerId = customer.Id
                };
            }

            // For a mapped customer, the model fills its value to map itself and the company list
            // becomes that single entry, so the locked picker shows the existing mapping.
            if (connectionCustomerViewModel.IsMapped)
            {
                connectionCustomerViewModel.SetValueToMapWhenIsMapped();

                connectionCompanyNamesToIds = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>(
                        connectionCustomerViewModel.TextToDisplayIfMapped,
                        connectionCustomerViewModel.ValueToMap
                    )
                };
            }
        }

        /// <summary>
        /// Loads the offer's mapping for this segment, term and billing frequency; with none, it
        /// starts a fresh model with those values and the offer id.
        /// </summary>
        private async Task SetConnectionOfferViewModelAsync()
        {
            connectionOfferViewModel = await connectionOfferService.GetOfferConnectionMappingAsync(connection.Id, offer.Id, segment, termDuration, billingFrequency, ComponentCancellationToken);

            if (connectionOfferViewModel is null)
            {
                connectionOfferViewModel = new ConnectionOfferViewModel
                {
                    OfferId = offer.Id,
                    OfferSegment = segment,
                    OfferTerm = termDuration,
                    OfferBillingFrequency = billingFrequency,
                };
            }

            // For a mapped offer, the service list becomes the single mapped entry, in the same
            // way as for the customer.
            if (connectionOfferViewModel.IsMapped)
            {
                connectionOfferViewModel.SetValueToMapWhenIsMapped();

                connectionOfferNamesToIds = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>(
                        connectionOfferViewModel.TextToDisplayIfMapped,
                        connectionOfferViewModel.ValueToMap
                    )
                };
            }
        }

        /// <summary>
        /// A blank search returns the current list without calling the service; otherwise the list
        /// is replaced by the results sorted by company name, and a null result keeps the previous
        /// list.
        /// </summary>
        private async Task<List<KeyValuePair<string, string>>> GetAndSearchCompaniesAsync(string searchValue)
        {
            if (string.IsNullOrWhiteSpace(searchValue))
            {
                return connectionCompanyNamesToIds;
            }

            isSearchingCustomers = true;

            IEnumerable<ConnectionCustomerViewModel> connectionCustomers = await connectionCustomerService.GetPossibleConnectionCustomersAsync(connection.Id, searchValue, ComponentCancellationToken);
            if (connectionCustomers is not null)
            {
                connectionCompanyNamesToIds = connectionCustomers.Select(
                    customer => new KeyValuePair<string, string>(customer.ConnectionCompanyName, customer.ConnectionCompanyId)
                ).OrderBy(x => x.Key).ToList();
            }

            isSearchingCustomers = false;

            return connectionCompanyNamesToIds;
        }

        /// <summary>
        /// Ignores a blank text and otherwise stores the shown text and the chosen id, which may be
        /// null for the placeholder entry.
        /// </summary>
        private void OnClickCustomerDropdownItem(string text, string value)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            connectionCustomerViewModel.TextToDisplayIfMapped = new string(text);
            connectionCustomerViewModel.ValueToMap = value;
        }

        /// <summary>
        /// Same as the company handler, for the service selection.
        /// </summary>
        private void OnClickOfferDropdownItem(string text, string value)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            connectionOfferViewModel.TextToDisplayIfMapped = new string(text);
            connectionOfferViewModel.ValueToMap = value;
        }

        /// <summary>
        /// Same as the company handler, for the contract selection.
        /// </summary>
        private void OnClickContractDropdownItem(string text, string value)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            connectionSubscriptionViewModel.TextToDisplayIfMapped = new string(text);
            connectionSubscriptionViewModel.ValueToMap = value;
        }

        /// <summary>
        /// Each part counts as selected when it is already mapped or has a non-blank chosen value;
        /// all three must hold to enable submission.
        /// </summary>
        private bool AreCustomerAndServiceAndContractSelected()
        {
            bool customerIsSelected = connectionCustomerViewModel.IsMapped || !string.IsNullOrWhiteSpace(connectionCustomerViewModel.ValueToMap);
            bool serviceIsSelected = connectionOfferViewModel.IsMapped || !string.IsNullOrWhiteSpace(connectionOfferViewModel.ValueToMap);
            bool contractIsSelected = connectionSubscriptionViewModel.IsMapped || !string.IsNullOrWhiteSpace(connectionSubscriptionViewModel.ValueToMap);

            return customerIsSelected && serviceIsSelected && contractIsSelected;
        }

        /// <summary>
        /// Marks the model as mapped and creates the mapping on the connection; on any exception it
        /// fills the error modal, reverts the model's mapped state and returns false.
        /// </summary>
        private async Task<bool> MapCustomerAsync(ConnectionCustomerViewModel connectionCustomerMapping)
        {
            bool couldMap = false;

            try
            {
                connectionCustomerMapping.SetMappedPropertyAndDisplayText();
                await connectionCustomerService.CreateConnectionCustomerMappingAsync(connectionCustomerMapping, connection.Id, ComponentCancellationToken);

                couldMap = true;
            }
            catch (ApiErrorException aee)
            {
                errorResponse = aee.ErrorResponse;
                showErrorMessage = true;
            }
            catch
            {
                errorResponse = new ErrorResponseViewModel()
                {
                    LocalizedDescription = localizer["ErrorCreatingConnectionCustomerMapping"]
                };
                showErrorMessage = true;
            }

            // Reverting keeps the model in its unmapped state so the user can correct it and
            // submit again.
            if (!couldMap)
            {
                connectionCustomerMapping.ResetMappedPropertyAndDisplayText();
            }

            return couldMap;
        }

        /// <summary>
        /// Same pattern as MapCustomerAsync, creating the offer mapping on the connection.
        /// </summary>
        private async Task<bool> MapOfferAsync(ConnectionOfferViewModel connectionOfferMapping)
        {
            bool couldMap = false;

            try
            {
                connectionOfferMapping.SetMappedPropertyAndDisplayText();
                await connectionOfferService.CreateConnectionOfferAsync(connectionOfferMapping, connection.Id, ComponentCancellationToken);

                couldMap = true;
            }
            catch (ApiErrorException aee)
            {
                errorResponse = aee.ErrorResponse;
                showErrorMessage = true;
            }
            catch
            {
                errorResponse = new ErrorResponseViewModel()
                {
                    LocalizedDescription = localizer["ErrorCreatingConnectionOfferMapping"]
                };
                showErrorMessage = true;
            }

            if (!couldMap)
            {
                connectionOfferMapping.ResetMappedPropertyAndDisplayText();
            }

            return couldMap;
        }

        /// <summary>
        /// Unlike the company search, nothing is returned; the new results land in
        /// connectionOfferNamesToIds and show on the next render, and a blank search changes
        /// nothing.
        /// </summary>
        private async Task GetAndSearchServicesAsync(string searchValue)
        {
            if (string.IsNullOrWhiteSpace(searchValue))
            {
                return;
            }

            isSearchingServices = true;

            IEnumerable<ConnectionOfferViewModel> connectionOffers = await connectionOfferService.GetPossibleConnectionOffersAsync(connection.Id, searchValue, ComponentCancellationToken);
            if (connectionOffers is not null)
            {
                connectionOfferNamesToIds = connectionOffers.Select(
                    offer => new KeyValuePair<string, string>(offer.ConnectionOfferName, offer.ConnectionOfferId)
                ).OrderBy(x => x.Key).ToList();
            }

            isSearchingServices = false;
        }

        /// <summary>
        /// Searches contracts for this order on the chosen connection, limited to the selected
        /// company id.
        /// </summary>
        private async Task SearchContractsAsync(string searchValue)
        {
            if (string.IsNullOrWhiteSpace(searchValue))
            {
                return;
            }

            isSearchingContracts = true;

            IEnumerable<ConnectionContractViewModel> possibleContracts = null;
            try
            {
                possibleContracts = await connectionSubscriptionService.GetPossibleContractsForOrderAsync(connection.Id, searchValue, parsedOrderId, connectionCustomerViewModel.ValueToMap, ComponentCancellationToken);
            }
            catch (ApiErrorException aee) when (aee.ErrorResponse?.Type is not null && aee.ErrorResponse.Type.Equals("EntityNotFoundException", StringComparison.OrdinalIgnoreCase))
            {
            }

            // Replaces the contract list with the results sorted by contract name.
            if (possibleContracts is not null)
            {
                connectionContractNamesToIds = possibleContracts.Select(
                    contract => new KeyValuePair<string, string>(contract.ContractName, contract.ContractConnectionId)
                ).OrderBy(x => x.Key).ToList();
            }

            isSearchingContracts = false;
        }

        /// <summary>
        /// Starts the subscription mapping for this order with the chosen contract; success opens
        /// the success modal, and any failure opens the error modal with the API's or a generic
        /// message.
        /// </summary>
        private async Task TriggerSubscriptionMappingAsync()
        {
            try
            {
                await connectionSubscriptionService.TriggerSubscriptionMappingAsync(connection.Id, parsedOrderId, connectionSubscriptionViewModel, ComponentCancellationToken);
                showSuccessMessage = true;
            }
            catch (ApiErrorException aee)
            {
                errorResponse = aee.ErrorResponse;
                showErrorMessage = true;
            }
            catch
            {
                errorResponse = new ErrorResponseViewModel()
                {
                    LocalizedDescription = localizer["ErrorTriggeringSubscriptionMapping"]
                };
                showErrorMessage = true;
            }
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// True while any of the three dropdown searches is pending.
        /// </summary>
        private bool IsSearching()
        {
            return isSearchingCustomers || isSearchingServices || isSearchingContracts;
        }

        /// <summary>
        /// Runs the steps in order: customer, then offer, then subscription; each step runs only if
        /// the steps before it are mapped. For example, with the customer already mapped and the
        /// offer not, the customer step is skipped and the offer is mapped; if that fails, the
        /// subscription trigger is skipped and only the error modal appears.
        /// </summary>
        private async Task SyncToConnectionAsync()
        {
            isSubmitting = true;

            bool customerIsMapped = connectionCustomerViewModel.IsMapped;
            bool offerIsMapped = connectionOfferViewModel.IsMapped;

            if (!customerIsMapped)
            {
                customerIsMapped = await MapCustomerAsync(connectionCustomerViewModel);
            }

            if (customerIsMapped && !offerIsMapped)
            {
                offerIsMapped = await MapOfferAsync(connectionOfferViewModel);
            }

            if (customerIsMapped && offerIsMapped)
            {
                await TriggerSubscriptionMappingAsync();
            }

            // Clearing the flag unlocks the form again, whether or not the steps succeeded.
            isSubmitting = false;
        }

        #endregion Private methods
    }
}
