/*
 * Shows and drives a form that orders one offer for one customer, then submits it as a new order.
 * OnInitializedAsync checks the "Order.Create" permission and the "segment" query value, works out
 * the reseller from the user's role, and loads the offer. It then seeds Order from the offer's
 * cheapest price through InitializeOrder and loads the provider instance and connection data.
 * Order is the shared state: EditContext wraps it, the change handlers edit it and call
 * GetNewOfferPrice to refresh Order.Price, and BuildRenderTree reads it on every render.
 * Submitting first opens a confirmation overlay, whose Submit button calls HandleSubmit to
 * validate and send the order.
 */
using Microsoft.AspNetCore.Components;
using Spa.Services;
using Spa.ViewModels;
using Spa.ViewModels.Providers;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Orders;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using BaseRazorClassLibrary.ViewModels.Offers;
using BaseRazorClassLibrary.ViewModels.Resellers;
using BaseRazorClassLibrary.Enumerations;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using BaseRazorClassLibrary.Exceptions;
using Microsoft.RazorClassLibrary.Services;
using BaseRazorClassLibrary;
using BaseRazorClassLibrary.Extensions;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.ViewModels.Connections;
using Microsoft.RazorClassLibrary.Partials.Orders;
using Generic.RazorClassLibrary.Partials.Subscriptions;
using System.Net.Http.Json;
using BaseRazorClassLibrary.ViewModels.Providers;

namespace Spa.Pages.Customers.Partials.Subscriptions;

/// <summary>
/// The page uses PrivateLayout. The base class supplies ComponentCancellationToken, which is passed
/// to the async service calls for resellers, offers, providers, customers, subscriptions, orders
/// and connections.
/// </summary>
[Layout(typeof(PrivateLayout))]
public class Create : ComponentWithCancellationToken
{

    /// <summary>
    /// Called synchronously in ChangeTermDuration and ChangeBillingFrequency to pick the offer
    /// price entry for a term and billing frequency pair, which feeds costPrice.
    /// </summary>
    [Inject] private IOfferPriceService offerPriceService { get; set; } = null!;
    [Inject] private IMicrosoftCustomersService MicrosoftCustomersService { get; set; } = null!;
    [Inject] private IMicrosoftSubscriptionsService microsoftSubscripionsService { get; set; } = null!;
    /// <summary>
    /// The only source of permissions, role and context ids, all read in OnInitializedAsync before
    /// any form state exists.
    /// </summary>
    [Inject] private IClaimsTokenService claimsTokenService { get; set; } = null!;
    /// <summary>
    /// Logs a missing offer during initialization and an unreadable create-order response in
    /// HandleSubmit.
    /// </summary>
    [Inject] private ITelemetryService TelemetryService { get; set; } = null!;
    [Inject] private NavigationManager navigationManager { get; set; } = null!;
    [Inject] private IStringLocalizer<Resources> localizer { get; set; } = null!;
    /// <summary>
    /// Used only to ask whether the user has any connection, which decides whether the success
    /// overlay offers the sync-to-connection button.
    /// </summary>
    [Inject] private IConnectorConnectionsService connectionsService { get; set; } = null!;


    /// <summary>
    /// Asked only for CSP users, to fill hasDirectRelationship.
    /// </summary>
    [Inject]
    private ICustomersService customersService
    {
        get;
        set;
    } = null!;

    /// <summary>
    /// Answers base-product questions for add-ons and offers with prerequisites, and finds the
    /// parent subscription when the query string does not name one.
    /// </summary>
    [Inject]
    private ISubscriptionsService subscriptionsService
    {
        get;
        set;
    } = null!;

    /// <summary>
    /// Loads the offer in OnInitializedAsync and fetches the revenue price in GetNewOfferPrice
    /// whenever term, frequency, reseller or margin changes.
    /// </summary>
    [Inject]
    private IOffersService offersService
    {
        get;
        set;
    } = null!;

    /// <summary>
    /// Receives the finished Order in HandleSubmit; the raw HttpResponseMessage is inspected here
    /// rather than in the service.
    /// </summary>
    [Inject]
    private IOrdersService ordersService
    {
        get;
        set;
    } = null!;

    /// <summary>
    /// Fills the reseller select, either with one known reseller or with every reseller for the
    /// customer and provider instance.
    /// </summary>
    [Inject]
    private IResellersService resellersService
    {
        get;
        set;
    } = null!;

    /// <summary>
    /// Loads providerInstance, which decides indirect-provider rules, the provider-specific
    /// settings child and the billing currency passed to OrderProviderData.
    /// </summary>
    [Inject]
    private IProvidersService providersService
    {
        get;
        set;
    } = null!;

    /// <summary>
    /// Parsed with Guid.Parse in OnInitializedAsync, so a value that is not a GUID throws there;
    /// the raw string is also placed in the navigation paths and passed to child components.
    /// </summary>
    [Parameter]
    public string CustomerId
    {
        get;
        set;
    } = null!;

    /// <summary>
    /// Route value for CSP users, replaced from claims for Reseller and Customer users. A non-empty
    /// value disables the reseller select and, for CSP users, adds a "/Resellers/{id}" prefix to
    /// navigation.
    /// </summary>
    [Parameter]
    public string ResellerId
    {
        get;
        set;
    } = null!;

    /// <summary>
    /// Parsed into Order.OfferId; the raw string only appears in the not-found log message.
    /// </summary>
    [Parameter]
    public string OfferId
    {
        get;
        set;
    } = null!;

    /// <summary>
    /// Parsed into Order.ProviderInstanceId, while the raw string is passed on to
    /// MicrosoftOrderSettings and OrderProviderData.
    /// </summary>
    [Parameter]
    public string ProviderInstanceId
    {
        get;
        set;
    } = null!;

    /// <summary>
    /// Created in OnInitializedAsync over Order. BuildRenderTree only reads it inside the branch
    /// that needs offer, and offer is assigned after this is set.
    /// </summary>
    public EditContext EditContext = null!;
    /// <summary>
    /// The single model that the form edits and HandleSubmit sends. The same instance is also
    /// handed to MicrosoftOrderSettings and GenericProviderSubscriptionCreation, so those children
    /// can change it directly.
    /// </summary>
    public OrderViewModel Order = new OrderViewModel();
    /// <summary>
    /// Bound two ways to the OrderProviderData child through ProviderDataChanged, then serialized
    /// into Order.ProviderData at submit time.
    /// </summary>
    public OrderProviderDataViewModel OrderProviderData = new OrderProviderDataViewModel();
    private bool isLoading = false;

    /// <summary>
    /// Holds the custom validation messages. OnFormUpdate clears one field at a time, while
    /// CustomValidations clears everything before rerunning all checks.
    /// </summary>
    private ValidationMessageStore messageStore = null!;

    /// <summary>
    /// Shared by two error paths: a failed submit fills Description for the error overlay, and a
    /// failed price fetch fills LocalizedDescription for ErrorModal.
    /// </summary>
    private ErrorResponseViewModel errorResponse = null!;
    private bool showSuccessMessage = false;
    private bool showErrorMessage = false;
    /// <summary>
    /// Shows ErrorModal after a failed price fetch. Closing the modal navigates to the
    /// subscriptions list, so the form cannot continue after this error.
    /// </summary>
    private bool showOfferPriceErrorMessage = false;
    private bool showInvalidFormMessage = false;
    /// <summary>
    /// Set by the main submit button and cleared at the start of HandleSubmit or by the overlay's
    /// Cancel button.
    /// </summary>
    private bool showConfirmMessage = false;
    /// <summary>
    /// Makes the reseller label required, turns on the missing-reseller check, and makes
    /// ChangeReseller recheck the base product.
    /// </summary>
    private bool isIndirectProvider = false;
    /// <summary>
    /// True when every base price has the same term and that term is NoTerm; it hides the term
    /// column.
    /// </summary>
    private bool hasNoTerm = false;
    /// <summary>
    /// Disables the submit button and swaps its label for a spinner while CreateOrder runs.
    /// </summary>
    private bool isSubmitting = false;
    /// <summary>
    /// While a revenue price is being fetched, the action buttons become a disabled spinner and the
    /// margin inputs are disabled.
    /// </summary>
    private bool isFetchingPrice = false;
    /// <summary>
    /// Stays false until CheckIfHasBaseProduct runs. When the offer requires a base product and
    /// this is false, BuildRenderTree shows CreateAddon.
    /// </summary>
    private bool hasBaseProduct = false;

    /// <summary>
    /// Starts true and is overwritten by CheckIfHasBaseProduct or by CreateAzurePlan through
    /// CanCreateChanged; false disables the submit button.
    /// </summary>
    private bool canCreate = true;
    /// <summary>
    /// Only queried for CSP users and stays false for every other role, so for those roles only
    /// Order.ResellerId and isIndirectProvider decide the reseller check.
    /// </summary>
    private bool hasDirectRelationship = false;
    private string offerPriceErrorResponse = string.Empty;

    private OfferViewModel offer = null!;
    /// <summary>
    /// The cost side of the summary, computed from the offer's own price table. It first shares one
    /// instance with Order.Price. GetNewOfferPrice replaces Order.Price for non-customer users, but
    /// for customers both names keep pointing at the same object.
    /// </summary>
    private PriceViewModel costPrice = null!;
    private UserRole userRole = null!;
    /// <summary>
    /// Loaded in OnInitializedAsync after offer. The render code reads its Provider and billing
    /// currency.
    /// </summary>
    private ProviderInstanceViewModel providerInstance = null!;
    /// <summary>
    /// Options for the reseller select: one entry when the reseller is already known, otherwise the
    /// full list from resellersService.
    /// </summary>
    private List<ResellerViewModel> resellers = new List<ResellerViewModel>();
    // Child component references
    private OrderProviderData orderProviderDataComponent = null!;
    /// <summary>
    /// Captured only when the provider-specific settings child is rendered, so it stays null for
    /// other providers; ChangeTermDuration checks for null before calling it.
    /// </summary>
    private MicrosoftOrderSettings orderSettingsComponent = null!;

