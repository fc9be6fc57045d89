/*
 * Drives a Blazor page, built by hand in BuildRenderTree, that moves an existing subscription onto
 * another offer. Initialization checks the view permission, reads the user's role and loads the
 * eligible transitions, which a modal lists. Clicking one runs ChangeOffer, which loads the target
 * offer and the candidate destinations, prices them and binds the form to that transition. The
 * term, frequency and destination handlers write into that same transition and reprice it.
 * Submitting goes through a confirmation modal to HandleSubmit, whose response picks a success,
 * error or conflict modal; a conflict can lead to a sync and a full reload.
 */
using System.Net.Http.Json;
using System.Linq.Expressions;
using System.Net;
using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Offers;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Partials.Subscriptions;
using Microsoft.AspNetCore.Components.Authorization;

namespace Spa.Pages.Customers.Partials.Subscriptions;

/// <summary>
/// When reached as a page, the component renders inside PrivateLayout, and its base class supplies
/// the ComponentCancellationToken that the subscription and offer lookups below pass on.
/// </summary>
[Layout(typeof(PrivateLayout))]
public class Upgrade : ComponentWithCancellationToken
{
    /// <summary>
    /// The subscription being upgraded. Its ids, segment and margin feed the lookups, and its
    /// current term and quantity bound the term list and the new quantity.
    /// </summary>
    [Parameter] public SubscriptionViewModel Subscription { get; set; } = null!;

    /// <summary>
    /// Passed only to GetEligibleSubscriptions; the offer and price lookups use
    /// Subscription.ResellerId instead.
    /// </summary>
    [Parameter] public string? ResellerId { get; set; }

    public string successResponse = String.Empty;
    public bool IsFetchingPrice;
    /// <summary>
    /// Null until an upgrade is picked in the modal, and the form and summary render only once it
    /// is set. The handlers write the user's choices straight into this object, so it is also the
    /// payload HandleSubmit sends.
    /// </summary>
    public SubscriptionTransitionViewModel subscriptionTransition = null!;
    /// <summary>
    /// The offer fetched for the picked transition; its price list, terms and minimum quantity
    /// drive pricing, the select options and quantity validation.
    /// </summary>
    public OfferViewModel offerToUpgrade = null!;
    /// <summary>
    /// Existing subscriptions the upgrade may go into; they fill the destination select and supply
    /// the term and frequency that ChangeDestinationSubscription copies.
    /// </summary>
    public IList<SubscriptionListItem> destinationSubscriptions = null!;
    /// <summary>
    /// Null until OnInitializedAsync finishes; the modal reads it only once isLoading is false.
    /// </summary>
    public IEnumerable<SubscriptionTransitionViewModel>? eligibleUpgrades;
    private bool isLoading;
    /// <summary>
    /// Starts true so the modal shows on the first render; ChangeOffer hides it and the header
    /// button shows it again.
    /// </summary>
    private bool showEligibleUpgrades = true;
    /// <summary>
    /// Set while ChangeOffer is loading, so the form area and summary show spinners instead of
    /// reading half-loaded fields.
    /// </summary>
    private bool isFetchingOffer;
    private bool isSubmitting;
    private bool showSuccessMessage;
    private bool showErrorMessage;
    /// <summary>
    /// Created on the first ChangeOffer call together with messageStore; the store holds the
    /// quantity messages that ValidateQuantity adds.
    /// </summary>
    private EditContext editContext = null!;
    private ValidationMessageStore messageStore = null!;
    /// <summary>
    /// Unit cost for the chosen term and frequency. UpdateCostPrice creates it, and
    /// ChangeBillingFrequency then replaces only its value, keeping the currency.
    /// </summary>
    private PriceViewModel costPrice = null!;
    /// <summary>
    /// Fetched only for non-customer roles; the summary reads it under the same role check, so for
    /// customers it stays unset without ever being read.
    /// </summary>
    private PriceViewModel revenuePrice = null!;
    private ErrorResponseViewModel? errorResponse;
    /// <summary>
    /// Set in OnInitializedAsync from the role claim; it decides whether revenue prices are fetched
    /// and shown.
    /// </summary>
    private UserRole userRole = null!;
    /// <summary>
    /// Captured in RenderConfirmationModal and opened by the Submit button.
    /// </summary>
    private ConfirmationModal confirmationModalComponent = null!;
    private bool showConflictMessage = false;
    /// <summary>
    /// Body of a 409 response, handed to the conflict modal.
    /// </summary>
    private ConflictingSubscriptionsViewModel? conflictingSubscriptions;
    /// <summary>
    /// Captured in RenderSyncSubscription and used by SyncSubscription to open the sync modal.
    /// </summary>
    private SyncSubscription syncSubscriptionComponent = null!;

    [Parameter] public EventCallback SubscriptionSyncedEventCallback { get; set; }

    [Inject] private IOfferPriceService offerPriceService { get; set; } = null!;
    [Inject] private ISubscriptionsService subscriptionsService { get; set; } = null!;
    [Inject] private IClaimsTokenService claimsTokenService { get; set; } = null!;
    [Inject] private IOffersService offersService { get; set; } = null!;
    [Inject] private IStringLocalizer<Resources> localizer { get; set; } = null!;
    [Inject] private NavigationManager navigationManager { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        // Set first so the modal shows its spinner while the permission, role and transition
        // lookups are awaited.
        isLoading = true;

        var userPermissions = await claimsTokenService.GetPermissions();
        // Without the view permission the user is redirected. Returning here leaves isLoading
        // true, so the modal keeps its spinner and eligibleUpgrades is never read.
        if (!userPermissions.Contains("Subscription.View"))
        {
            navigationManager.NavigateTo("/Forbidden");
            return;
        }

        var userRoleClaim = await claimsTokenService.GetUserRole();
        // FromName turns the claim value into a role; every UserRole.Customer comparison in this
        // component uses the value set here.
        userRole = UserRole.FromName(userRoleClaim);

        // These are the transitions listed in the modal; clicking one makes it the form's model.
        eligibleUpgrades =
            await subscriptionsService.GetSubscriptionEligibleTransitions(Subscription.Id, Subscription.CustomerId,
                ComponentCancellationToken);

        isLoading = false;
    }