    /// <summary>
    /// Options for the billing frequency select. InitializeOrder sets the list and
    /// ChangeTermDuration edits it in place when the term changes.
    /// </summary>
    private List<BillingFrequency> billingFrequencies = null!;
    /// <summary>
    /// Remains Guid.Empty until a successful create response is read. NavigateToMappingPage does
    /// nothing while it is empty.
    /// </summary>
    private Guid createdOrderId = Guid.Empty;
    private SubscriptionListItem parentSubscription = null!;

    /// <summary>
    /// Toggled by the read-more button to expand or collapse a description of 700 or more
    /// characters.
    /// </summary>
    private bool displayFullDescription;

    /// <summary>
    /// True only when the user has all the mapping permissions and at least one connection;
    /// HandleSubmit combines it with the role to set showSyncToConnectionButton.
    /// </summary>
    private bool userHasAtLeastOneConnection = false;
    private Guid? userContextResellerId = null;
    private bool showSyncToConnectionButton = false;

    /// <summary>
    /// Runs in a fixed order: permission gate, segment gate, role and reseller resolution,
    /// EditContext setup, id parsing, reseller and offer loading, order defaults, base product
    /// checks, provider data and connection checks. An early return leaves offer null, so
    /// BuildRenderTree draws only the hidden overlays.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        isLoading = true;
        // This one permission set is checked here and reused for the mapping checks at the end.
        HashSet<string> permissions = await claimsTokenService.GetPermissions();

        if (!permissions.Contains("Order.Create"))
        {
            navigationManager.NavigateTo("/Forbidden");
            return;
        }

        // The segment is read from the query string, not from the route; without it the page
        // cannot load offer prices, so it goes to PageNotFound.
        navigationManager.TryGetQueryString<string>("segment", out var querySegment);
        if (string.IsNullOrWhiteSpace(querySegment))
        {
            navigationManager.NavigateTo("/PageNotFound");
            return;
        }

        Order.Segment = Segment.FromName(querySegment);
        userRole = UserRole.FromName(await claimsTokenService.GetUserRole());
        Guid? userContextId = await claimsTokenService.GetUserContextId();
        userContextResellerId = await claimsTokenService.GetUserContextResellerId();

        // A Reseller user acts as their own reseller, and a Customer user takes the reseller of
        // their context. CSP users keep the route value. A null Guid? turns into an empty string,
        // so a customer with no reseller leaves ResellerId empty.
        if (userRole.Equals(UserRole.Reseller))
        {
            ResellerId = userContextId.ToString();
        }
        else if (userRole.Equals(UserRole.Customer))
        {
            ResellerId = userContextResellerId.ToString();
        }
        // The EditContext is built over the same Order instance the form binds, and the message
        // store is tied to it before the validation and field-change handlers are attached.
        EditContext = new EditContext(Order);
        this.messageStore = new ValidationMessageStore(EditContext);

        EditContext.OnValidationRequested += CustomValidations;
        EditContext.OnFieldChanged += OnFormUpdate;

        // Guid.Parse throws FormatException for any route value that is not a GUID, so malformed
        // links fail here before any offer call.
        Order.CustomerId = Guid.Parse(CustomerId);
        Order.OfferId = Guid.Parse(OfferId);
        Order.ProviderInstanceId = Guid.Parse(ProviderInstanceId);

        // With a known reseller, Order.ResellerId is fixed and non-customer users get a one-item
        // list so the disabled select can show that reseller. Customer users get no list, because
        // the reseller section is not rendered for them.
        if (!string.IsNullOrWhiteSpace(ResellerId))
        {
            Order.ResellerId = Guid.Parse(ResellerId);

            if (!userRole.Equals(UserRole.Customer))
            {
                ResellerViewModel reseller = await resellersService.GetResellerById((Guid)Order.ResellerId, ComponentCancellationToken);

                // Get resellers
                resellers = new List<ResellerViewModel>() { reseller };
            }
        }
        else if (!userRole.Equals(UserRole.Customer))
        {
            // Get resellers
            resellers = await resellersService.GetAllResellers(ComponentCancellationToken, Order.CustomerId, Order.ProviderInstanceId);
        }

        // Get offer
        offer = await offersService.GetOfferById(Order.OfferId, Order.ProviderInstanceId, Order.CustomerId, Order.ResellerId, Order.Segment, ComponentCancellationToken);

        // A missing offer is logged and sent to PageNotFound; every later step dereferences offer.
        if (offer == null)
        {
            await TelemetryService.TrackLog($"Could not find offer with id:{OfferId}", LogEventLevel.Information);
            navigationManager.NavigateTo($"/PageNotFound");
            return;
        };

        // Must run after the offer is loaded and Order carries its ids, because it reads offer
        // prices and fetches the revenue price with those ids.
        await InitializeOrder();

        // Add-ons and offers with prerequisites depend on an existing base product. For AzurePlan,
        // AzureReservation and Marketplace types the parent subscription id is resolved first,
        // then CheckIfHasBaseProduct sets hasBaseProduct and canCreate.
        if ((offer.IsAddon || offer.HasPreRequisites))
        {
            if (offer.OfferType.Equals(OfferType.AzurePlan) ||
            offer.OfferType.Equals(OfferType.AzureReservation) ||
            offer.OfferType.Equals(OfferType.Marketplace))
            {
                // Get parent subscription
                Order.ParentSubscriptionId = await GetParentSubscriptionId();
            }

            await CheckIfHasBaseProduct();
        }

        // The provider instance decides isIndirectProvider, which the reseller validation and
        // ChangeReseller rely on later.
        providerInstance = await providersService.GetProviderInstanceById(Order.ProviderInstanceId, ComponentCancellationToken);
        isIndirectProvider = providerInstance.IsIndirectProvider();
        if (userRole.Equals(UserRole.CSP))
        {
            hasDirectRelationship = await customersService.HasDirectRelationship(Order.CustomerId, Order.ProviderInstanceId, ComponentCancellationToken);
        }

        // The cheap permission check runs first, so the connections service is only called when
        // the user could map at all.
        var hasPermissionsToMapping = ValidateIfUserHasPermissionsToMapSubscriptionToConnection(permissions, userRole);

        if (hasPermissionsToMapping)
        {
            hasPermissionsToMapping = await ValidateIfUserHasAtLeastOneConnection(permissions, userRole);
        }

        userHasAtLeastOneConnection = hasPermissionsToMapping;