    /// <summary>
    /// Total for the entered quantity. A null or negative quantity yields zero instead of a
    /// product, so an empty field shows 0. Example: price 12.50 with quantity 4 gives 50.00; with
    /// quantity null it gives 0.
    /// </summary>
    private decimal CalculatePriceWithQuantity(decimal price)
        => subscriptionTransition.Quantity is null or < 0 ? decimal.Zero : price * (decimal)subscriptionTransition.Quantity;

    private async Task GetNewOfferPrice()
    {
        // Revenue prices are fetched only for roles other than Customer; for customers this method
        // does nothing and revenuePrice keeps its previous value.
        if (!userRole.Equals(UserRole.Customer))
        {
            IsFetchingPrice = true;

            // Prices the target offer for the transition's current term and frequency with the
            // subscription's customer, instance, reseller, segment and margin. It must therefore
            // run again after either selection changes, which ChangeOffer and
            // ChangeBillingFrequency both do.
            revenuePrice = await offersService.GetOfferRevenuePrice(
                offerToUpgrade.Id,
                Subscription.CustomerId,
                Subscription.ProviderInstanceId,
                Subscription.ResellerId,
                subscriptionTransition.TermDuration,
                subscriptionTransition.BillingFrequency,
                Subscription.Segment,
                ComponentCancellationToken,
                Subscription.Margin);

            IsFetchingPrice = false;
            // Requests a render so the summary picks up the new revenue price.
            StateHasChanged();
        }
    }

    private async Task ChangeOffer(SubscriptionTransitionViewModel subscriptionTransition)
    {
        // The edit context and message store are built only on the first pick, when no transition
        // is set yet. Later picks reuse them, so OnFormUpdate is subscribed once.
        if (this.subscriptionTransition is null)
        {
            this.editContext = new EditContext(subscriptionTransition);
            this.messageStore = new ValidationMessageStore(editContext);
            editContext.OnFieldChanged += OnFormUpdate!;
        }

        // Raising the flag before the first await lets the spinners show, and hiding the modal
        // here closes it immediately after the click.
        isFetchingOffer = true;
        this.subscriptionTransition = subscriptionTransition;
        this.showEligibleUpgrades = false;
        // The offer must load first, because the destination lookup, the cost price and the
        // revenue price all read offerToUpgrade.
        this.offerToUpgrade = await offersService.GetOfferById(
            subscriptionTransition.OfferId,
            Subscription.ProviderInstanceId,
            Subscription.CustomerId,
            Subscription.ResellerId,
            Subscription.Segment,
            ComponentCancellationToken);

        // Candidates are filtered by customer, current subscription, target offer id and
        // ResellerId.
        this.destinationSubscriptions = await subscriptionsService.GetEligibleSubscriptions(
            Subscription.CustomerId, Subscription.Id, offerToUpgrade.Id, ResellerId, ComponentCancellationToken);

        // We need to calculate the cost price at this moment because it will be used in the initial rendering
        // to show it, calculating it later will result in delays on showing the price data
        UpdateCostPrice();

        // Awaited before the fetching flag is cleared, so the summary does not render the new
        // offer with an earlier revenue price.
        await GetNewOfferPrice();

        isFetchingOffer = false;
    }

    private void UpdateCostPrice()
    {
        OfferPriceViewModel offerPrices;

        // For offer types whose price can differ within one term, the entry must match both the
        // term and the billing frequency; otherwise the term alone selects it. Either way exactly
        // one entry is expected: SingleOrDefault throws when several match, and the null-forgiving
        // reads below rely on one being found.
        if (OfferType.SupportsHavingDifferentPricesWithinSameTerm(offerToUpgrade.OfferType))
        {
            offerPrices = offerToUpgrade.Prices.Where(x => x.TermDuration.Equals(subscriptionTransition.TermDuration) &&
                                                           x.BillingFrequencies.Any(bf => bf.Equals(subscriptionTransition.BillingFrequency))).SingleOrDefault()!;
        }
        else
        {
            offerPrices = offerToUpgrade.Prices.Where(x => x.TermDuration.Equals(subscriptionTransition.TermDuration)).SingleOrDefault()!;
        }

        // The listed cost price is converted by the term for the chosen billing frequency, and the
        // currency comes unchanged from the same entry.
        costPrice = new PriceViewModel
        {
            Value = subscriptionTransition.TermDuration.CalculatePriceWithBillingFrequency(offerPrices!.CostPrice!.Value!,
                subscriptionTransition.BillingFrequency),
            Currency = offerPrices.CostPrice!.Currency
        };
    }

    /// <summary>
    /// Choosing an existing destination copies its term and frequency into the transition, and the
    /// term and frequency selects stay disabled while one is set. The empty New Subscription option
    /// sets null and leaves the current term and frequency as they were.
    /// </summary>
    private void ChangeDestinationSubscription(Guid? subscriptionId)
    {
        subscriptionTransition.DestinationSubscriptionId = subscriptionId;

        if (subscriptionTransition.DestinationSubscriptionId.HasValue)
        {
            // The id comes from an option built from destinationSubscriptions, so the lookup is
            // expected to find it.
            var destinationSubscription =
                destinationSubscriptions.FirstOrDefault(x => x.Id == subscriptionTransition.DestinationSubscriptionId);
            subscriptionTransition.TermDuration = destinationSubscription!.TermDuration;
            subscriptionTransition.BillingFrequency =  destinationSubscription!.BillingFrequency;
        }
    }

    /// <summary>
    /// Changing the term also resets the frequency. The price entry is looked up for the new term
    /// with the current frequency, and that entry's first listed frequency is applied through
    /// ChangeBillingFrequency, which reprices. Example: if the entry lists two frequencies, the
    /// first becomes selected even when the second was chosen before.
    /// </summary>
    private async Task ChangeTermDuration(TermDuration termDuration)
    {
        subscriptionTransition.TermDuration = termDuration;
        var newOfferPrices = offerPriceService.GetPriceForTermAndBillingFrequency(offerToUpgrade, termDuration, subscriptionTransition.BillingFrequency)!;
        await ChangeBillingFrequency(newOfferPrices.BillingFrequencies.FirstOrDefault()!);
    }

    private async Task ChangeBillingFrequency(BillingFrequency billingFrequency)
    {
        subscriptionTransition.BillingFrequency = billingFrequency;
        // The price entry is found for the current term and the new frequency, and its cost is
        // converted the same way as in UpdateCostPrice.
        var newOfferPrices =
            offerPriceService.GetPriceForTermAndBillingFrequency(offerToUpgrade, subscriptionTransition.TermDuration,
                billingFrequency)!;
            
        // Only the value is replaced, so the currency stays the one UpdateCostPrice set; the
        // revenue price is refetched afterwards.
        costPrice.Value = subscriptionTransition.TermDuration.CalculatePriceWithBillingFrequency(
            newOfferPrices.CostPrice!.Value!, subscriptionTransition.BillingFrequency);

        await GetNewOfferPrice();
    }