        // Note that offer is already set before the provider instance loads.
        isLoading = false;
    }

    /// <summary>
    /// Multiplies a unit price by Order.Quantity for the summary totals. For example, 12.50 with
    /// quantity 3 gives 37.50; a null or negative quantity gives 0.
    /// </summary>
    private decimal CalculatePriceWithQuantity(decimal price)
    {
        return Order.Quantity != null && Order.Quantity >= 0
     ? price * Order.Quantity.Value : 0;
    }

    /// <summary>
    /// CSP users with a reseller go to "/Resellers/{ResellerId}/Customers/{CustomerId}/Offers";
    /// every other case goes to "/Customers/{CustomerId}/Offers".
    /// </summary>
    private void NavigateToOffers()
    {
        string resellerRoute = string.Empty;

        if (userRole.Equals(UserRole.CSP) && !string.IsNullOrWhiteSpace(ResellerId))
        {
            resellerRoute = $"/Resellers/{ResellerId}";
        }

        navigationManager.NavigateTo($"{resellerRoute}/Customers/{CustomerId}/Offers");
    }

    /// <summary>
    /// Builds the route the same way as NavigateToOffers but ends in "/Subscriptions"; used by the
    /// success overlay's OK button and by closing the price error modal.
    /// </summary>
    private void NavigateToSubscriptions()
    {
        string resellerRoute = string.Empty;

        if (userRole.Equals(UserRole.CSP) && !string.IsNullOrWhiteSpace(ResellerId))
        {
            resellerRoute = string.IsNullOrWhiteSpace(ResellerId) ? string.Empty : $"/Resellers/{ResellerId}";
        }

        navigationManager.NavigateTo($"{resellerRoute}/Customers/{CustomerId}/Subscriptions");
    }

    /// <summary>
    /// The mapping route never has a reseller prefix. Nothing happens when the create response
    /// could not be read, because createdOrderId is still empty.
    /// </summary>
    private void NavigateToMappingPage()
    {
        if (createdOrderId != Guid.Empty)
        {
            navigationManager.NavigateTo($"/Customers/{CustomerId}/Orders/{createdOrderId}/ConnectionMapping");
        }
    }

    /// <summary>
    /// Checking the box creates an empty margin, which makes the margin inputs render; no price is
    /// fetched until ChangeMarginRule or ChangeMarginValue has a complete margin. Unchecking drops
    /// the margin and fetches the default price again.
    /// </summary>
    private async Task ToogleCustomPriceMargin(ChangeEventArgs e)
    {
        if ((bool)e.Value)
        {
            Order.SubscriptionMargin = new PriceMargin(null, null);
        }
        else
        {
            Order.SubscriptionMargin = null!;
            await GetNewOfferPrice();
        }
    }

    /// <summary>
    /// Adds a message on the ResellerId field only when no reseller is chosen, the provider is
    /// indirect and there is no direct CSP relationship.
    /// </summary>
    private void ValidateAssociatedReseller()
    {
        if (Order.ResellerId == null && isIndirectProvider && !hasDirectRelationship)
        {
            var fieldIdentifier = EditContext.Field(nameof(Order.ResellerId));
            messageStore.Add(fieldIdentifier, localizer["WarningNoRelationBetweenCSPAndCustomer"]);
        }
    }

    /// <summary>
    /// Uses one message when min equals max and another for a range. With min 1 and max 300, a
    /// quantity of 0 gets "QuantityNotValid" filled with 1 and 300. With min and max both 5, a
    /// quantity of 4 gets "QuantityMustBe" with 5. A null quantity compares false, so it adds no
    /// message.
    /// </summary>
    private void ValidateQuantity()
    {
        if (Order.Quantity < offer.MinQuantity || Order.Quantity > offer.MaxQuantity)
        {
            string message = offer.MinQuantity == offer.MaxQuantity
                ? localizer["QuantityMustBe"].Value.Replace("{quantity}", offer.MinQuantity.ToString())
                : localizer["QuantityNotValid"].Value.Replace("{min}", offer.MinQuantity.ToString()).Replace("{max}", offer.MaxQuantity.ToString());

            var fieldIdentifier = EditContext.Field(nameof(Order.Quantity));
            messageStore.Add(fieldIdentifier, message);
        }
    }

    /// <summary>
    /// Runs on every EditContext field change. It clears messages for the changed field only, then
    /// reruns the check tied to that field name, so other fields keep their messages.
    /// </summary>
    private void OnFormUpdate(object? sender, FieldChangedEventArgs e)
    {
        messageStore.Clear(e.FieldIdentifier);

        if (e.FieldIdentifier.FieldName == nameof(Order.ResellerId))
        {
            if (!userRole.Equals(UserRole.Customer))
            {
                ValidateAssociatedReseller();
            }

        }

        if (e.FieldIdentifier.FieldName == nameof(Order.Quantity))
        {
            ValidateQuantity();
        }

        // Because && binds tighter than ||, a MarginRule change validates for every role, while a
        // Value change validates only for non-customer users. Fields are matched by name alone,
        // not by model.
        if (e.FieldIdentifier.FieldName == nameof(PriceMargin.MarginRule) || e.FieldIdentifier.FieldName == nameof(PriceMargin.Value) && !userRole.Equals(UserRole.Customer))
        {
            ValidatePriceMargin();
        }

        if (e.FieldIdentifier.FieldName == nameof(Order.SubscriptionName))
        {
            ValidateSubscriptionFriendlyName();
        }

    }

    /// <summary>
    /// Runs when EditContext.Validate is called in HandleSubmit. It clears all custom messages
    /// first, so messages that no longer apply do not block submission. Reseller and margin checks
    /// are skipped for customers, who never see those inputs.
    /// </summary>
    private void CustomValidations(object? sender, ValidationRequestedEventArgs args)
    {
        messageStore.Clear();

        ValidateQuantity();

        if (!userRole.Equals(UserRole.Customer))
        {
            ValidateAssociatedReseller();
            ValidatePriceMargin();
        }

        ValidateSubscriptionFriendlyName();
    }

    /// <summary>
    /// Called from the confirmation overlay. It serializes provider data into the order, validates
    /// both forms, sends the order, and shows the success, error or invalid-form overlay.
    /// isSubmitting brackets the whole call.
    /// </summary>
    public async Task HandleSubmit()
    {
        showConfirmMessage = false;

        isSubmitting = true;

        // Null properties are left out of the JSON so the provider data holds only what the child
        // filled in.
        if (OrderProviderData != null)
        {
            Order.ProviderData = Newtonsoft.Json.JsonConvert.SerializeObject(OrderProviderData, new Newtonsoft.Json.JsonSerializerSettings
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            });
        }

        // A child that never created an EditContext counts as valid. Because this is computed
        // before the main form check, the child's messages also show when the main form fails.
        bool isProviderDataValid = orderProviderDataComponent.EditContext == null || orderProviderDataComponent.EditContext.Validate();

        if (EditContext.Validate() && isProviderDataValid)
        {
            HttpResponseMessage httpResponseMessage = await ordersService.CreateOrder(Order, ComponentCancellationToken);

            // With a null response or null content, no overlay is shown and only isSubmitting is
            // reset.
            if (httpResponseMessage != null && httpResponseMessage.Content != null)
            {
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    try
                    {
                        // If the body cannot be read, the exception is logged and the success
                        // overlay still shows, but createdOrderId stays empty, so the sync button
                        // leads nowhere.
                        CreateOrderResponseViewModel createResponseModel = await httpResponseMessage.Content.ReadFromJsonAsync<CreateOrderResponseViewModel>(default);

                        createdOrderId = createResponseModel.OrderId;

                        // && binds tighter than ||, so the button appears for Reseller users, or
                        // for CSP users whose order has no reseller, and in both cases only when a
                        // connection exists.
                        showSyncToConnectionButton = userRole != null
                            && userHasAtLeastOneConnection
                            && ((userRole.Equals(UserRole.Reseller) || userRole.Equals(UserRole.CSP) && !Order.ResellerId.HasValue));
                    }
                    catch (Exception exc)
                    {
                        await TelemetryService.TrackException($"There was an error attempting to read the response of a created order for customer: {CustomerId}", exc, LogEventLevel.Error);
                    }

                    showSuccessMessage = true;
                }
                else
                {
                    // The parsed error's Description is shown in the error overlay, which falls
                    // back to the invalid-form text when Description is blank.
                    ErrorResponseViewModel? errorResponse = await ErrorResponseViewModel.ReadFromAsync(httpResponseMessage);
                    this.errorResponse = errorResponse!;

                    showErrorMessage = true;
                }
            }
        }
        else
        {
            showInvalidFormMessage = true;
        }

        isSubmitting = false;
    }

    /// <summary>
    /// Customer users never fetch a revenue price, so Order.Price stays equal to costPrice. On any
    /// exception the price becomes null, which hides the summary totals and disables submit, and
    /// the error modal is shown. The current SubscriptionMargin is sent so a custom margin changes
    /// the price.
    /// </summary>
    private async Task GetNewOfferPrice()
    {
        if (!userRole.Equals(UserRole.Customer))
        {
            isFetchingPrice = true;
            try
            {
                Order.Price = await offersService.GetOfferRevenuePrice(Order.OfferId, Order.CustomerId, Order.ProviderInstanceId, Order.ResellerId, Order.TermDuration, Order.BillingFrequency, Order.Segment, ComponentCancellationToken, Order.SubscriptionMargin);
            }
            catch (Exception e)
            {
                errorResponse = new ErrorResponseViewModel();
                Order.Price = null!;
                errorResponse.LocalizedDescription = localizer["OfferPriceErrorMessage"];
                showOfferPriceErrorMessage = true;
            }

            isFetchingPrice = false;
        }
    }

    /// <summary>
    /// Stores the chosen rule, then fetches a new price only when the margin is complete: a rule, a
    /// value from 0 up to but not including 1000, and no error from GetMarginValueError. For
    /// example, a value of 25 fetches, while 1000 or -1 does not.
    /// </summary>
    private async Task ChangeMarginRule(MarginRule customMarginRule)
    {
        var maxCustomMarginValue = 1000;
        Order.SubscriptionMargin.MarginRule = customMarginRule;
        if (Order.SubscriptionMargin != null && Order.SubscriptionMargin.MarginRule != null && Order.SubscriptionMargin.Value >= 0 && Order.SubscriptionMargin.Value < maxCustomMarginValue && !IsInvalidMargin())
        {
            await GetNewOfferPrice();
        }
    }

    /// <summary>
    /// Same gate as ChangeMarginRule, after storing the new value. The input's max attribute of 999
    /// lies within this limit.
    /// </summary>
    private async Task ChangeMarginValue(decimal? customMarginValue)
    {
        var maxCustomMarginValue = 1000;
        Order.SubscriptionMargin.Value = customMarginValue;
        if (Order.SubscriptionMargin != null && Order.SubscriptionMargin.MarginRule != null && Order.SubscriptionMargin.Value >= 0 && Order.SubscriptionMargin.Value < maxCustomMarginValue && !IsInvalidMargin())
        {
            await GetNewOfferPrice();
        }
    }

    /// <summary>
    /// The revenue price depends on the reseller, so it is fetched again. For indirect providers
    /// the base product lookup also takes the reseller id, so add-ons and offers with prerequisites
    /// recheck it.
    /// </summary>
    private async Task ChangeReseller(Guid? resellerId)
    {
        Order.ResellerId = resellerId;

        await GetNewOfferPrice();

        if (isIndirectProvider)
        {
            if (offer.IsAddon || offer.HasPreRequisites)
            {
                // Check if has parent subscription 
                await CheckIfHasBaseProduct();
            }
        }
    }

    /// <summary>
    /// Seeds the order from the offer's cheapest price entry: its term, its shortest billing
    /// frequency, the cost price for that pair, the minimum quantity and the offer name. Auto-renew
    /// is off for trials. The call to GetNewOfferPrice at the end replaces Order.Price for
    /// non-customer users.
    /// </summary>
    private async Task InitializeOrder()
    {
        var cheapestOfferPrice = offer.GetCheapestOfferPrice();

        // hasNoTerm is set only when every base price has the same term and the cheapest entry's
        // term is NoTerm; an offer with NoTerm plus another term keeps the term select visible.
        if (offer.BasePrices.Select(x => x.TermDuration).Distinct().Count() == 1 && cheapestOfferPrice.TermDuration == TermDuration.NoTerm)
        {
            hasNoTerm = true;
        }

        Order.SubscriptionName = offer.Name;
        Order.TermDuration = cheapestOfferPrice.TermDuration;
        Order.BillingFrequency = cheapestOfferPrice.GetShortestBillingFrequency();
        costPrice = new PriceViewModel()
        {
            Value = Order.TermDuration.CalculatePriceWithBillingFrequency(cheapestOfferPrice.CostPrice.Value, Order.BillingFrequency),
            Currency = cheapestOfferPrice.CostPrice.Currency,
        };
        Order.Quantity = offer.MinQuantity;
        Order.Price = costPrice;
        Order.AutoRenewEnabled = !offer.IsTrial;

        billingFrequencies = offer.GetOfferTermBillingFrequencies(Order.TermDuration).ToList();

        await GetNewOfferPrice();
    }

    /// <summary>
    /// Switches the term, keeps the frequency list in step with the new term, and recomputes the
    /// cost price. If the current frequency is not offered for the new term, it moves to the first
    /// one that is.
    /// </summary>
    private async Task ChangeTermDuration(TermDuration termDuration)
    {

        // Filter, add and replace billing frequencies
        var termBillingFrequencies = offer.GetOfferTermBillingFrequencies(termDuration).ToList();
        // The list is edited in place rather than replaced. For example, going from frequencies A,
        // B to a term that offers B, C removes A, keeps B and appends C, giving B, C.
        billingFrequencies.RemoveAll(x => !termBillingFrequencies.Any(y => y.Name.Equals(x.Name)));
        billingFrequencies.AddRange(termBillingFrequencies.Except(billingFrequencies));

        // The price entry is looked up for the new term with the old frequency, before
        // Order.TermDuration changes, and its BillingFrequencies decide whether that frequency is
        // still valid.
        OfferPriceViewModel offerPrice = offerPriceService.GetPriceForTermAndBillingFrequency(offer, termDuration, Order.BillingFrequency);

        Order.TermDuration = termDuration;

        if (!offerPrice.BillingFrequencies.Any(x => x.Equals(Order.BillingFrequency)))
        {
            // ChangeBillingFrequency also recomputes costPrice and fetches a revenue price.
            await ChangeBillingFrequency(offerPrice.BillingFrequencies.FirstOrDefault());
        }
        else
        {
            costPrice.Value = Order.TermDuration.CalculatePriceWithBillingFrequency(offerPrice.CostPrice.Value, Order.BillingFrequency);
        }

        // Called after Order.TermDuration is updated so the settings child sees the new term.
        if (orderSettingsComponent != null)
        {
            await orderSettingsComponent.OnTermChange();
        }

        // Renders the new term and frequency before the price fetch, so the spinner shows next to
        // the updated selects.
        StateHasChanged();

        await GetNewOfferPrice();
    }

    /// <summary>
    /// Recomputes costPrice from the price entry for the current term and the new frequency, then
    /// fetches the revenue price. ChangeTermDuration also calls it when it has to change the
    /// frequency.
    /// </summary>
    private async Task ChangeBillingFrequency(BillingFrequency billingFrequency)
    {
        Order.BillingFrequency = billingFrequency;

        OfferPriceViewModel offerPrice = offerPriceService.GetPriceForTermAndBillingFrequency(offer, Order.TermDuration, billingFrequency);

        costPrice.Value = Order.TermDuration.CalculatePriceWithBillingFrequency(offerPrice.CostPrice.Value, Order.BillingFrequency);

        await GetNewOfferPrice();
    }

    /// <summary>
    /// Checks the margin value only once a rule and a value are both present. The FieldIdentifier
    /// points at the margin object rather than at Order, so the message lands under the
    /// ValidationMessage bound to Order.SubscriptionMargin.Value.
    /// </summary>
    private void ValidatePriceMargin()
    {
        if (Order.SubscriptionMargin != null && Order.SubscriptionMargin.MarginRule != null)
        {
            if (Order.SubscriptionMargin.Value != null)
            {
                var fieldIdentifier = new FieldIdentifier(Order.SubscriptionMargin, nameof(Order.SubscriptionMargin.Value));

                messageStore.Clear(fieldIdentifier);

                var error = Order.SubscriptionMargin.GetMarginValueError(localizer["InvalidMarginValue"]);

                if (error != null)
                {
                    messageStore.Add(fieldIdentifier, error);
                }
            }
        }
    }

    /// <summary>
    /// Expects SubscriptionMargin to be non-null. Its callers check that earlier in the same
    /// &amp;&amp; chain, and it comes last there.
    /// </summary>
    private bool IsInvalidMargin()
    {
        return Order.SubscriptionMargin.GetMarginValueError(localizer["InvalidMarginValue"]) != null;
    }

    /// <summary>
    /// Ties canCreate to the result, so a missing base product also disables the submit button.
    /// </summary>
    private async Task CheckIfHasBaseProduct()
    {
        hasBaseProduct = await subscriptionsService.HasBaseProduct(Order.CustomerId, offer.Id, Order.ResellerId, Order.ProviderInstanceId, ComponentCancellationToken);
        canCreate = hasBaseProduct;
    }

    /// <summary>
    /// Passes the ResellerId string parameter rather than Order.ResellerId, and parses CustomerId
    /// again with new Guid.
    /// </summary>
    private async Task<SubscriptionListItem> GetParentSubscription()
    {
        return await subscriptionsService.GetBaseProduct(new Guid(CustomerId), offer.Id, ResellerId, Order.ProviderInstanceId, ComponentCancellationToken);
    }

    /// <summary>
    /// A "ParentSubscriptionId" query value takes precedence over the lookup. Without one, the id
    /// comes from GetParentSubscription and is null when no base product is found. A malformed
    /// query value makes new Guid throw.
    /// </summary>
    private async Task<Guid?> GetParentSubscriptionId()
    {
        Guid? parentSubscriptionId;
        navigationManager.TryGetQueryString<string>("ParentSubscriptionId", out var parentSubscriptionIdFromQueryString);

        if (string.IsNullOrEmpty(parentSubscriptionIdFromQueryString))
        {
            parentSubscriptionId = (await GetParentSubscription())?.Id;
        }
        else
        {
            parentSubscriptionId = new Guid(parentSubscriptionIdFromQueryString);
        }

        return parentSubscriptionId;
    }

    /// <summary>
    /// Only AzureReservation offers have a name rule: 1 to 64 letters, digits, underscores or
    /// hyphens. For example, "res_01-a" passes, while "res 01" (with a space) or a 65-character
    /// name gets the InvalidSubscriptionName message.
    /// </summary>
    private void ValidateSubscriptionFriendlyName()
    {
        if (offer.OfferType.Equals(OfferType.AzureReservation) && !Regex.IsMatch(Order.SubscriptionName, "^[a-zA-Z0-9_-]{1,64}$"))
        {
            var fieldIdentifier = EditContext.Field(nameof(Order.SubscriptionName));
            messageStore.Add(fieldIdentifier, localizer["InvalidSubscriptionName"]);
        }
    }

    /// <summary>
    /// Only Reseller and CSP roles can map to connections, and all five permissions are needed; a
    /// null set or role returns false.
    /// </summary>
    private bool ValidateIfUserHasPermissionsToMapSubscriptionToConnection(HashSet<string> permissions, UserRole role)
    {
        if (permissions == null || role == null || (!role.Equals(UserRole.Reseller) && !role.Equals(UserRole.CSP)))
        {
            return false;
        }

        return permissions.Contains("Order.View")
            && permissions.Contains("Offer.View")
            && permissions.Contains("ConnectorConnectionSubscription.Map")
            && permissions.Contains("ConnectorConnectionsOffer.Map")
            && permissions.Contains("ConnectorConnectionCustomer.Map");
    }

    /// <summary>
    /// Repeats the permission check, adds "ConnectorConnections.View", and only then asks the
    /// service, so callers can use it on its own.
    /// </summary>
    private async Task<bool> ValidateIfUserHasAtLeastOneConnection(HashSet<string> permissions, UserRole role)
    {
        var hasPermissionsToMapping = ValidateIfUserHasPermissionsToMapSubscriptionToConnection(permissions, role);

        if (!hasPermissionsToMapping || !permissions.Contains("ConnectorConnections.View")) return false;

        return await connectionsService.HasConnectionsAsync(ComponentCancellationToken);
    }

    /// <summary>
    /// Writes a validation message for one field inside two styled divs. It uses six sequence
    /// numbers, from sequence to sequence+5. For that reason callers skip ahead: the call at 102 is
    /// followed by 108 at its call site.
    /// </summary>
    private static void AddFieldValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "fv-plugins-message-container");
        builder.OpenElement(sequence + 2, "div");
        builder.AddAttribute(sequence + 3, "class", "fv-help-block");
        builder.OpenComponent<ValidationMessage<TValue>>(sequence + 4);
        builder.AddComponentParameter(sequence + 5, "For", field);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the markup by hand with constant sequence numbers per call site, which the renderer's
    /// diffing relies on, so new elements need unused numbers. The main content renders only once
    /// offer is loaded. The four overlays and the price error modal are emitted outside that branch
    /// and hidden with d-none.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (offer != null)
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

            // && binds tighter than ||, so an add-on always requires a base product, while other
            // offers require one only when they have prerequisites and are AzurePlan,
            // AzureReservation or Marketplace.
            bool requiresBaseProduct = offer.IsAddon
                || (offer.OfferType.Equals(OfferType.AzurePlan) || offer.OfferType.Equals(OfferType.AzureReservation) || offer.OfferType.Equals(OfferType.Marketplace)) && offer.HasPreRequisites;

            // Without the required base product, CreateAddon is shown above the form. Otherwise, a
            // matching provider with a plain AzurePlan offer gets CreateAzurePlan, which can
            // switch canCreate through CanCreateChanged.
            if (requiresBaseProduct && !hasBaseProduct)
            {
                builder.OpenComponent<CreateAddon>(9);
                builder.AddComponentParameter(10, "OfferId", offer.Id);
                builder.AddComponentParameter(11, "OfferType", offer.OfferType);
                builder.AddComponentParameter(12, "Provider", providerInstance.Provider);
                builder.CloseComponent();
            }
            else if (providerInstance.Provider.Name.Equals("Microsoft") && offer.OfferType.Equals(OfferType.AzurePlan) && !offer.HasPreRequisites)
            {
                builder.OpenComponent<Microsoft.RazorClassLibrary.Partials.Offers.CreateAzurePlan>(13);
                builder.AddComponentParameter(14, "CustomerId", Order.CustomerId);
                builder.AddComponentParameter(15, "OfferId", offer.Id);
                builder.AddComponentParameter(16, "ResellerId", Order.ResellerId);
                builder.AddComponentParameter(17, "IsIndirectProvider", isIndirectProvider);
                builder.AddComponentParameter(18, "CanCreate", canCreate);
                builder.AddComponentParameter(19, "CanCreateChanged", EventCallback.Factory.Create<bool>(this, value => canCreate = value));
                builder.CloseComponent();
            }

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "card mb-5 mb-xl-10");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "card-header border-0");
            builder.OpenElement(24, "h3");
            builder.AddAttribute(25, "class", "card-title fw-bold");
            builder.AddContent(26, localizer["OrderSubscription"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "card-body pt-0");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "d-flex flex-wrap flex-sm-nowrap");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "d-flex flex-center flex-shrink-0 rounded w-100px h-100px w-lg-150px h-lg-150px me-7 mb-4");
            builder.OpenElement(34, "img");
            builder.AddAttribute(35, "class", "mw-75px mw-lg-100px");
            builder.AddAttribute(36, "src", offer.GetImageUrl());
            builder.AddAttribute(37, "alt", "image");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "flex-grow-1");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "d-flex flex-column");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "d-flex align-items-center mb-1");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "text-gray-800 fs-2 fw-bolder me-3");
            builder.AddContent(47, offer.Name);
            if (offer.IsAddon)
            {
                builder.AddMarkupContent(48, "<span class=\"badge badge-light-primary ms-2\">Add-on</span>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "d-flex flex-wrap fw-bold mb-4 fs-5 text-gray-400");
            builder.AddContent(52, offer.ProviderName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(53, "\n");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "text-gray-700");
            builder.OpenElement(56, "div");
            // Descriptions of 700 characters or more start collapsed. The description is rendered
            // as raw markup through MarkupString, not as escaped text.
            builder.AddAttribute(57, "class", displayFullDescription || offer.Description.Length < 700 ? "" : "offer-description-collapsed");
            builder.AddContent(58, (MarkupString)offer.Description);
            builder.CloseElement();
            // The read-more or read-less toggle appears only for long descriptions, and each click
            // flips displayFullDescription.
            if (offer.Description.Length >= 700)
            {
                builder.OpenElement(59, "button");
                builder.AddAttribute(60, "class", "btn btn-link btn-color-primary py-2");
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => displayFullDescription = !displayFullDescription));
                if (displayFullDescription)
                {
                    builder.AddMarkupContent(62, "<i class=\"ki-duotone ki-up\"></i>");
                    builder.AddContent(63, localizer["ReadLess"]);
                }
                else
                {
                    builder.AddMarkupContent(64, "<i class=\"ki-duotone ki-down\"></i>");
                    builder.AddContent(65, localizer["ReadMore"]);
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Marketplace offers get an extra activation-link notice above the form.
            if (offer.OfferType.Equals(OfferType.Marketplace))
            {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "notice d-flex bg-light-warning rounded border border-1 border-warning border-dashed p-3 align-items-center w-100 mb-6");
                builder.AddMarkupContent(68, "<span class=\"svg-icon svg-icon-warning svg-icon-2hx me-4\"><i class=\"ki-duotone ki-information-5 fs-2hx text-warning\"><i class=\"path1\"></i>\n<i class=\"path2\"></i>\n<i class=\"path3\"></i></i></span>\n");
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "d-flex flex-stack flex-grow-1");
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "fw-bold");
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "fs-6 text-gray-700");
                builder.AddContent(75, localizer["ActivationLinkWarning"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(76, "<div class=\"separator separator-dashed my-5\"></div>\n");
            // Uses the component's own EditContext, so CustomValidations and OnFormUpdate see the
            // fields edited here. The context argument of ChildContent is not used.
            builder.OpenComponent<EditForm>(77);
            builder.AddComponentParameter(78, "EditContext", EditContext);
            builder.AddAttribute(79, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                // Validates data annotations through nested objects as well, such as
                // SubscriptionMargin inside Order.
                formBuilder.OpenComponent<ObjectGraphDataAnnotationsValidator>(80);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(81, "\n");

                formBuilder.OpenElement(82, "div");
                formBuilder.AddAttribute(83, "class", "row mb-6");
                formBuilder.OpenElement(84, "div");
                formBuilder.AddAttribute(85, "class", "col-md-6");
                formBuilder.OpenElement(86, "label");
                formBuilder.AddAttribute(87, "class", "form-label required fw-bold fs-6");
                formBuilder.AddAttribute(88, "for", "subscriptionName");
                formBuilder.AddContent(89, localizer["SubscriptionName"]);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(90, "\n");
                // ValueExpression supplies the FieldIdentifier that InputText reports to
                // EditContext, and that is how OnFormUpdate learns which field changed.
                formBuilder.OpenComponent<InputText>(91);
                formBuilder.AddComponentParameter(92, "id", "subscriptionName");
                formBuilder.AddComponentParameter(93, "class", "form-control");
                formBuilder.AddComponentParameter(94, "Value", Order.SubscriptionName);
                formBuilder.AddComponentParameter(95, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Order.SubscriptionName = value));
                formBuilder.AddComponentParameter(96, "ValueExpression", (Expression<Func<string>>)(() => Order.SubscriptionName));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(97, "\n");
                formBuilder.OpenElement(98, "div");
                formBuilder.AddAttribute(99, "class", "form-text");
                formBuilder.AddContent(100, localizer["SubscriptionNameHint"]);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(101, "\n");
                AddFieldValidationMessage(formBuilder, 102, () => Order.SubscriptionName);
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(108, "\n");

                formBuilder.OpenElement(109, "div");
                formBuilder.AddAttribute(110, "class", "row mb-6 g-4");
                formBuilder.OpenElement(111, "div");
                // With hasNoTerm the column is hidden with d-none rather than removed, so the term
                // binding and its validation message still exist.
                formBuilder.AddAttribute(112, "class", "col-md-3 fv-row fv-plugins-icon-container " + (hasNoTerm ? "d-none" : string.Empty));
                formBuilder.OpenElement(113, "label");
                formBuilder.AddAttribute(114, "class", "form-label required fw-bold fs-6");
                formBuilder.AddContent(115, localizer["Term"]);
                formBuilder.CloseElement();
                // The select is disabled when the offer has only one term. Its ValueChanged goes
                // to ChangeTermDuration instead of a plain assignment, so each change recomputes
                // frequencies and prices.
                IList<TermDuration> termDurations = offer.GetOfferTerms();
                formBuilder.OpenComponent<InputSelect<TermDuration>>(116);
                formBuilder.AddComponentParameter(117, "disabled", termDurations.Count == 1);
                formBuilder.AddComponentParameter(118, "Value", Order.TermDuration);
                formBuilder.AddComponentParameter(119, "ValueChanged", EventCallback.Factory.Create<TermDuration>(this, ChangeTermDuration));
                formBuilder.AddComponentParameter(120, "ValueExpression", (Expression<Func<TermDuration>>)(() => Order.TermDuration));
                formBuilder.AddComponentParameter(121, "class", "form-select");
                formBuilder.AddAttribute(122, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    foreach (TermDuration term in termDurations)
                    {
                        optionsBuilder.OpenElement(123, "option");
                        optionsBuilder.AddAttribute(124, "value", term);
                        optionsBuilder.AddContent(125, localizer[term.Name]);
                        optionsBuilder.CloseElement();
                    }
                }));
                formBuilder.CloseComponent();
                AddFieldValidationMessage(formBuilder, 126, () => Order.TermDuration);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(132, "\n");

                formBuilder.OpenElement(133, "div");
                formBuilder.AddAttribute(134, "class", "col-md-3 fv-row fv-plugins-icon-container");
                formBuilder.OpenElement(135, "label");
                formBuilder.AddAttribute(136, "class", "form-label required fw-bold fs-6");
                formBuilder.AddAttribute(137, "for", "billingFrequency");
                formBuilder.AddContent(138, localizer["BillingFrequency"]);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(139, "\n");
                formBuilder.OpenComponent<InputSelect<BillingFrequency>>(140);
                formBuilder.AddComponentParameter(141, "id", "billingFrequency");
                formBuilder.AddComponentParameter(142, "Value", Order.BillingFrequency);
                // Frequency changes go through ChangeBillingFrequency so costPrice and Order.Price
                // follow the selection.
                formBuilder.AddComponentParameter(143, "ValueChanged", EventCallback.Factory.Create<BillingFrequency>(this, ChangeBillingFrequency));
                formBuilder.AddComponentParameter(144, "ValueExpression", (Expression<Func<BillingFrequency>>)(() => Order.BillingFrequency));
                formBuilder.AddComponentParameter(145, "class", "form-select");
                formBuilder.AddAttribute(146, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    foreach (BillingFrequency frequency in billingFrequencies)
                    {
                        optionsBuilder.OpenElement(147, "option");
                        optionsBuilder.AddAttribute(148, "value", frequency);
                        optionsBuilder.AddContent(149, localizer[frequency.Name]);
                        optionsBuilder.CloseElement();
                    }
                }));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(150, "\n");
                AddFieldValidationMessage(formBuilder, 151, () => Order.BillingFrequency);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(157, "\n");

                formBuilder.OpenElement(158, "div");
                formBuilder.AddAttribute(159, "class", "col-md-2 col-xs-2 fv-row fv-plugins-icon-container");
                formBuilder.OpenElement(160, "label");
                formBuilder.AddAttribute(161, "class", "form-label required fw-bold fs-6");
                formBuilder.AddAttribute(162, "for", "quantity");
                formBuilder.AddContent(163, localizer["Quantity"]);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(164, "\n");
                // The min and max attributes come from the offer, and ValidateQuantity enforces
                // the same limits when the field changes.
                formBuilder.OpenComponent<InputNumber<int?>>(165);
                formBuilder.AddComponentParameter(166, "id", "quantity");
                formBuilder.AddComponentParameter(167, "class", "form-control");
                formBuilder.AddComponentParameter(168, "min", offer.MinQuantity);
                formBuilder.AddComponentParameter(169, "max", offer.MaxQuantity);
                formBuilder.AddComponentParameter(170, "Value", Order.Quantity);
                formBuilder.AddComponentParameter(171, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Order.Quantity = value));
                formBuilder.AddComponentParameter(172, "ValueExpression", (Expression<Func<int?>>)(() => Order.Quantity));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(173, "\n");
                AddFieldValidationMessage(formBuilder, 174, () => Order.Quantity);
                formBuilder.CloseElement();
                formBuilder.CloseElement();

                // Provider-specific settings edit the shared Order and OrderProviderData directly.
                // The reference capture is what lets ChangeTermDuration notify this child.
                if (providerInstance.Provider.Name.Equals("Microsoft"))
                {
                    formBuilder.OpenComponent<MicrosoftOrderSettings>(180);
                    formBuilder.AddComponentParameter(181, "OfferType", offer.OfferType);
                    formBuilder.AddComponentParameter(182, "IsTrialOffer", offer.IsTrial);
                    formBuilder.AddComponentParameter(183, "Order", Order);
                    formBuilder.AddComponentParameter(184, "OrderProviderData", OrderProviderData);
                    formBuilder.AddComponentParameter(185, "ProviderInstanceId", ProviderInstanceId);
                    formBuilder.AddComponentParameter(186, "CustomerId", CustomerId);
                    formBuilder.AddComponentParameter(187, "HasNoTerm", hasNoTerm);
                    formBuilder.AddComponentReferenceCapture(188, component => orderSettingsComponent = (MicrosoftOrderSettings)component);
                    formBuilder.CloseComponent();
                }
                else if (providerInstance.GetProviderName().Equals("Generic", StringComparison.OrdinalIgnoreCase))
                {
                    formBuilder.OpenComponent<GenericProviderSubscriptionCreation>(189);
                    formBuilder.AddComponentParameter(190, "Order", Order);
                    formBuilder.CloseComponent();
                }

                // Margin, reseller, internal id and PO number inputs exist only for non-customer
                // users, which matches the role checks in validation and price fetching.
                if (!userRole.Equals(UserRole.Customer))
                {
                    formBuilder.AddMarkupContent(191, "<div class=\"separator separator-dashed my-7\"></div>\n");
                    formBuilder.OpenElement(192, "div");
                    formBuilder.AddAttribute(193, "class", "row mb-6");
                    formBuilder.OpenElement(194, "div");
                    formBuilder.AddAttribute(195, "class", "col-sm-12");
                    formBuilder.OpenElement(196, "label");
                    formBuilder.AddAttribute(197, "class", "form-check form-check-custom form-check-solid align-items-start");
                    formBuilder.OpenElement(198, "input");
                    // The checkbox is not bound to any field; its checked state lives only in the
                    // browser, and ToogleCustomPriceMargin reacts to each change.
                    formBuilder.AddAttribute(199, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToogleCustomPriceMargin));
                    formBuilder.AddAttribute(200, "class", "form-check-input me-2");
                    formBuilder.AddAttribute(201, "type", "checkbox");
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(202, "\n");
                    formBuilder.OpenElement(203, "span");
                    formBuilder.AddAttribute(204, "class", "form-check-label d-flex flex-column align-items-start");
                    formBuilder.OpenElement(205, "span");
                    formBuilder.AddAttribute(206, "class", "form-label mb-0");
                    formBuilder.AddContent(207, localizer["SetCustomPriceMargin"]);
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(208, "\n");
                    formBuilder.OpenElement(209, "span");
                    formBuilder.AddAttribute(210, "class", "form-text");
                    formBuilder.AddContent(211, localizer["CustomPriceMarginHint"]);
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();

                    // The margin inputs appear once the checkbox has created a margin, and they
                    // are disabled while a price is being fetched.
                    if (Order.SubscriptionMargin != null)
                    {
                        formBuilder.OpenElement(212, "div");
                        formBuilder.AddAttribute(213, "class", "row mb-6");
                        formBuilder.OpenElement(214, "div");
                        formBuilder.AddAttribute(215, "class", "col-lg-3 col-md-4 col-sm-6");
                        formBuilder.OpenElement(216, "label");
                        formBuilder.AddAttribute(217, "class", "form-label fw-bold fs-6 required");
                        formBuilder.AddContent(218, localizer["MarginRule"]);
                        formBuilder.CloseElement();
                        formBuilder.AddMarkupContent(219, "\n");
                        formBuilder.OpenComponent<InputSelect<MarginRule>>(220);
                        formBuilder.AddComponentParameter(221, "class", "form-select");
                        formBuilder.AddComponentParameter(222, "disabled", isFetchingPrice);
                        formBuilder.AddComponentParameter(223, "Value", Order.SubscriptionMargin.MarginRule);
                        formBuilder.AddComponentParameter(224, "ValueChanged", EventCallback.Factory.Create<MarginRule>(this, ChangeMarginRule));
                        formBuilder.AddComponentParameter(225, "ValueExpression", (Expression<Func<MarginRule>>)(() => Order.SubscriptionMargin.MarginRule));
                        formBuilder.AddAttribute(226, "ChildContent", (RenderFragment)(optionsBuilder =>
                        {
                            optionsBuilder.OpenElement(227, "option");
                            optionsBuilder.AddAttribute(228, "value");
                            optionsBuilder.AddAttribute(229, "class", "text-muted");
                            optionsBuilder.AddContent(230, localizer["SelectAnOption"]);
                            optionsBuilder.CloseElement();
                            // The first option has an empty value, so no rule is chosen until the
                            // user picks one from MarginRule.List.
                            foreach (MarginRule marginRule in MarginRule.List())
                            {
                                optionsBuilder.OpenElement(231, "option");
                                optionsBuilder.AddAttribute(232, "value", marginRule);
                                optionsBuilder.AddContent(233, localizer[marginRule.Name]);
                                optionsBuilder.CloseElement();
                            }
                        }));
                        formBuilder.CloseComponent();
                        formBuilder.AddMarkupContent(234, "\n");
                        AddFieldValidationMessage(formBuilder, 235, () => Order.SubscriptionMargin.MarginRule);
                        formBuilder.CloseElement();
                        formBuilder.AddMarkupContent(241, "\n");
                        formBuilder.OpenElement(242, "div");
                        formBuilder.AddAttribute(243, "class", "col-lg-3 col-md-4 col-sm-6");
                        formBuilder.OpenElement(244, "label");
                        formBuilder.AddAttribute(245, "class", "form-label fw-bold fs-6 required");
                        formBuilder.AddContent(246, localizer["PriceMargin"]);
                        formBuilder.CloseElement();
                        formBuilder.AddMarkupContent(247, "\n");
                        formBuilder.OpenElement(248, "div");
                        formBuilder.AddAttribute(249, "class", "input-group");
                        formBuilder.OpenComponent<InputNumber<decimal?>>(250);
                        formBuilder.AddComponentParameter(251, "disabled", isFetchingPrice);
                        formBuilder.AddComponentParameter(252, "Value", Order.SubscriptionMargin.Value);
                        formBuilder.AddComponentParameter(253, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, ChangeMarginValue));
                        formBuilder.AddComponentParameter(254, "ValueExpression", (Expression<Func<decimal?>>)(() => Order.SubscriptionMargin.Value));
                        formBuilder.AddComponentParameter(255, "class", "form-control");
                        // These attribute limits match the 0 to under 1000 range that
                        // ChangeMarginRule and ChangeMarginValue require before they fetch a
                        // price.
                        formBuilder.AddComponentParameter(256, "min", "0");
                        formBuilder.AddComponentParameter(257, "max", "999");
                        formBuilder.CloseComponent();
                        formBuilder.AddMarkupContent(258, "\n");
                        formBuilder.AddMarkupContent(259, "<div class=\"input-group-text text-muted\">\n%\n</div>");
                        formBuilder.CloseElement();
                        formBuilder.AddMarkupContent(260, "\n");
                        AddFieldValidationMessage(formBuilder, 261, () => Order.SubscriptionMargin.Value);
                        formBuilder.CloseElement();
                        formBuilder.CloseElement();
                    }

                    // For Reseller users the row is hidden with d-none rather than removed. For
                    // indirect providers the label is marked required, matching
                    // ValidateAssociatedReseller.
                    formBuilder.OpenElement(267, "div");
                    formBuilder.AddAttribute(268, "class", "row mb-6 " + (userRole.Equals(UserRole.Reseller) ? "d-none" : string.Empty));
                    formBuilder.OpenElement(269, "div");
                    formBuilder.AddAttribute(270, "class", "col-sm-6");
                    formBuilder.OpenElement(271, "label");
                    formBuilder.AddAttribute(272, "class", "form-label fw-bold fs-6 " + (isIndirectProvider ? "required" : string.Empty));
                    formBuilder.AddContent(273, localizer["AssociatedReseller"]);
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(274, "\n");
                    formBuilder.OpenComponent<InputSelect<Guid?>>(275);
                    formBuilder.AddComponentParameter(276, "Value", Order.ResellerId);
                    formBuilder.AddComponentParameter(277, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, ChangeReseller));
                    formBuilder.AddComponentParameter(278, "ValueExpression", (Expression<Func<Guid?>>)(() => Order.ResellerId));
                    // Locked whenever ResellerId came from the route or from claims, so only the
                    // resellers list case can be changed.
                    formBuilder.AddComponentParameter(279, "disabled", !string.IsNullOrWhiteSpace(ResellerId));
                    formBuilder.AddComponentParameter(280, "class", "form-select fw-bold");
                    formBuilder.AddAttribute(281, "ChildContent", (RenderFragment)(optionsBuilder =>
                    {
                        // The empty option stands for no reseller and binds Order.ResellerId to
                        // null.
                        optionsBuilder.OpenElement(282, "option");
                        optionsBuilder.AddAttribute(283, "value");
                        optionsBuilder.AddAttribute(284, "class", "text-muted");
                        optionsBuilder.AddContent(285, localizer["None/Direct"]);
                        optionsBuilder.CloseElement();
                        foreach (ResellerViewModel reseller in resellers)
                        {
                            optionsBuilder.OpenElement(286, "option");
                            optionsBuilder.AddAttribute(287, "value", reseller.Id);
                            optionsBuilder.AddContent(288, reseller.CompanyName);
                            optionsBuilder.AddContent(289, " ");
                            // Each reseller shows as its company name followed by its internal
                            // identifier in brackets, when it has one.
                            optionsBuilder.AddContent(290, !string.IsNullOrEmpty(reseller.InternalIdentifier) ? "(" + reseller.InternalIdentifier + ")" : "");
                            optionsBuilder.CloseElement();
                        }
                    }));
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(291, "\n");
                    AddFieldValidationMessage(formBuilder, 292, () => Order.ResellerId);
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(298, "\n");

                    formBuilder.OpenElement(299, "div");
                    formBuilder.AddAttribute(300, "class", "row mb-6");
                    formBuilder.OpenElement(301, "div");
                    formBuilder.AddAttribute(302, "class", "col-sm-6");
                    formBuilder.OpenElement(303, "label");
                    formBuilder.AddAttribute(304, "class", "form-label fw-bold fs-6");
                    formBuilder.AddContent(305, localizer["SubscriptionInternalId"]);
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(306, "\n");
                    formBuilder.OpenComponent<InputText>(307);
                    formBuilder.AddComponentParameter(308, "class", "form-control");
                    formBuilder.AddComponentParameter(309, "Value", Order.SubscriptionInternalId);
                    formBuilder.AddComponentParameter(310, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Order.SubscriptionInternalId = value));
                    formBuilder.AddComponentParameter(311, "ValueExpression", (Expression<Func<string>>)(() => Order.SubscriptionInternalId));
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(312, "\n");
                    AddFieldValidationMessage(formBuilder, 313, () => Order.SubscriptionInternalId);
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(319, "\n");

                    formBuilder.OpenElement(320, "div");
                    formBuilder.AddAttribute(321, "class", "row mb-6");
                    formBuilder.OpenElement(322, "div");
                    formBuilder.AddAttribute(323, "class", "col-sm-6");
                    formBuilder.OpenElement(324, "label");
                    formBuilder.AddAttribute(325, "class", "form-label fw-bold fs-6");
                    formBuilder.AddContent(326, localizer["PONumber"]);
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(327, "\n");
                    formBuilder.OpenComponent<InputText>(328);
                    formBuilder.AddComponentParameter(329, "class", "form-control");
                    formBuilder.AddComponentParameter(330, "Value", Order.PONumber);
                    formBuilder.AddComponentParameter(331, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Order.PONumber = value));
                    formBuilder.AddComponentParameter(332, "ValueExpression", (Expression<Func<string>>)(() => Order.PONumber));
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(333, "\n");
                    AddFieldValidationMessage(formBuilder, 334, () => Order.PONumber);
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(340, "\n");

            // Rendered outside the EditForm with its own validation, which HandleSubmit checks
            // through the captured reference. Edits come back through ProviderDataChanged into
            // OrderProviderData.
            builder.OpenComponent<OrderProviderData>(341);
            builder.AddComponentParameter(342, "Offer", offer);
            builder.AddComponentParameter(343, "CustomerId", CustomerId);
            builder.AddComponentParameter(344, "ResellerId", Order.ResellerId);
            builder.AddComponentParameter(345, "Currency", providerInstance.GetProviderInstanceBillingCurrency());
            builder.AddComponentParameter(346, "ProviderInstanceId", ProviderInstanceId);
            builder.AddComponentParameter(347, "ParentSubscriptionId", Order.ParentSubscriptionId);
            builder.AddComponentParameter(348, "ProviderData", OrderProviderData);
            builder.AddComponentParameter(349, "ProviderDataChanged", EventCallback.Factory.Create<OrderProviderDataViewModel>(this, value => OrderProviderData = value));
            builder.AddComponentReferenceCapture(350, component => orderProviderDataComponent = (OrderProviderData)component);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(351, "\n");

            // Summary sidebar; the data-kt-sticky attributes are passed through unchanged as
            // markup.
            builder.OpenElement(352, "div");
            builder.AddAttribute(353, "class", "flex-column flex-lg-row-auto w-lg-300px w-xl-300px mb-10 order-1 order-lg-2");
            builder.OpenElement(354, "div");
            builder.AddAttribute(355, "class", "card");
            builder.AddAttribute(356, "id", "kt_sticky_subscription");
            builder.AddAttribute(357, "data-kt-sticky", "true");
            builder.AddAttribute(358, "data-kt-sticky-name", "subscription-summary");
            builder.AddAttribute(359, "data-kt-sticky-offset", "{default: false, lg: '200px'}");
            builder.AddAttribute(360, "data-kt-sticky-width", "{lg: '300px', xl: '300px'}");
            builder.AddAttribute(361, "data-kt-sticky-left", "auto");
            builder.AddAttribute(362, "data-kt-sticky-top", "100px");
            builder.AddAttribute(363, "data-kt-sticky-animation", "true");
            builder.AddAttribute(364, "data-kt-sticky-zindex", "95");
            builder.OpenElement(365, "div");
            builder.AddAttribute(366, "class", "card-header border-0");
            builder.OpenElement(367, "h3");
            builder.AddAttribute(368, "class", "card-title");
            builder.AddContent(369, localizer["Summary"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(370, "\n");
            builder.OpenElement(371, "div");
            builder.AddAttribute(372, "class", "card-body pt-0");

            // Totals appear only while a price exists. With no price and no price error, a warning
            // shows the no-relationship text instead.
            if (Order.Price != null)
            {
                builder.OpenElement(373, "div");
                builder.AddAttribute(374, "class", "row mb-3");
                builder.OpenElement(375, "div");
                builder.AddAttribute(376, "class", "col-sm-12 mb-3 text-end");
                builder.OpenElement(377, "div");
                builder.AddAttribute(378, "class", "d-flex justify-content-between flex-wrap");
                builder.OpenElement(379, "div");
                builder.AddAttribute(380, "class", "fw-bold text-gray-400 mw-100px text-start");
                // BillingFrequency.None gets a plain unit-price label; any other frequency has its
                // localized name put into the "{frequency}" placeholder.
                if (Order.BillingFrequency.Equals(BillingFrequency.None))
                {
                    builder.AddContent(381, localizer["UnitPrice"]);
                }
                else
                {
                    builder.AddContent(382, localizer["UnitFrequencyPrice"].Value.Replace("{frequency}", localizer[Order.BillingFrequency.Name]));
                }
                builder.CloseElement();
                builder.AddMarkupContent(383, "\n");
                builder.OpenElement(384, "div");
                builder.AddAttribute(385, "class");
                // The zero test reads Order.Price, but the main figure shown is costPrice.
                // Non-customer users also see Order.Price below it.
                if (Order.Price.Value == 0)
                {
                    builder.AddMarkupContent(386, "<span class=\"no-value\"></span>");
                }
                else
                {
                    builder.OpenElement(387, "div");
                    builder.AddAttribute(388, "class", "fs-4 fw-bolder");
                    builder.AddContent(389, costPrice.Value);
                    builder.AddContent(390, " ");
                    builder.AddContent(391, CultureConstants.CurrencyMapping[costPrice.Currency.Name]);
                    builder.CloseElement();
                    if (!userRole.Equals(UserRole.Customer))
                    {
                        builder.OpenElement(392, "div");
                        builder.AddAttribute(393, "class", "text-gray-400");
                        builder.AddContent(394, Order.Price.Value);
                        builder.AddContent(395, " ");
                        builder.AddContent(396, CultureConstants.CurrencyMapping[Order.Price.Currency.Name]);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(397, "\n");

                builder.OpenElement(398, "div");
                builder.AddAttribute(399, "class", "row");
                builder.OpenElement(400, "div");
                builder.AddAttribute(401, "class", "col-sm-12 mb-3 text-end");
                builder.OpenElement(402, "div");
                builder.AddAttribute(403, "class", "d-flex justify-content-between flex-wrap");
                builder.OpenElement(404, "div");
                builder.AddAttribute(405, "class", "fw-bold text-gray-400");
                builder.AddContent(406, localizer["Quantity"]);
                builder.CloseElement();
                builder.AddMarkupContent(407, "\n");
                builder.OpenElement(408, "div");
                builder.AddAttribute(409, "class", "fs-4 fw-bolder");
                builder.AddContent(410, "x");
                // A negative quantity is shown as 0, consistent with CalculatePriceWithQuantity.
                builder.AddContent(411, Order.Quantity < 0 ? 0 : Order.Quantity);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(412, "\n<div class=\"separator separator-dashed my-7 \"></div>\n");

                builder.OpenElement(413, "div");
                builder.AddAttribute(414, "class", "row");
                builder.OpenElement(415, "div");
                builder.AddAttribute(416, "class", "col-sm-12 text-end");
                builder.OpenElement(417, "div");
                builder.AddAttribute(418, "class", "d-flex justify-content-between flex-wrap");
                builder.OpenElement(419, "div");
                builder.AddAttribute(420, "class", "fw-bold text-gray-400 mw-100px text-start");
                if (Order.BillingFrequency.Equals(BillingFrequency.None))
                {
                    builder.AddContent(421, localizer["TotalPrice"]);
                }
                else
                {
                    builder.AddContent(422, localizer["TotalFrequencyPrice"].Value.Replace("{frequency}", localizer[Order.BillingFrequency.Name]));
                }
                builder.CloseElement();
                builder.AddMarkupContent(423, "\n");
                builder.OpenElement(424, "div");
                builder.AddAttribute(425, "class");
                if (Order.Price.Value == 0)
                {
                    builder.AddMarkupContent(426, "<span class=\"no-value\"></span>");
                }
                else
                {
                    builder.OpenElement(427, "div");
                    builder.AddAttribute(428, "class", "fs-2 fw-bolder");
                    // The total is the unit price times quantity; for example, a cost of 10 with
                    // quantity 4 shows 40.
                    builder.AddContent(429, CalculatePriceWithQuantity(costPrice.Value));
                    builder.AddContent(430, " ");
                    builder.AddContent(431, CultureConstants.CurrencyMapping[costPrice.Currency.Name]);
                    builder.CloseElement();
                    if (!userRole.Equals(UserRole.Customer))
                    {
                        builder.OpenElement(432, "div");
                        builder.AddAttribute(433, "class", "text-gray-400");
                        builder.AddContent(434, CalculatePriceWithQuantity(Order.Price.Value));
                        builder.AddContent(435, " ");
                        builder.AddContent(436, CultureConstants.CurrencyMapping[Order.Price.Currency.Name]);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (!showOfferPriceErrorMessage)
            {
                builder.OpenElement(437, "div");
                builder.AddAttribute(438, "class", "notice d-flex bg-light-warning rounded border-warning border border-dashed p-3 align-items-center");
                builder.AddMarkupContent(439, "<span class=\"svg-icon svg-icon-2hx svg-icon-warning me-3\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24px\" height=\"24px\" viewBox=\"0 0 24 24\" version=\"1.1\" fill=\"currentcolor\"><path d=\"M11.1669899,4.49941818 L2.82535718,19.5143571 C2.557144,19.9971408 2.7310878,20.6059441 3.21387153,20.8741573 C3.36242953,20.9566895 3.52957021,21 3.69951446,21 L21.2169432,21 C21.7692279,21 22.2169432,20.5522847 22.2169432,20 C22.2169432,19.8159952 22.1661743,19.6355579 22.070225,19.47855 L12.894429,4.4636111 C12.6064401,3.99235656 11.9909517,3.84379039 11.5196972,4.13177928 C11.3723594,4.22181902 11.2508468,4.34847583 11.1669899,4.49941818 Z\" fill=\"currentcolor\" opacity=\"0.3\"></path>\n<rect fill=\"currentcolor\" x=\"11\" y=\"9\" width=\"2\" height=\"7\" rx=\"1\"></rect>\n<rect fill=\"currentcolor\" x=\"11\" y=\"17\" width=\"2\" height=\"2\" rx=\"1\"></rect></svg></span>\n");
                builder.OpenElement(440, "div");
                builder.AddAttribute(441, "class", "d-flex flex-stack flex-grow-1");
                builder.OpenElement(442, "div");
                builder.AddAttribute(443, "class", "fw-bold");
                builder.OpenElement(444, "div");
                builder.AddAttribute(445, "class", "fs-7 text-gray-700");
                builder.OpenElement(446, "span");
                builder.AddContent(447, localizer["WarningNoRelationBetweenCSPAndCustomer"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(448, "<div class=\"separator my-7\"></div>\n");
            builder.OpenElement(449, "div");
            builder.AddAttribute(450, "class", "d-flex justify-content-center");
            // While a price is loading, the Cancel and Submit buttons are replaced by one disabled
            // spinner button, so nothing can be submitted with a stale price.
            if (isFetchingPrice)
            {
                builder.OpenElement(451, "button");
                builder.AddAttribute(452, "disabled");
                builder.AddAttribute(453, "class", "btn btn-primary w-100");
                builder.OpenComponent<SmallSpinner>(454);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // Cancel asks for confirmation first and then goes back to the offers list.
                builder.OpenComponent<ButtonWithConfirmationDialog>(455);
                builder.AddComponentParameter(456, "ButtonCss", "btn btn-light me-3");
                builder.AddComponentParameter(457, "ConfirmationMessage", localizer["AreYouSureYouWantToCancel"].Value);
                builder.AddComponentParameter(458, "ConfirmationYesAction", EventCallback.Factory.Create(this, NavigateToOffers));
                builder.AddComponentParameter(459, "IconType", IconType.Warning);
                builder.AddAttribute(460, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(461, localizer["Cancel"])));
                builder.CloseComponent();
                builder.AddMarkupContent(462, "\n");
                // This button sits outside the EditForm, so clicking it only opens the
                // confirmation overlay; HandleSubmit runs from that overlay. It is disabled
                // without a price, while submitting, or when canCreate is false.
                builder.OpenElement(463, "button");
                builder.AddAttribute(464, "type", "submit");
                builder.AddAttribute(465, "class", "btn btn-primary");
                builder.AddAttribute(466, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showConfirmMessage = true));
                builder.AddAttribute(467, "disabled", Order.Price == null || isSubmitting || !canCreate);
                if (isSubmitting)
                {
                    builder.OpenElement(468, "span");
                    builder.AddAttribute(469, "class", "indicator-progress " + (isSubmitting ? "d-flex" : "d-none"));
                    builder.AddContent(470, localizer["Submitting"]);
                    builder.AddMarkupContent(471, "\n");
                    builder.OpenComponent<SmallSpinner>(472);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(473, "span");
                    builder.AddAttribute(474, "class", "indicator-label " + (isSubmitting ? "d-none" : string.Empty));
                    builder.AddContent(475, localizer["SubmitOrder"]);
                    builder.CloseElement();
                }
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

        // The confirmation overlay is always present and shown by removing d-none; its Submit
        // button starts HandleSubmit, which hides it again.
        builder.OpenElement(476, "div");
        builder.AddAttribute(477, "class", "swal2-container swal2-center swal2-backdrop-show  " + (showConfirmMessage ? string.Empty : "d-none"));
        builder.OpenElement(478, "div");
        builder.AddAttribute(479, "class", "swal2-popup swal2-modal swal2-icon-warning swal2-show d-grid");
        builder.AddMarkupContent(480, "<div class=\"swal2-icon swal2-question swal2-icon-show d-flex\"><div class=\"swal2-icon-content\">?</div></div>\n");
        builder.OpenElement(481, "div");
        builder.AddAttribute(482, "class", "swal2-html-container text-center mt-10 d-block");
        builder.AddContent(483, localizer["AreYouSureYouWantToSubmitOrder"]);
        builder.CloseElement();
        builder.AddMarkupContent(484, "\n");
        builder.OpenElement(485, "div");
        builder.AddAttribute(486, "class", "swal2-actions");
        builder.OpenElement(487, "button");
        builder.AddAttribute(488, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
        builder.AddAttribute(489, "type", "button");
        builder.AddAttribute(490, "class", "swal2-confirm btn btn-primary d-inline-block");
        builder.AddContent(491, localizer["Submit"]);
        builder.CloseElement();
        builder.AddMarkupContent(492, "\n");
        builder.OpenElement(493, "button");
        builder.AddAttribute(494, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showConfirmMessage = false));
        builder.AddAttribute(495, "type", "button");
        builder.AddAttribute(496, "class", "swal2-cancel btn btn-light d-inline-block");
        builder.AddContent(497, localizer["Cancel"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(498, "\n");

        // Shown when either the main form or the provider data form fails validation in
        // HandleSubmit.
        builder.OpenElement(499, "div");
        builder.AddAttribute(500, "class", "swal2-container swal2-center swal2-backdrop-show " + (showInvalidFormMessage ? string.Empty : "d-none"));
        builder.OpenElement(501, "div");
        builder.AddAttribute(502, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
        builder.AddMarkupContent(503, "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\"><span class=\"swal2-x-mark-line-left\"></span>\n<span class=\"swal2-x-mark-line-right\"></span></span></div>\n");
        builder.OpenElement(504, "div");
        builder.AddAttribute(505, "class", "swal2-html-container text-center mt-10");
        builder.AddContent(506, localizer["InvalidFormMessage"]);
        builder.CloseElement();
        builder.AddMarkupContent(507, "\n");
        builder.OpenElement(508, "div");
        builder.AddAttribute(509, "class", "swal2-actions");
        builder.OpenElement(510, "button");
        builder.AddAttribute(511, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showInvalidFormMessage = false));
        builder.AddAttribute(512, "type", "button");
        builder.AddAttribute(513, "class", "swal2-confirm btn btn-primary");
        builder.AddContent(514, localizer["OkMessage"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(515, "\n");

        builder.OpenElement(516, "div");
        builder.AddAttribute(517, "class", "swal2-container swal2-center swal2-backdrop-show " + (showSuccessMessage ? string.Empty : "d-none"));
        builder.OpenElement(518, "div");
        builder.AddAttribute(519, "class", "swal2-popup swal2-modal swal2-icon-success swal2-show d-grid");
        builder.AddMarkupContent(520, "<div class=\"swal2-icon swal2-success swal2-icon-show d-flex\"><div class=\"swal2-success-circular-line-left\" style=\"background-color: rgb(255, 255, 255);\"></div>\n<span class=\"swal2-success-line-tip\"></span> <span class=\"swal2-success-line-long\"></span>\n<div class=\"swal2-success-ring\"></div> <div class=\"swal2-success-fix\" style=\"background-color: rgb(255, 255, 255);\"></div>\n<div class=\"swal2-success-circular-line-right\" style=\"background-color: rgb(255, 255, 255);\"></div></div>\n");
        builder.OpenElement(521, "div");
        builder.AddAttribute(522, "class", "swal2-html-container text-center mt-10");
        builder.AddContent(523, localizer["OrderSubmitted"]);
        builder.CloseElement();
        // When the sync button is shown it gets the primary style, and OK drops to the lighter
        // style.
        string okButtonCss = showSyncToConnectionButton ? "btn-light-primary" : "btn-primary";
        builder.OpenElement(524, "div");
        builder.AddAttribute(525, "class", "swal2-actions");
        builder.OpenElement(526, "button");
        builder.AddAttribute(527, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToSubscriptions));
        builder.AddAttribute(528, "type", "button");
        builder.AddAttribute(529, "class", "swal2-confirm btn " + okButtonCss);
        builder.AddContent(530, localizer["OkMessage"]);
        builder.CloseElement();
        // The sync button leads to the connection mapping page for the new order.
        if (showSyncToConnectionButton)
        {
            builder.OpenElement(531, "button");
            builder.AddAttribute(532, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToMappingPage));
            builder.AddAttribute(533, "type", "button");
            builder.AddAttribute(534, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(535, localizer["SyncToConnection"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(536, "\n");

        // Shows the server's error Description when there is one, otherwise the generic
        // invalid-form text.
        builder.OpenElement(537, "div");
        builder.AddAttribute(538, "class", "swal2-container swal2-center swal2-backdrop-show " + (showErrorMessage ? string.Empty : "d-none"));
        builder.OpenElement(539, "div");
        builder.AddAttribute(540, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
        builder.AddMarkupContent(541, "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\"><span class=\"swal2-x-mark-line-left\"></span>\n<span class=\"swal2-x-mark-line-right\"></span></span></div>\n");
        builder.OpenElement(542, "div");
        builder.AddAttribute(543, "class", "swal2-html-container text-center mt-10");
        builder.AddContent(544, !string.IsNullOrWhiteSpace(errorResponse?.Description) ? errorResponse.Description : localizer["InvalidFormMessage"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(545, "\n");
        builder.OpenElement(546, "div");
        builder.AddAttribute(547, "class", "swal2-actions");
        builder.OpenElement(548, "button");
        builder.AddAttribute(549, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showErrorMessage = false));
        builder.AddAttribute(550, "type", "button");
        builder.AddAttribute(551, "class", "swal2-confirm btn btn-primary");
        builder.AddContent(552, localizer["OkMessage"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Appears after a failed price fetch, preferring LocalizedDescription. Closing it also
        // leaves the page for the subscriptions list.
        if (showOfferPriceErrorMessage)
        {
            string errorMessage = errorResponse?.LocalizedDescription ?? errorResponse?.Description;
            builder.OpenComponent<ErrorModal>(553);
            builder.AddComponentParameter(554, "Message", errorMessage);
            builder.AddComponentParameter(555, "CorrelationId", errorResponse?.CorrelationId);
            builder.AddComponentParameter(556, "Show", showOfferPriceErrorMessage);
            builder.AddComponentParameter(557, "OnClosed", EventCallback.Factory.Create(this, () =>
            {
                showOfferPriceErrorMessage = false;
                NavigateToSubscriptions();
            }));
            builder.CloseComponent();
        }
    }
}