    /// <summary>
    /// Keeps the target offer's terms whose Id is not below the current subscription term's Id.
    /// When only one remains, the term select is disabled.
    /// </summary>
    private IList<TermDuration> GetOfferTermDurations()
        => this.offerToUpgrade.GetOfferTerms()
            .Where(x => x.Id >= Subscription.TermDuration.Id)
            .ToList();
    
    /// <summary>
    /// Returns to the subscription's own page, built from the customer id and subscription id. The
    /// modal buttons, Cancel and the success OK all use it.
    /// </summary>
    private void ReturnToManageSubscription()
    {
        this.navigationManager.NavigateTo($"/Customers/{Subscription.CustomerId.ToString()}/Subscriptions/{Subscription.Id}/Subscription");
    }
    
    private async Task HandleSubmit()
    {
        // While set, the submit button becomes a spinner and RenderResultModals shows the page
        // spinner until the request ends.
        this.isSubmitting = true;

        // Validate runs the data-annotation validator and counts the messages already in every
        // store, so a quantity flagged by ValidateQuantity also blocks the request. When invalid,
        // nothing is sent and only the flag is reset.
        if (this.editContext.Validate())
        {
            // The transition object itself is sent, carrying the destination, term, frequency and
            // quantity that the handlers wrote into it.
            var response = await this.subscriptionsService.UpgradeSubscription(
                Subscription.CustomerId,
                Subscription.Id,
                this.subscriptionTransition,
                ComponentCancellationToken);

            // A null response, or one without content, shows no modal; the page only leaves the
            // submitting state.
            if (response is not null && response.Content is not null)
            {
                if (response.IsSuccessStatusCode)
                {
                    this.showSuccessMessage = true;
                }
                else if (response.StatusCode == HttpStatusCode.Conflict)
                {
                    // A 409 carries the conflicting subscriptions, which the conflict modal lists,
                    // offering a sync.
                    conflictingSubscriptions =
                        await response.Content.ReadFromJsonAsync<ConflictingSubscriptionsViewModel>();
                    showConflictMessage = true;
                }
                else
                {
                    // Any other failure is read into an error model whose description and
                    // correlation id the error modal shows.
                    errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                    this.showErrorMessage = true;
                }
            }
        }

        this.isSubmitting = false;
    }

    /// <summary>
    /// Handles the edit context's field changes. The changed field's custom messages are cleared
    /// first, so a corrected value loses its old message; only Quantity then gets the range check.
    /// InputBase raises ValueChanged before notifying the edit context, so the check sees the new
    /// quantity.
    /// </summary>
    private void OnFormUpdate(object sender, FieldChangedEventArgs args)
    {
        this.messageStore.Clear(args.FieldIdentifier);

        switch (args.FieldIdentifier.FieldName)
        {
            case nameof(subscriptionTransition.Quantity):
                ValidateQuantity();
                break;
        }
    }

    /// <summary>
    /// Accepts quantities from the offer's minimum up to the current subscription quantity, both
    /// inclusive. A null quantity makes both lifted comparisons false, so it passes here. Example:
    /// minimum 1, current 10 and entry 12 give QuantityNotValid with 1 and 10 filled in. When
    /// minimum and current are both 5, QuantityMustBe with 5 is used, since only one value fits.
    /// </summary>
    private void ValidateQuantity()
    {
        if (subscriptionTransition.Quantity < offerToUpgrade.MinQuantity ||
            subscriptionTransition.Quantity > Subscription.Quantity)
        {
            var message = offerToUpgrade.MinQuantity == Subscription.Quantity
                ? localizer[nameof(Resources.QuantityMustBe)].Value.Replace("{quantity}", $"{Subscription.Quantity}")
                : localizer[nameof(Resources.QuantityNotValid)].Value
                    .Replace("{min}", $"{offerToUpgrade.MinQuantity}").Replace("{max}", $"{Subscription.Quantity}");

            // The message goes into the component's own store, which the quantity
            // ValidationMessage displays and Validate counts in HandleSubmit.
            this.messageStore.Add(this.editContext.Field(nameof(subscriptionTransition.Quantity)), message);
        }
    }
    
    /// <summary>
    /// Selects between plain unit and total labels and the per-frequency labels in the summary.
    /// </summary>
    private bool IsBillingFrequencyNone()
        => subscriptionTransition.BillingFrequency.Equals(BillingFrequency.None);
    
    /// <summary>
    /// Called from the conflict modal. It closes that modal first, then opens the sync modal
    /// through the reference captured in RenderSyncSubscription.
    /// </summary>
    private void SyncSubscription()
    {
        showConflictMessage = false;
        syncSubscriptionComponent.OpenModal(Subscription);
    }
    
    /// <summary>
    /// Runs when the sync success modal is dismissed. forceLoad reloads the current address, so the
    /// page is rebuilt and every list and price is fetched again.
    /// </summary>
    private async Task SubscriptionSynced()
    {
        navigationManager.NavigateTo(navigationManager.Uri, forceLoad: true);
    }

    /// <summary>
    /// Looks up localized text by key; term and frequency Name values are also used as keys.
    /// </summary>
    private string Translate(string key) => localizer[key];

    /// <summary>
    /// All five parts are emitted on every render, and each hides itself through flags or CSS
    /// classes, so the captured modal references exist whenever a button needs them. Each helper
    /// uses its own non-overlapping range of sequence numbers, so the diff can match frames between
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderEligibleUpgradesModal(builder);
        RenderUpgradeContent(builder);
        RenderResultModals(builder);
        RenderSyncSubscription(builder);
        RenderConfirmationModal(builder);
    }

    private void RenderEligibleUpgradesModal(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The modal stays in the tree and is hidden with d-none instead of being removed, so
        // reopening it from the header button needs no refetch.
        builder.AddAttribute(1, "class", "swal2-container swal2-center swal2-backdrop-show " + (showEligibleUpgrades ? string.Empty : "d-none"));
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "modal d-block");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-dialog grid-center modal-dialog-centered");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-content w-800px");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-header pb-0 border-0 justify-content-center");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "text-center");
        builder.OpenElement(12, "h1");
        builder.AddAttribute(13, "class", "mb-3 fs-2");
        builder.AddContent(14, Translate("EligibleUpgrades"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "modal-body scroll-y mx-5 mx-xl-18 pt-3 pb-15");

        // Three states: a spinner while loading, the list of transitions when there are any, and a
        // message with a way back when there are none.
        if (isLoading)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "d-flex justify-content-center mh-450px");
            builder.OpenComponent<LoadingSpinner>(20);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (eligibleUpgrades!.Any())
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "text-center mb-13");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "text-muted fw-bold fs-6");
            builder.AddContent(25, Translate("EligibleUpgradesHint"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "mb-15");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "mh-450px w-500px scroll-y me-n7 pe-7");

            // Each row's click calls ChangeOffer with that row's transition; foreach gives every
            // iteration its own variable, so each lambda captures the right one.
            foreach (var upgrade in eligibleUpgrades!)
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "d-flex flex-stack py-5 border-bottom border-gray-300 border-bottom-dashed div-hoverable");
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeOffer(upgrade)));

                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "d-flex align-items-center mx-2");

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "symbol symbol-35px");
                builder.OpenElement(38, "img");
                builder.AddAttribute(39, "src", upgrade.GetImageUrl());
                builder.AddAttribute(40, "alt", "image");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "ms-6");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "d-flex align-items-center fs-5 fw-bolder text-dark");
                // The empty href plus preventDefault stops the offer name link from navigating,
                // while the click still bubbles to the row's handler.
                builder.OpenElement(46, "a");
                builder.AddAttribute(47, "href", "");
                builder.AddEventPreventDefaultAttribute(48, "onclick", true);
                builder.AddAttribute(49, "class", "text-gray-800 text-hover-primary");
                builder.AddContent(50, upgrade.OfferName);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "fw-bold text-muted");
                // The provider shown is that of the current subscription's offer, and it is the
                // same on every row.
                builder.AddContent(54, Subscription.Offer.ProviderName);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "mt-4 swal2-actions justify-content-center");
            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReturnToManageSubscription()));
            builder.AddAttribute(60, "type", "button");
            builder.AddAttribute(61, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(62, Translate("ReturnToSubscription"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "text-center my-7");
            builder.AddContent(65, Translate("NoEligibleUpgrades"));
            builder.CloseElement();

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "mt-4 swal2-actions");
            builder.OpenElement(69, "button");
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReturnToManageSubscription()));
            builder.AddAttribute(71, "type", "button");
            builder.AddAttribute(72, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(73, Translate("ReturnToSubscription"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderUpgradeContent(RenderTreeBuilder builder)
    {
        // The left column holds the current subscription and, once an upgrade is picked, the
        // destination form; the right column holds the summary card.
        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "flex-column-fluid");
        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "id", "kt_app_content_container");
        builder.AddAttribute(79, "class", "app-container container-xxl");
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "d-flex flex-column flex-lg-row");

        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "flex-lg-row-fluid me-lg-15 order-2 order-lg-1 mb-10 mb-lg-0");
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "card mb-5 mb-xl-10");

        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "card-header border-0 py-5");
        builder.OpenElement(88, "h3");
        builder.AddAttribute(89, "class", "card-title align-items-start flex-column");
        builder.OpenElement(90, "span");
        builder.AddAttribute(91, "class", "card-label fw-bolder text-dark");
        builder.AddContent(92, Translate("UpgradeSubscription"));
        builder.CloseElement();
        builder.OpenElement(94, "span");
        builder.AddAttribute(95, "class", "text-gray-400 mt-2 fs-7");
        builder.AddContent(96, Translate("ProviderSubscriptionId"));
        builder.AddContent(97, ": ");
        builder.AddContent(98, Subscription.ProviderSubscriptionId);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "d-flex justify-content-end");
        // This button sits outside the EditForm, so it only shows the eligible upgrades modal
        // again; the current pick and its form stay until another row is clicked. It is disabled
        // while a submit is running.
        builder.OpenElement(102, "button");
        builder.AddAttribute(103, "type", "submit");
        builder.AddAttribute(104, "disabled", isSubmitting);
        builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showEligibleUpgrades = true));
        builder.AddAttribute(106, "data-kt-contacts-type", "submit");
        builder.AddAttribute(107, "class", "btn btn-primary w-150px m-2");
        builder.AddContent(108, Translate("ChangeOffer"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "card-body pt-3");

        builder.OpenComponent<Notice>(112);
        builder.AddComponentParameter(113, "Type", NoticeType.Warning);
        builder.AddComponentParameter(114, "AdditionalClasses", "mb-6");
        builder.AddComponentParameter(115, "ChildContent", (RenderFragment)(content => content.AddContent(116, Translate("UpgradeSubscriptionWarning"))));
        builder.CloseComponent();

        builder.OpenElement(118, "h4");
        builder.AddAttribute(119, "class", "border-0 pb-4");
        builder.OpenElement(120, "span");
        builder.AddAttribute(121, "class", "card-label fw-bold fs-4");
        builder.AddContent(122, Translate("CurrentSubscription"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(124, "div");
        builder.AddAttribute(125, "class", "row mb-6");
        builder.OpenElement(126, "div");
        builder.AddAttribute(127, "class", "col-md-6");
        builder.OpenElement(128, "label");
        builder.AddAttribute(129, "class", "form-label mt-3");
        builder.AddContent(130, Translate("SubscriptionName"));
        builder.CloseElement();
        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "form-label text-gray-600");
        builder.AddContent(134, Subscription.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class", "row g-8 mb-2");

        builder.OpenElement(138, "div");
        builder.AddAttribute(139, "class", "col-md-3");
        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class", "form-label mt-3");
        builder.AddContent(142, Translate("Term"));
        builder.CloseElement();
        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "form-label text-gray-600");
        // The current term and frequency names are passed through Translate as resource keys.
        builder.AddContent(146, Translate(Subscription.TermDuration.Name));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(148, "div");
        builder.AddAttribute(149, "class", "col-md-3");
        builder.OpenElement(150, "div");
        builder.AddAttribute(151, "class", "form-label mt-3");
        builder.AddContent(152, Translate("BillingFrequency"));
        builder.CloseElement();
        builder.OpenElement(154, "div");
        builder.AddAttribute(155, "class", "form-label text-gray-600");
        builder.AddContent(156, Translate(Subscription.BillingFrequency.Name));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "col-md-2 col-xs-2");
        builder.OpenElement(160, "div");
        builder.AddAttribute(161, "class", "form-label mt-3");
        builder.AddContent(162, Translate("Quantity"));
        builder.CloseElement();
        builder.OpenElement(164, "div");
        builder.AddAttribute(165, "class", "form-label text-gray-600");
        builder.AddContent(166, Subscription.Quantity);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(167, "<div class=\"separator my-6\"></div>");

        // The destination section waits for a picked transition, and shows a spinner while
        // ChangeOffer is still loading the offer.
        if (subscriptionTransition is not null)
        {
            if (isFetchingOffer)
            {
                builder.OpenElement(168, "div");
                builder.AddAttribute(169, "class", "d-flex justify-content-center");
                builder.OpenComponent<LoadingSpinner>(170);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(171, "div");
                builder.AddAttribute(172, "class", "border-0 pb-4");
                builder.OpenElement(173, "span");
                builder.AddAttribute(174, "class", "card-label fw-bold fs-4");
                builder.AddContent(175, Translate("DestinationSubscription"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<EditForm>(177);
                builder.AddComponentParameter(178, "EditContext", editContext);
                // The fragment ignores its EditContext argument and hands over RenderUpgradeForm,
                // which reads the component's fields directly; EditForm still cascades editContext
                // to the inputs and validators inside it.
                builder.AddComponentParameter(179, "ChildContent", (RenderFragment<EditContext>)(context => RenderUpgradeForm));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(306, "div");
        builder.AddAttribute(307, "class", "flex-column flex-lg-row-auto w-lg-250px w-xl-300px mb-10 order-1 order-lg-2");
        builder.OpenElement(308, "div");
        builder.AddAttribute(309, "class", "card");
        builder.AddAttribute(310, "id", "kt_sticky_subscription");
        builder.AddAttribute(311, "data-kt-sticky", "true");
        builder.AddAttribute(312, "data-kt-sticky-name", "subscription-summary");
        builder.AddAttribute(313, "data-kt-sticky-offset", "{default: false, lg: '200px'}");
        builder.AddAttribute(314, "data-kt-sticky-width", "{lg: '300px', xl: '300px'}");
        builder.AddAttribute(315, "data-kt-sticky-left", "auto");
        builder.AddAttribute(316, "data-kt-sticky-top", "100px");
        builder.AddAttribute(317, "data-kt-sticky-animation", "true");
        builder.AddAttribute(318, "data-kt-sticky-zindex", "95");

        builder.OpenElement(319, "div");
        builder.AddAttribute(320, "class", "card-header border-0");
        builder.OpenElement(321, "h3");
        builder.AddAttribute(322, "class", "card-title");
        builder.AddContent(323, Translate("Summary"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(325, "div");
        builder.AddAttribute(326, "class", "card-body pt-0");

        // The summary body stays empty until a transition is picked.
        if (subscriptionTransition is not null)
        {
            RenderSummary(builder);
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderUpgradeForm(RenderTreeBuilder builder)
    {
        // Validates the data annotations of the transition and of any nested objects it marks for
        // validation, which adds to what Validate checks in HandleSubmit.
        builder.OpenComponent<ObjectGraphDataAnnotationsValidator>(180);
        builder.CloseComponent();

        builder.OpenElement(182, "div");
        builder.AddAttribute(183, "class", "row mb-6");
        builder.OpenElement(184, "div");
        builder.AddAttribute(185, "class", "col-md-6");
        builder.OpenElement(186, "label");
        builder.AddAttribute(187, "class", "form-label required");
        builder.AddContent(188, Translate("Subscription"));
        builder.CloseElement();

        // Bound to DestinationSubscriptionId. The first option has an empty value, which binds to
        // null and means a new subscription; the other options list the eligible existing
        // subscriptions by name and provider id.
        builder.OpenComponent<InputSelect<Guid?>>(190);
        builder.AddComponentParameter(191, "Value", subscriptionTransition.DestinationSubscriptionId);
        builder.AddComponentParameter(192, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, ChangeDestinationSubscription));
        builder.AddComponentParameter(193, "ValueExpression", (Expression<Func<Guid?>>)(() => subscriptionTransition.DestinationSubscriptionId));
        builder.AddComponentParameter(194, "class", "form-select");
        builder.AddComponentParameter(195, "ChildContent", (RenderFragment)(options =>
        {
            options.OpenElement(196, "option");
            options.AddAttribute(197, "value");
            options.AddContent(198, Translate("NewSubscription"));
            options.CloseElement();

            foreach (var destinationSubscription in destinationSubscriptions)
            {
                options.OpenElement(199, "option");
                options.AddAttribute(200, "value", destinationSubscription.Id);
                options.AddContent(201, destinationSubscription.SubscriptionName);
                options.AddContent(202, " (");
                options.AddContent(203, destinationSubscription.ProviderSubscriptionId);
                options.AddContent(204, ")");
                options.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(206, "div");
        builder.AddAttribute(207, "class", "row g-8 mb-6");

        builder.OpenElement(208, "div");
        builder.AddAttribute(209, "class", "col-md-3 fv-row fv-plugins-icon-container");
        builder.OpenElement(210, "label");
        builder.AddAttribute(211, "class", "form-label required fw-bold fs-6");
        builder.AddContent(212, Translate("Term"));
        builder.CloseElement();

        // Computed once per render, so the disabled check and the options use the same list.
        var termDurations = GetOfferTermDurations();
        builder.OpenComponent<InputSelect<TermDuration>>(213);
        // Locked when no other term is available, or when the term was copied from a chosen
        // destination.
        builder.AddComponentParameter(214, "disabled", termDurations.Count == 1 || subscriptionTransition.DestinationSubscriptionId.HasValue);
        builder.AddComponentParameter(215, "Value", subscriptionTransition.TermDuration);
        // Changes go through ChangeTermDuration, which also resets the frequency and reprices.
        builder.AddComponentParameter(216, "ValueChanged", EventCallback.Factory.Create<TermDuration>(this, ChangeTermDuration));
        builder.AddComponentParameter(217, "ValueExpression", (Expression<Func<TermDuration>>)(() => subscriptionTransition.TermDuration));
        builder.AddComponentParameter(218, "class", "form-select");
        builder.AddComponentParameter(219, "ChildContent", (RenderFragment)(options =>
        {
            foreach (var termDuration in termDurations)
            {
                options.OpenElement(220, "option");
                options.AddAttribute(221, "value", termDuration);
                options.AddContent(222, Translate(termDuration.Name));
                options.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.OpenElement(223, "div");
        builder.AddAttribute(224, "class", "fv-plugins-message-container");
        builder.OpenElement(225, "div");
        builder.AddAttribute(226, "class", "fv-help-block");
        builder.OpenComponent<ValidationMessage<TermDuration>>(227);
        builder.AddComponentParameter(228, "For", (Expression<Func<TermDuration>>)(() => subscriptionTransition.TermDuration));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(230, "div");
        builder.AddAttribute(231, "class", "col-md-3 fv-row fv-plugins-icon-container");
        builder.OpenElement(232, "label");
        builder.AddAttribute(233, "class", "form-label required fw-bold fs-6");
        builder.AddContent(234, Translate("BillingFrequency"));
        builder.CloseElement();

        builder.OpenComponent<InputSelect<BillingFrequency>>(236);
        // Also locked while a destination is chosen, because ChangeDestinationSubscription
        // supplies the frequency.
        builder.AddComponentParameter(237, "disabled", subscriptionTransition.DestinationSubscriptionId.HasValue);
        builder.AddComponentParameter(238, "Value", subscriptionTransition.BillingFrequency);
        builder.AddComponentParameter(239, "ValueChanged", EventCallback.Factory.Create<BillingFrequency>(this, ChangeBillingFrequency));
        builder.AddComponentParameter(240, "ValueExpression", (Expression<Func<BillingFrequency>>)(() => subscriptionTransition.BillingFrequency));
        builder.AddComponentParameter(241, "class", "form-select");
        builder.AddComponentParameter(242, "ChildContent", (RenderFragment)(options =>
        {
            // The options come from the frequencies the offer lists for the currently selected
            // term, so they change whenever the term does.
            foreach (var billingFrequency in offerToUpgrade.GetOfferTermBillingFrequencies(subscriptionTransition.TermDuration))
            {
                options.OpenElement(243, "option");
                options.AddAttribute(244, "value", billingFrequency);
                options.AddContent(245, Translate(billingFrequency.Name));
                options.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.OpenElement(247, "div");
        builder.AddAttribute(248, "class", "fv-plugins-message-container");
        builder.OpenElement(249, "div");
        builder.AddAttribute(250, "class", "fv-help-block");
        builder.OpenComponent<ValidationMessage<BillingFrequency>>(251);
        builder.AddComponentParameter(252, "For", (Expression<Func<BillingFrequency>>)(() => subscriptionTransition.BillingFrequency));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(254, "div");
        builder.AddAttribute(255, "class", "col-md-2 col-xs-2");
        builder.OpenElement(256, "label");
        builder.AddAttribute(257, "class", "form-label required fw-bold fs-6");
        builder.AddContent(258, Translate("Quantity"));
        builder.CloseElement();

        // min and max mirror the range that ValidateQuantity enforces; the browser attributes
        // alone do not stop other values from reaching the model.
        builder.OpenComponent<InputNumber<int?>>(260);
        builder.AddComponentParameter(261, "class", "form-control");
        builder.AddComponentParameter(262, "min", offerToUpgrade.MinQuantity);
        builder.AddComponentParameter(263, "max", Subscription.Quantity);
        builder.AddComponentParameter(264, "Value", subscriptionTransition.Quantity);
        // The value is written straight into the transition, and the summary total follows it
        // through CalculatePriceWithQuantity on the next render.
        builder.AddComponentParameter(265, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => subscriptionTransition.Quantity = value));
        builder.AddComponentParameter(266, "ValueExpression", (Expression<Func<int?>>)(() => subscriptionTransition.Quantity));
        builder.CloseComponent();

        builder.OpenElement(268, "div");
        builder.AddAttribute(269, "class", "fv-plugins-message-container");
        builder.OpenElement(270, "div");
        builder.AddAttribute(271, "class", "fv-help-block");
        builder.OpenComponent<ValidationMessage<int?>>(272);
        builder.AddComponentParameter(273, "For", (Expression<Func<int?>>)(() => subscriptionTransition.Quantity));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(275, "div");
        builder.AddAttribute(276, "class", "row g-0");
        builder.OpenElement(277, "div");
        builder.AddAttribute(278, "class", "notice d-flex bg-light-warning rounded border-warning border border-dashed p-3");
        builder.AddMarkupContent(279,
            "<span class=\"svg-icon svg-icon-2hx svg-icon-warning me-3\">" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24px\" height=\"24px\" viewBox=\"0 0 24 24\" version=\"1.1\" fill=\"currentcolor\">" +
            "<path d=\"M11.1669899,4.49941818 L2.82535718,19.5143571 C2.557144,19.9971408 2.7310878,20.6059441 3.21387153,20.8741573 C3.36242953,20.9566895 3.52957021,21 3.69951446,21 L21.2169432,21 C21.7692279,21 22.2169432,20.5522847 22.2169432,20 C22.2169432,19.8159952 22.1661743,19.6355579 22.070225,19.47855 L12.894429,4.4636111 C12.6064401,3.99235656 11.9909517,3.84379039 11.5196972,4.13177928 C11.3723594,4.22181902 11.2508468,4.34847583 11.1669899,4.49941818 Z\" fill=\"currentcolor\" opacity=\"0.3\"></path>" +
            "<rect fill=\"currentcolor\" x=\"11\" y=\"9\" width=\"2\" height=\"7\" rx=\"1\"></rect>" +
            "<rect fill=\"currentcolor\" x=\"11\" y=\"17\" width=\"2\" height=\"2\" rx=\"1\"></rect>" +
            "</svg></span>");
        builder.OpenElement(280, "div");
        builder.AddAttribute(281, "class", "d-flex flex-stack flex-grow-1");
        builder.OpenElement(282, "div");
        builder.AddAttribute(283, "class", "fw-bold");
        builder.OpenElement(284, "div");
        builder.AddAttribute(285, "class", "fs-7 text-gray-700");
        builder.AddContent(286, Translate("WarningManualLicenseAssignment"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(287, "<div class=\"separator my-8\"></div>");

        builder.OpenElement(288, "div");
        builder.AddAttribute(289, "class", "d-flex justify-content-end");
        // Cancel leaves without submitting and is disabled while a submit is running.
        builder.OpenElement(290, "button");
        builder.AddAttribute(291, "disabled", isSubmitting);
        builder.AddAttribute(292, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReturnToManageSubscription()));
        builder.AddAttribute(293, "class", "btn btn-light me-3");
        builder.AddContent(294, Translate("Cancel"));
        builder.CloseElement();

        // While submitting, the primary button becomes a disabled spinner, so the confirmation
        // cannot be opened again.
        if (isSubmitting)
        {
            builder.OpenElement(295, "button");
            builder.AddAttribute(296, "disabled");
            builder.AddAttribute(297, "class", "btn btn-primary w-150px");
            builder.OpenComponent<SmallSpinner>(298);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(299, "button");
            builder.AddAttribute(300, "type", "submit");
            // The click only opens the confirmation modal; its Yes action sends the request.
            // Because this is a submit button inside the EditForm, it also makes EditForm run
            // validation and show any messages.
            builder.AddAttribute(301, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => confirmationModalComponent.OpenDialog()));
            builder.AddAttribute(302, "data-kt-contacts-type", "submit");
            builder.AddAttribute(303, "class", "btn btn-primary w-150px");
            builder.AddContent(304, Translate("Submit"));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderSummary(RenderTreeBuilder builder)
    {
        // The early return shows only a spinner while ChangeOffer is loading, so the price fields
        // below are read only after they have been set.
        if (isFetchingOffer)
        {
            builder.OpenElement(327, "div");
            builder.AddAttribute(328, "class", "d-flex justify-content-center");
            builder.OpenComponent<LoadingSpinner>(329);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(330, "div");
        builder.AddAttribute(331, "class", "mb-4");
        builder.OpenElement(332, "div");
        builder.AddAttribute(333, "class", "d-flex align-items-center");
        builder.OpenElement(334, "div");
        builder.AddAttribute(335, "class", "symbol symbol-50px me-3");
        builder.OpenElement(336, "img");
        builder.AddAttribute(337, "src", offerToUpgrade.GetImageUrl());
        builder.AddAttribute(338, "alt", "image");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(340, "div");
        builder.AddAttribute(341, "class", "d-flex flex-column");
        builder.OpenElement(342, "div");
        builder.AddAttribute(343, "class", "text-gray-800 fw-bolder fs-4 me-2");
        builder.AddContent(344, offerToUpgrade.Name);
        builder.CloseElement();
        builder.OpenElement(346, "div");
        builder.AddAttribute(347, "class", "text-gray-500 fw-bold");
        builder.AddContent(348, offerToUpgrade.ProviderName);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(349, "<div class=\"separator my-4\"></div>");

        builder.OpenElement(350, "div");
        builder.AddAttribute(351, "class", "row mb-3");
        builder.OpenElement(352, "div");
        builder.AddAttribute(353, "class", "col-sm-12 mb-3 text-end");
        builder.OpenElement(354, "div");
        builder.AddAttribute(355, "class", "d-flex justify-content-between flex-wrap");
        builder.OpenElement(356, "div");
        builder.AddAttribute(357, "class", "fw-bold text-gray-400");
        if (IsBillingFrequencyNone())
        {
            builder.AddContent(358, Translate("UnitPrice"));
        }
        else
        {
            builder.AddContent(359, localizer["UnitFrequencyPrice"].Value.Replace("{frequency}", Translate(subscriptionTransition.BillingFrequency.Name)));
        }
        builder.CloseElement();
        builder.OpenElement(361, "div");
        builder.AddAttribute(362, "class");
        builder.OpenElement(363, "div");
        builder.AddAttribute(364, "class", "fs-4 fw-bolder");
        // Unit cost for the chosen term and frequency, with its currency name mapped through
        // CultureConstants.CurrencyMapping.
        builder.AddContent(365, costPrice.Value);
        builder.AddContent(366, " ");
        builder.AddContent(367, CultureConstants.CurrencyMapping[costPrice.Currency.Name]);
        builder.CloseElement();
        // Revenue lines appear only for non-customers, the same condition under which
        // GetNewOfferPrice sets revenuePrice.
        if (!userRole.Equals(UserRole.Customer))
        {
            builder.OpenElement(368, "div");
            builder.AddAttribute(369, "class", "text-gray-400");
            builder.AddContent(370, revenuePrice.Value);
            builder.AddContent(371, " ");
            builder.AddContent(372, CultureConstants.CurrencyMapping[revenuePrice.Currency.Name]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(374, "div");
        builder.AddAttribute(375, "class", "row");
        builder.OpenElement(376, "div");
        builder.AddAttribute(377, "class", "col-sm-12 mb-3 text-end");
        builder.OpenElement(378, "div");
        builder.AddAttribute(379, "class", "d-flex justify-content-between flex-wrap");
        builder.OpenElement(380, "div");
        builder.AddAttribute(381, "class", "fw-bold text-gray-400");
        builder.AddContent(382, Translate("Quantity"));
        builder.CloseElement();
        builder.OpenElement(384, "div");
        builder.AddAttribute(385, "class", "fs-4 fw-bolder");
        builder.AddContent(386, "x");
        builder.AddContent(387, subscriptionTransition.Quantity);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(388, "<div class=\"separator separator-dashed my-7 \"></div>");

        builder.OpenElement(389, "div");
        builder.AddAttribute(390, "class", "row");
        builder.OpenElement(391, "div");
        builder.AddAttribute(392, "class", "col-sm-12 text-end");
        builder.OpenElement(393, "div");
        builder.AddAttribute(394, "class", "d-flex justify-content-between flex-wrap");
        builder.OpenElement(395, "div");
        builder.AddAttribute(396, "class", "fw-bold text-gray-400");
        if (IsBillingFrequencyNone())
        {
            builder.AddContent(397, Translate("TotalPrice"));
        }
        else
        {
            builder.AddContent(398, localizer["TotalFrequencyPrice"].Value.Replace("{frequency}", Translate(subscriptionTransition.BillingFrequency.Name)));
        }
        builder.CloseElement();
        builder.OpenElement(400, "div");
        builder.AddAttribute(401, "class");
        builder.OpenElement(402, "div");
        builder.AddAttribute(403, "class", "fs-2 fw-bolder");
        // Each total multiplies the unit price by the quantity, and an empty or negative quantity
        // shows 0. Example: unit cost 8 with quantity 3 shows 24.
        builder.AddContent(404, CalculatePriceWithQuantity(costPrice.Value));
        builder.AddContent(405, " ");
        builder.AddContent(406, CultureConstants.CurrencyMapping[costPrice.Currency.Name]);
        builder.CloseElement();
        if (!userRole.Equals(UserRole.Customer))
        {
            builder.OpenElement(407, "div");
            builder.AddAttribute(408, "class", "text-gray-400");
            builder.AddContent(409, CalculatePriceWithQuantity(revenuePrice.Value));
            builder.AddContent(410, " ");
            builder.AddContent(411, CultureConstants.CurrencyMapping[revenuePrice.Currency.Name]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderResultModals(RenderTreeBuilder builder)
    {
        // At most one overlay shows, in this order of precedence: the page spinner during a
        // submit, then success, then error, then conflict.
        if (isSubmitting)
        {
            builder.OpenComponent<PageSpinner>(412);
            builder.CloseComponent();
        }
        else if (showSuccessMessage)
        {
            builder.OpenElement(413, "div");
            builder.AddAttribute(414, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(415, "div");
            builder.AddAttribute(416, "class", "swal2-popup swal2-modal swal2-icon-success swal2-show d-grid");
            builder.AddMarkupContent(417,
                "<div class=\"swal2-icon swal2-success swal2-icon-show d-flex\">" +
                "<div class=\"swal2-success-circular-line-left\" style=\"background-color: rgb(255, 255, 255);\"></div>" +
                "<span class=\"swal2-success-line-tip\"></span> <span class=\"swal2-success-line-long\"></span>" +
                "<div class=\"swal2-success-ring\"></div> <div class=\"swal2-success-fix\" style=\"background-color: rgb(255, 255, 255);\"></div>" +
                "<div class=\"swal2-success-circular-line-right\" style=\"background-color: rgb(255, 255, 255);\"></div></div>");
            builder.OpenElement(418, "div");
            builder.AddAttribute(419, "class", "swal2-html-container text-center mt-10");
            builder.AddContent(420, Translate("SubscriptionUpgraded"));
            builder.CloseElement();
            builder.OpenElement(422, "div");
            builder.AddAttribute(423, "class", "swal2-actions");
            builder.OpenElement(424, "button");
            // The success modal can only be closed by going back to the subscription page.
            builder.AddAttribute(425, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReturnToManageSubscription()));
            builder.AddAttribute(426, "type", "button");
            builder.AddAttribute(427, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(428, Translate("OkMessage"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (showErrorMessage)
        {
            builder.OpenElement(429, "div");
            builder.AddAttribute(430, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(431, "div");
            builder.AddAttribute(432, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
            builder.AddMarkupContent(433,
                "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\">" +
                "<span class=\"swal2-x-mark-line-left\"></span>" +
                "<span class=\"swal2-x-mark-line-right\"></span></span></div>");
            builder.OpenElement(434, "div");
            builder.AddAttribute(435, "class", "swal2-html-container text-center mt-10");
            // The server's description is preferred; a blank or missing one falls back to the
            // generic upgrade error text.
            builder.AddContent(436, !string.IsNullOrWhiteSpace(errorResponse?.Description)
                ? errorResponse!.Description
                : Translate("ErrorUpgradeSubscriptionMessage"));
            builder.CloseElement();
            // The correlation id line appears only when the error response carried one.
            if (!string.IsNullOrEmpty(errorResponse?.CorrelationId))
            {
                builder.OpenElement(437, "div");
                builder.AddAttribute(438, "class", "mt-6 fs-7");
                builder.AddMarkupContent(439, "<b>CorrelationId:</b> ");
                builder.OpenElement(440, "span");
                builder.AddContent(441, errorResponse!.CorrelationId);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(442, "div");
            builder.AddAttribute(443, "class", "swal2-actions");
            builder.OpenElement(444, "button");
            // Closing the error only clears the flag, leaving the form filled in for another
            // attempt.
            builder.AddAttribute(445, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showErrorMessage = false));
            builder.AddAttribute(446, "type", "button");
            builder.AddAttribute(447, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(448, Translate("OkMessage"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (showConflictMessage)
        {
            // Closing clears the conflict flag, and a sync request goes through SyncSubscription.
            builder.OpenComponent<SubscriptionConflictModal>(449);
            builder.AddComponentParameter(450, "ConflictingSubscriptions", conflictingSubscriptions);
            builder.AddComponentParameter(451, "OnClosed", EventCallback.Factory.Create(this, () => showConflictMessage = false));
            builder.AddComponentParameter(452, "OnSyncRequested", EventCallback.Factory.Create(this, () => SyncSubscription()));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Always rendered, so the captured reference is set before SyncSubscription calls OpenModal.
    /// Dismissing the sync success modal reloads the page through SubscriptionSynced.
    /// </summary>
    private void RenderSyncSubscription(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SyncSubscription>(453);
        builder.AddComponentParameter(454, "SuccessModalDismissedEventCallback", EventCallback.Factory.Create(this, SubscriptionSynced));
        builder.AddComponentReferenceCapture(455, component => syncSubscriptionComponent = (SyncSubscription)component);
        builder.CloseComponent();
    }

    /// <summary>
    /// Always rendered, so the Submit button can open it through the captured reference. Its Yes
    /// action runs HandleSubmit, the only place the upgrade request is sent from.
    /// </summary>
    private void RenderConfirmationModal(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ConfirmationModal>(457);
        builder.AddComponentParameter(458, "IconType", IconType.Warning);
        builder.AddComponentParameter(459, "ConfirmationYesMessage", Translate("Submit"));
        builder.AddComponentParameter(460, "ConfirmationNoMessage", Translate("Cancel"));
        builder.AddComponentParameter(461, "ConfirmationYesAction", EventCallback.Factory.Create(this, HandleSubmit));
        builder.AddComponentParameter(462, "AdditionalClasses", "w-550px");
        builder.AddComponentParameter(463, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(464, "h4");
            content.AddContent(465, Translate("UpgradeSubscriptionConfirmation"));
            content.CloseElement();
            content.OpenElement(467, "div");
            content.AddAttribute(468, "class", "text-muted fs-6 mt-5");
            // The info text is wrapped in MarkupString, so the localized resource is rendered as
            // HTML rather than escaped.
            content.AddContent(469, new MarkupString(Translate("UpgradeSubscriptionConfirmationInfo")));
            content.CloseElement();
        }));
        builder.AddComponentReferenceCapture(470, component => confirmationModalComponent = (ConfirmationModal)component);
        builder.CloseComponent();
    }
}
