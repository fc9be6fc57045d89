/*
 * Renders an edit form for an existing subscription's name, quantity, next billing frequency and
 * auto-renew settings. Edits go into the Subscription parameter, while the saved values are read
 * from ParentPage.Subscription and compared against it. OnInitializedAsync loads the provider
 * instance, the user's permissions and connection mapping, and picks the offer whose terms drive
 * the renewal choices. Each field change runs OnFormUpdate, which checks quantities and rebuilds
 * the renewal settings. A valid submit runs HandleFormSubmit, which checks for conflicts and, for
 * mapped connections, compares quantities before a confirmation dialog or modal calls HandleSubmit
 * to send the update. BuildDialogs then shows the outcome, one dialog at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Enumerations;
using Autotask.RazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Models.Connectors;
using BaseRazorClassLibrary.Partials;
using BaseRazorClassLibrary.Partials.Subscriptions;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Services.Connectors;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Offers;
using BaseRazorClassLibrary.ViewModels.Orders;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.RazorClassLibrary.Partials.Orders;
using Microsoft.RazorClassLibrary.Partials.Subscriptions;
using Spa.Services;
using Spa.ViewModels.Providers;

namespace Spa.Pages.Customers.Partials.Subscriptions;

/// <summary>
/// Defines the <see cref="Update" />
/// </summary>
[Layout(typeof(PrivateLayout))]
public class Update : ComponentWithCancellationToken
{
    /// <summary>
    /// The framework fills the injected services before initialization; the null! initializers only
    /// silence nullable warnings until then.
    /// </summary>
    [Inject] private ITelemetryService telemetryService { get; set; } = null!;

    [Inject] private IClaimsTokenService claimsTokenService { get; set; } = null!;

    [Inject] private IConnectionSubscriptionService connectionSubscriptionService { get; set; } = null!;

    [Inject] private IConnectionOfferService connectionOfferService { get; set; } = null!;

    [Inject] private IConnectionCustomerService connectionCustomerService { get; set; } = null!;

    [Inject] private IConnectorConnectionsService connectionsService { get; set; } = null!;
    
    [Inject] private IProvidersService providersService { get; set; } = null!;

    [Inject] private ISubscriptionsService subscriptionsService { get; set; } = null!;
    
    [Inject] private IOffersService offersService { get; set; } = null!;

    [Inject] private IStringLocalizer<Resources> localizer { get; set; } = null!;

    /// <summary>
    /// Gets or sets the Subscription
    /// </summary>
    [Parameter]
    public SubscriptionBaseInfoViewModel Subscription { get; set; } = null!;

    /// <summary>
    /// Gets or sets the EditableFields
    /// </summary>
    [Parameter]
    public SubscriptionEditableFields EditableFields { get; set; } = null!;

    /// <summary>
    /// The OrderProviderData
    /// </summary>
    public OrderProviderDataViewModel OrderProviderData = new();

    /// <summary>
    /// Gets or sets the initialization boolean value
    /// </summary>
    private bool isInitializing = true;

    /// <summary>
    /// Gets or sets the ParentPage
    /// </summary>
    [Parameter]
    public Manage ParentPage { get; set; } = null!;

    /// <summary>
    /// Gets or sets a boolean value that defines if the success message should be shown.
    /// </summary>
    private bool showSuccessMessage;

    /// <summary>
    /// Gets or sets a boolean value that defines if the error message should be shown.
    /// </summary>
    private bool showErrorMessage;

    /// <summary>
    /// Gets or sets a boolean value that defines if the contract error message should be shown.
    /// </summary>
    private bool showContractErrorMessage;

    /// <summary>
    /// Gets or sets a boolean value that defines if the submission confirmation message should be shown.
    /// </summary>
    private bool showConfirmMessage;

    /// <summary>
    /// Gets or sets a boolean value that defines if the subscription confilct message should be shown.
    /// </summary>
    private bool showConflictMessage;

    /// <summary>
    /// Gets or sets a boolean value that defines if the form is being submitted.
    /// </summary>
    private bool isSubmitting = false;

    /// <summary>
    /// Gets or sets the PriceChangedEventCallback
    /// </summary>
    [Parameter]
    public EventCallback PriceChangedEventCallback { get; set; }

    /// <summary>
    /// Gets or sets a boolean value that defines if the subscription has a term no term offer.
    /// </summary>
    private bool hasNoTerm = false;

    /// <summary>
    /// Gets or sets the error response of the http request
    /// </summary>
    private ErrorResponseViewModel? errorResponse;

    /// <summary>
    /// Gets or sets the form edit context
    /// </summary>
    private EditContext editContext = null!;

    /// <summary>
    /// Gets or sets the form validation message store
    /// </summary>
    private ValidationMessageStore messageStore = null!;
    
    /// <summary>
    /// Loaded in OnInitializedAsync. Its Id feeds the offer lookup and the end-date component, and
    /// its provider name decides whether the Azure plan form or the end-date component is rendered.
    /// </summary>
    private ProviderInstanceViewModel providerInstance = null!;
    /// <summary>
    /// HandleFormSubmit sets this to true at the start. The conflict check or a quantity mismatch
    /// on the connection clears it, and then the built-in confirmation dialog is not shown.
    /// </summary>
    private bool isToPerformUpdate = true;
    /// <summary>
    /// Filled either by the conflict pre-check before submit or from the body of a 409 response,
    /// and passed to SubscriptionConflictModal.
    /// </summary>
    private ConflictingSubscriptionsViewModel conflictingSubscriptions = null!;
    /// <summary>
    /// Gets or sets the EventCallback for the event when the subscription is synced.
    /// </summary>
    [Parameter]
    public EventCallback SubscriptionSyncedEventCallback { get; set; }
    /// <summary>
    /// Captured by reference only when the end-date component is rendered, so it stays null for
    /// other offers and callers check it before use.
    /// </summary>
    private AutoRenewSubscriptionEndDate autoRenewSubscriptionEndDateComponent = null!;
    /// <summary>
    /// Captured from the SyncSubscription component, which BuildRenderTree always renders, so it is
    /// set once the first render has happened.
    /// </summary>
    private SyncSubscription syncSubscriptionComponent = null!;

    /// <summary>
    /// Gets or sets List of Billing Frequencies
    /// </summary>
    private List<BillingFrequency> billingFrequencies = null!;

    /// <summary>
    /// Gets or sets the ReadOnly
    /// </summary>
    [Parameter]
    public bool ReadOnly { get; set; }
    
    /// <summary>
    /// Gets or sets the current offer.
    /// </summary>
    private OfferViewModel offer = null!;
    
    private bool showWarningMessage;
    /// <summary>
    /// Set when the quantity on the connection cannot be read, and shown HTML-encoded in the
    /// contract error dialog.
    /// </summary>
    private string connectionContractName = string.Empty;
    /// <summary>
    /// True only when the user has the mapping permissions, the connections view permission and at
    /// least one connection. It gates both loading the connection subscription and the quantity
    /// check on submit.
    /// </summary>
    private bool userHasAtLeastOneConnection;
    private bool showProviderConflictsWarning;
    /// <summary>
    /// Resolved from the role name in the claims token; the permission checks accept only the
    /// Reseller and CSP roles.
    /// </summary>
    private UserRole userRole;
    /// <summary>
    /// Stays null when the user has no connection or when loading failed. HandleFormSubmit checks
    /// for null before using it.
    /// </summary>
    private ConnectionSubscriptionViewModel connectionSubscription = null!;
    private ConfirmationModal confirmationModalComponent = null!;
    /// <summary>
    /// Set for trial offers with auto-renew on when no next-term offer id exists. It hides the
    /// renewal settings section and skips building billingFrequencies.
    /// </summary>
    private bool disableRenewalSettings;
    /// <summary>
    /// Set for trial offers whose auto-renew is off, and disables the auto-renew checkbox.
    /// </summary>
    private bool disableAutoRenewToogle;

    /// <summary>The on initialized async.</summary>
    protected override async Task OnInitializedAsync()
    {
        // The EditContext is tied to this model instance. SetDefaultValues repeats these four
        // steps whenever it replaces Subscription, so that validation and change handling follow
        // the new instance.
        editContext = new EditContext(Subscription);
        messageStore = new ValidationMessageStore(editContext);
        // CustomValidations runs on every Validate call, including the one EditForm makes before
        // OnValidSubmit. OnFieldChanged routes each input change through OnFormUpdate.
        editContext.OnValidationRequested += CustomValidations;
        editContext.OnFieldChanged += OnFormUpdate;

        // Loaded before the form renders: isInitializing stays true until the end of this method,
        // so BuildFormContent never reads providerInstance before it is set.
        providerInstance = await providersService.GetProviderInstanceById(ParentPage.Subscription.ProviderInstanceId, ComponentCancellationToken);

        var permissions = await claimsTokenService.GetPermissions();
        userRole = UserRole.FromName(await claimsTokenService.GetUserRole());
        // The && short-circuits, so the server call that checks for connections only happens when
        // the role and mapping permissions already pass.
        userHasAtLeastOneConnection = ValidateIfUserHasPermissionsToMapSubscriptionToConnection(permissions, userRole) &&
                                      await ValidateIfUserHasAtLeastOneConnection(permissions, userRole);
        
        if (userHasAtLeastOneConnection)
        {
            try
            {
                // A failure is logged and leaves connectionSubscription null, which turns off the
                // quantity comparison on submit rather than stopping initialization.
                connectionSubscription = await connectionSubscriptionService.GetConnectionSubscriptionBySubscriptionIdAsync(
                    ParentPage.Subscription.CustomerId, ParentPage.Subscription.Id, ComponentCancellationToken);
            }
            catch (System.Exception exception)
            {
                await telemetryService.TrackException("There was an error trying to obtain the connection subscription.", exception, LogEventLevel.Error);
            }
        }

        // hasNoTerm is passed to the end-date component only; nothing else in this component reads
        // it.
        if (this.ParentPage.Subscription.OfferPrice.TermDuration == TermDuration.NoTerm)
        {
            hasNoTerm = true;
        }
        
        // By default the renewal terms and billing frequencies come from the subscription's
        // current offer.
        this.offer = this.ParentPage.Subscription.Offer;
        
        // For a trial that renews automatically, the renewal choices must come from the offer it
        // renews into. So the next-term offer replaces the current one when an id exists, and a
        // null or Guid.Empty id turns the renewal settings off instead.
        if (offer.IsTrial && EditableFields.CanEditAutoRenew && ParentPage.Subscription.AutoRenewEnabled)
        {
            var subscriptionNextTermOfferId = await offersService.GetSubscriptionNextTermOfferId(ParentPage.Subscription.Id, ComponentCancellationToken);
            if (subscriptionNextTermOfferId != null && !subscriptionNextTermOfferId.Value.Equals(Guid.Empty))
            {
                offer = await offersService.GetOfferById(subscriptionNextTermOfferId.Value, providerInstance.Id, ParentPage.Subscription.CustomerId, ParentPage.Subscription.ResellerId, ParentPage.Subscription.Segment, ComponentCancellationToken);
            }
            else
            {
                disableRenewalSettings = true;
            }
        }

        // This branch only runs when auto-renew is off, so offer is still the current offer here.
        // Turning auto-renew on for such a trial is blocked by disabling the checkbox.
        if (offer.IsTrial && EditableFields.CanEditAutoRenew && !ParentPage.Subscription.AutoRenewEnabled)
        {
            disableAutoRenewToogle = true;
        }

        // billingFrequencies is built only when the renewal settings will be shown. Otherwise it
        // stays null until AutoRenewToggle builds it when the user turns auto-renew on.
        if (this.Subscription.AutoRenewEnabled && this.Subscription.AutoRenewSettings != null && !disableRenewalSettings)
        {
            this.billingFrequencies = offer.GetOfferTermBillingFrequencies(this.Subscription.AutoRenewSettings.Term).ToList();
        }
        
        // Switches BuildRenderTree from the loading spinner to the form on the next render.
        isInitializing = false;
    }

    /// <summary>
    /// The ChangeBillingFrequency
    /// </summary>
    /// <param name="billingFrequency">The billingFrequency<see cref="BillingFrequency"/></param>
    /// <returns>The <see cref="Task"/></returns>
    private async Task ChangeBillingFrequency(BillingFrequency billingFrequency)
    {
        // The next billing frequency changes the price, so PriceChangedEventCallback lets the
        // parent recompute it after the model is updated.
        Subscription.NextBillingFrequency = billingFrequency;
        await PriceChangedEventCallback.InvokeAsync();
    }

    /// <summary>
    /// Resets the form to the subscription's current values.
    /// </summary>
    private void SetDefaultValues()
    {
        // Bound to the Reset button. It rebuilds the form model from the saved subscription, and a
        // new EditContext and message store are created because the old ones are bound to the
        // discarded instance. Any messages in the old store go with it.
        Subscription = SubscriptionBaseInfoViewModel.CreateNew(ParentPage.Subscription);
        editContext = new EditContext(Subscription);
        messageStore = new ValidationMessageStore(editContext);
        editContext.OnValidationRequested += CustomValidations;
        editContext.OnFieldChanged += OnFormUpdate;
    }

    /// <summary>
    /// The IsNotActive
    /// </summary>
    /// <returns>The <see cref="bool"/></returns>
    private bool IsNotActive()
    {
        // True when the component is read-only or the saved subscription is not Active. It
        // disables the inputs and hides the Reset and Update buttons. After a successful submit
        // the status becomes Pending, so this turns true.
        return ReadOnly || !ParentPage.Subscription.Status.Equals(SubscriptionStatus.Active);
    }

    /// <summary>
    /// Toggles if the subscription should be set to auto renew.
    /// </summary>
    /// <param name="toggleChecked">True if the toggle is enabled to auto renew, false if it is not.</param>
    /// <returns></returns>
    private async Task AutoRenewToggle(bool toggleChecked)
    {
        // The checkbox only sets the flag; the settings object is created or removed below so that
        // the renewal section has data to bind to.
        Subscription.AutoRenewEnabled = toggleChecked;
        if (toggleChecked)
        {
            // Existing renewal settings are copied into a new AutoRenewSettings object, so that
            // edits in the form do not write into ParentPage.Subscription's settings.
            if (ParentPage.Subscription.AutoRenewSettings != null)
            {
                Subscription.AutoRenewSettings = new AutoRenewSettings
                {
                    Term = ParentPage.Subscription.AutoRenewSettings.Term,
                    BillingFrequency = ParentPage.Subscription.AutoRenewSettings.BillingFrequency,
                    Quantity = ParentPage.Subscription.AutoRenewSettings.Quantity,
                    CustomTermEndDate = ParentPage.Subscription.AutoRenewSettings.CustomTermEndDate,
                };
            }
            else
            {
                // Without saved renewal settings, defaults are built from the form's next billing
                // frequency, the current term and the form quantity.
                this.ResetAutoRenewSettings();
            }

            // AutoRenewSettings is non-null here in both branches. The frequency list is rebuilt
            // for the chosen renewal term because the billing frequency select renders its options
            // from billingFrequencies.
            this.billingFrequencies = this.offer.GetOfferTermBillingFrequencies(this.Subscription.AutoRenewSettings.Term).ToList();

            // The end-date component exists only for the offer type and provider checked in
            // BuildAutoRenew, so the reference may be null.
            if (this.autoRenewSubscriptionEndDateComponent != null)
            {
                await this.autoRenewSubscriptionEndDateComponent.RefreshEndDates();
            }
        }
        else
        {
            // Turning auto-renew off drops the settings entirely, and BuildAutoRenew then skips
            // the renewal section.
            Subscription.AutoRenewSettings = null;
        }
    }

    /// <summary>
    /// Runs for every input change. Clearing the changed field's messages first keeps an earlier
    /// error from remaining visible after the value is corrected.
    /// </summary>
    private void OnFormUpdate(object? sender, FieldChangedEventArgs e)
    {
        this.messageStore.Clear(e.FieldIdentifier);
        
        // Both the subscription and its renewal settings have a field named Quantity, so the model
        // type tells them apart. editContext.Field("Quantity") builds an identifier on the root
        // model, so errors for either quantity are recorded against Subscription.Quantity and
        // shown under the main quantity input.
        if (e.FieldIdentifier.FieldName == "Quantity" && 
            e.FieldIdentifier.Model.GetType().Equals(typeof(SubscriptionBaseInfoViewModel)))
        {
            ValidateQuantity(Subscription.Quantity, editContext.Field("Quantity"));
            
            // When the quantity is set back to the saved value, the renewal settings are rebuilt
            // from the current form values.
            if (ParentPage.Subscription.Quantity == Subscription.Quantity)
            {
                ResetAutoRenewSettings();
            }
            
            // The parent is told to refresh because it shows values that depend on the form
            // quantity.
            ParentPage.RefreshState();
        }
        
        if (e.FieldIdentifier.FieldName == "Quantity" && 
            e.FieldIdentifier.Model.GetType().Equals(typeof(AutoRenewSettings)) &&
            Subscription.AutoRenewSettings != null)
        {
            ValidateQuantity(Subscription.AutoRenewSettings.Quantity, editContext.Field("Quantity"));
        }

        // This check runs after every field change, not only quantity changes. While the quantity
        // differs from the saved one, the next billing frequency snaps back to the scheduled or
        // current one and the renewal settings are rebuilt. For example, saved 10 and entered 12
        // gives renewal settings with the saved term, that frequency and quantity 12.
        if (HasQuantityBeenUpdated())
        {
            if (ParentPage.Subscription.NextBillingFrequency != null)
            {
                // A scheduled frequency change takes precedence over the current billing
                // frequency.
                Subscription.NextBillingFrequency = ParentPage.Subscription.NextBillingFrequency.BillingFrequency;
            }
            else
            {
                Subscription.NextBillingFrequency = ParentPage.Subscription.BillingFrequency;
            }

            // This must follow the frequency assignment, because ResetAutoRenewSettings copies
            // Subscription.NextBillingFrequency into the new settings.
            this.ResetAutoRenewSettings();
        }
    }

    /// <summary>
    /// The CustomValidations
    /// </summary>
    /// <param name="sender">The sender<see cref="object?"/></param>
    /// <param name="args">The args<see cref="ValidationRequestedEventArgs"/></param>
    private void CustomValidations(object? sender, ValidationRequestedEventArgs args)
    {
        // Clears every message before checking, so only the errors found in this pass remain when
        // EditForm decides whether to run OnValidSubmit.
        messageStore.Clear();
        ValidateQuantity(Subscription.Quantity, editContext.Field("Quantity"));
        if (Subscription.AutoRenewSettings != null)
        {
            // The renewal quantity is only checked when renewal settings exist, that is, when
            // auto-renew is on or the settings were rebuilt.
            ValidateQuantity(Subscription.AutoRenewSettings.Quantity, editContext.Field("Quantity"));
        }
    }

    /// <summary>
    /// The ValidateQuantity
    /// </summary>
    /// <param name="quantity">The quantity<see cref="int?"/></param>
    /// <param name="field">The field<see cref="FieldIdentifier"/></param>
    private void ValidateQuantity(int? quantity, FieldIdentifier field)
    {
        // A null quantity passes this check. The bounds come from the saved subscription's offer
        // and are inclusive: with min 1 and max 300, the values 0 and 301 fail while 1 and 300
        // pass.
        if (quantity != null && (quantity < ParentPage.Subscription.Offer.MinQuantity ||
                                 quantity > ParentPage.Subscription.Offer.MaxQuantity))
        {
            string errorMessage;
            // A fixed quantity gets its own message. For example, min and max both 5 produce the
            // QuantityMustBe text with {quantity} replaced by 5; otherwise {min} and {max} are
            // filled into QuantityNotValid.
            if (ParentPage.Subscription.Offer.MinQuantity == ParentPage.Subscription.Offer.MaxQuantity)
            {
                errorMessage = localizer["QuantityMustBe"]
                    .Value.Replace("{quantity}", ParentPage.Subscription.Offer.MinQuantity.ToString());
            }
            else
            {
                errorMessage = localizer["QuantityNotValid"]
                    .Value.Replace("{min}", ParentPage.Subscription.Offer.MinQuantity.ToString())
                    .Replace("{max}", ParentPage.Subscription.Offer.MaxQuantity.ToString());
            }

            messageStore.Add(field, errorMessage);
        }
    }

    /// <summary>
    /// The HandleSubmit
    /// </summary>
    /// <returns>The <see cref="Task"/></returns>
    private async Task HandleSubmit()
    {
        // Runs from the Submit button of the confirmation dialog or from the Yes action of the
        // quantity mismatch modal. Closing the dialog and setting isSubmitting makes BuildDialogs
        // show the page spinner instead.
        showConfirmMessage = false;
        isSubmitting = true;
        // The parent tracks the updating state, and its IsUpdating disables the Reset button and
        // swaps the submit button for a spinner.
        ParentPage.UpdatingChanged();

        var response =
            await subscriptionsService.UpdateSubscription(ParentPage.Subscription.CustomerId, ParentPage.Subscription.Id, Subscription, ComponentCancellationToken);

        // When there is no response or no content, no dialog is set, and the user only sees the
        // spinner go away.
        if (response != null && response.Content != null)
        {
            if (response.IsSuccessStatusCode)
            {
                showSuccessMessage = true;
                // The status is set to Pending locally rather than reloaded. This makes
                // IsNotActive true, which disables the inputs and hides the buttons.
                ParentPage.Subscription.Status = SubscriptionStatus.Pending;
                ParentPage.RefreshState();
            }
            else if (response.StatusCode == HttpStatusCode.Conflict)
            {
                // A 409 response carries the conflicting subscriptions in its body, and
                // SubscriptionConflictModal displays them.
                var conflictingSubscriptions = await response.Content.ReadFromJsonAsync<ConflictingSubscriptionsViewModel>();
                this.conflictingSubscriptions = conflictingSubscriptions;
                showConflictMessage = true;
            }
            else
            {
                // The parsed error supplies the description and correlation id shown in the error
                // dialog.
                errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                showErrorMessage = true;
            }
        }

        // Runs after each of the outcomes above, so the spinner and the parent's updating state
        // are cleared whichever branch was taken.
        isSubmitting = false;
        ParentPage.UpdatingChanged();
    }

    private bool HasQuantityBeenUpdated()
    {
        // Compares nullable ints. A cleared input (null) against a saved 10 counts as updated,
        // while null against null does not.
        return Subscription.Quantity != ParentPage.Subscription.Quantity;
    }

    private void ResetAutoRenewSettings()
    {
        // The term is the saved term, while the frequency and quantity are the form's current
        // values. Callers therefore set NextBillingFrequency and Quantity before calling this.
        Subscription.AutoRenewSettings = new AutoRenewSettings
        {
            BillingFrequency = Subscription.NextBillingFrequency,
            Term = ParentPage.Subscription.TermDuration,
            Quantity = Subscription.Quantity,
        };
    }

    private async Task ChangeTermDuration(TermDuration termDuration)
    {
        // Called when the renewal term select changes. The frequencies allowed for the new term
        // are computed from the resolved offer, which for a renewing trial is the next-term offer.
        var termBillingFrequencies = offer.GetOfferTermBillingFrequencies(termDuration).ToList();

        // Merges the lists in place. For example, a list of [A, B] and a new term offering [B, C]:
        // RemoveAll drops A by name, and Except adds C, giving [B, C].
        billingFrequencies.RemoveAll(x =>
            !termBillingFrequencies.Any(y =>
                y.Name.Equals(x.Name)
                )
        );

        billingFrequencies.AddRange(termBillingFrequencies.Except(billingFrequencies));
        // The term is stored before choosing a frequency, so the end-date refresh below sees the
        // new term.
        Subscription.AutoRenewSettings!.Term = termDuration;

        BillingFrequency billingFrequency;
        // The current renewal frequency is kept when the new term still offers it; otherwise the
        // first frequency in the list is used, which is null if the list is empty.
        if (!billingFrequencies.Any(x => x.Equals(Subscription.AutoRenewSettings!.BillingFrequency)))
        {
            billingFrequency = billingFrequencies.FirstOrDefault()!;
        }
        else
        {
            billingFrequency = billingFrequencies.First(x => x.Equals(Subscription.AutoRenewSettings!.BillingFrequency));
        }

        ChangeAutoRenewBillingFrequency(billingFrequency);
        // The parent refreshes because it shows values derived from the renewal settings.
        ParentPage.RefreshState();
        if (autoRenewSubscriptionEndDateComponent != null)
        {
            // The end-date component recalculates its dates for the new term when it is rendered.
            await autoRenewSubscriptionEndDateComponent.OnTermChange();
        }
    }

    private void SyncSubscription()
    {
        // Called from the conflict modal. It closes that modal first so the sync modal is not
        // shown alongside it.
        showConflictMessage = false;
        syncSubscriptionComponent.OpenModal(ParentPage.Subscription);
    }

    private async Task SubscriptionSynced()
    {
        // The parent reloads through its callback, then this component re-renders with whatever
        // the parent passes down.
        await SubscriptionSyncedEventCallback.InvokeAsync();
        StateHasChanged();
    }

    private void ChangeAutoRenewBillingFrequency(BillingFrequency billingFrequency)
    {
        // Renewal settings exist here because only the renewal section, which requires them, calls
        // this; StateHasChanged updates the select.
        this.Subscription.AutoRenewSettings!.BillingFrequency = billingFrequency;
        StateHasChanged();
    }

    private bool SubscriptionIsAzureReservation()
    {
        // Null-conditional access makes this return false, rather than throw, when the parent,
        // subscription, offer or offer type is missing.
        return ParentPage?.Subscription?.Offer?.OfferType != null &&
                ParentPage.Subscription.Offer.OfferType.Equals(OfferType.AzureReservation);
    }
    
    private bool ValidateIfUserHasPermissionsToMapSubscriptionToConnection(HashSet<string>? permissions, UserRole? role)
    {
        // Only the Reseller and CSP roles qualify, and a null permission set or role gives false.
        if (permissions == null || role == null || (!role.Equals(UserRole.Reseller) && !role.Equals(UserRole.CSP))) return false;
        // All five permissions must be present; any one missing gives false.
        return permissions.Contains("Order.View") && permissions.Contains("Offer.View") &&
               permissions.Contains("ConnectorConnectionSubscription.Map") &&
               permissions.Contains("ConnectorConnectionsOffer.Map") &&
               permissions.Contains("ConnectorConnectionCustomer.Map");
    }

    private async Task<bool> ValidateIfUserHasAtLeastOneConnection(HashSet<string>? permissions, UserRole? role)
    {
        // Repeats the role and permission check so the method can be called on its own; after it
        // passes, permissions is known to be non-null.
        if (!ValidateIfUserHasPermissionsToMapSubscriptionToConnection(permissions, role)) return false;
        // The server call only happens when the ConnectorConnections.View permission is present,
        // because && short-circuits.
        return permissions!.Contains("ConnectorConnections.View") && await connectionsService.HasConnectionsAsync(this.ComponentCancellationToken);
    }

    private async Task ValidateAutotaskQuantityMismatch()
    {
        // Stays null when the call fails, so a read error is handled the same way as a missing
        // quantity.
        int? subscriptionQuantityOnConnection = null;
        try
        {
            subscriptionQuantityOnConnection = await connectionSubscriptionService
                                                .GetSubscriptionQuantityOnConnection(connectionSubscription.ConnectorConnectionId,
                                                                                    ParentPage.Subscription.CustomerId, ParentPage.Subscription.Id, ComponentCancellationToken);
        }
        catch (Exception exception)
        {
            await telemetryService.TrackException("There was an error trying to obtain the subscription quantity (contract service units) on the connection.", exception, LogEventLevel.Error);
        }

        // A missing quantity shows the contract error dialog. isToPerformUpdate stays true, so
        // HandleFormSubmit also sets showConfirmMessage, and BuildDialogs shows the contract
        // dialog first and the confirmation after it is dismissed.
        if (subscriptionQuantityOnConnection == null)
        {
            this.connectionContractName = connectionSubscription.ConnectionContractName;
            showContractErrorMessage = true;
        }
        else if (subscriptionQuantityOnConnection != ParentPage.Subscription.Quantity)
        {
            confirmationModalComponent.OpenDialog();
            isToPerformUpdate = false;
        }
    }

    private async Task GetSubscriptionConflicts()
    {
        // A null result means no conflicts. Any non-null result, even an empty one, shows the
        // conflict modal and blocks the confirmation dialog.
        var conflictingSubscriptions = await subscriptionsService.GetSubscriptionConflicts(
            ParentPage.Subscription.Id, ComponentCancellationToken);
            
        if (conflictingSubscriptions != null)
        {
            this.conflictingSubscriptions = conflictingSubscriptions;
            showConflictMessage = true;
            isToPerformUpdate = false;
        }
    }
    
    /// <summary>
    /// Runs as EditForm's OnValidSubmit, so it is reached only after the data annotations and
    /// CustomValidations leave no messages.
    /// </summary>
    private async Task HandleFormSubmit()
    {
        // Every result flag from an earlier attempt is cleared, so BuildDialogs does not show a
        // stale dialog on top of this one.
        showConflictMessage = false;
        showConfirmMessage = false;
        showErrorMessage = false;
        showSuccessMessage = false;
        isToPerformUpdate = true;
        isSubmitting = true;

        ParentPage.UpdatingChanged();

        // The conflict check runs first, and its result decides whether the connection quantity
        // check runs at all.
        await GetSubscriptionConflicts();

        // The quantity comparison needs a loaded, mapped connection subscription, and it is
        // skipped when a conflict is already being shown.
        if (!showConflictMessage && userHasAtLeastOneConnection && connectionSubscription != null && connectionSubscription.IsMapped)
        {
            await ValidateAutotaskQuantityMismatch();
        }
        
        // The confirmation dialog only appears when neither check stopped the update. Its Submit
        // button then calls HandleSubmit.
        if (isToPerformUpdate)
        {
            showConfirmMessage = true;
        }

        isSubmitting = false;
        ParentPage.UpdatingChanged();
    }

    /// <summary>
    /// Builds the component markup: the edit form, the result dialogs and the modals.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until OnInitializedAsync finishes, only a spinner is shown, because the form reads
        // providerInstance and the resolved offer.
        if (isInitializing)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-center pt-10 mb-10");
            builder.OpenComponent<LoadingSpinner>(2);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // The form binds to the shared editContext rather than a Model, so the validation
            // handlers attached in OnInitializedAsync or SetDefaultValues apply to it.
            builder.OpenComponent<EditForm>(3);
            builder.AddComponentParameter(4, "EditContext", editContext);
            builder.AddComponentParameter(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleFormSubmit));
            // The lambda ignores the EditContext argument and returns BuildFormContent as the
            // form's content.
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        // Dialogs are built in both states, after the form or the spinner.
        BuildDialogs(builder);

        // SyncSubscription and ConfirmationModal are always rendered so that their captured
        // references exist when SyncSubscription() or the quantity check opens them.
        builder.OpenComponent<SyncSubscription>(392);
        builder.AddComponentParameter(393, "SubscriptionSyncedEventCallback", EventCallback.Factory.Create(this, SubscriptionSynced));
        builder.AddComponentReferenceCapture(394, component => syncSubscriptionComponent = (SyncSubscription)component);
        builder.CloseComponent();
        builder.AddMarkupContent(395, "\n\n");

        builder.OpenComponent<ConfirmationModal>(396);
        builder.AddComponentParameter(397, "IconType", IconType.Warning);
        builder.AddComponentParameter(398, "ConfirmationYesMessage", (string)localizer["Submit"]);
        builder.AddComponentParameter(399, "ConfirmationNoMessage", (string)localizer["Cancel"]);
        // Confirming here calls HandleSubmit directly, so this modal takes the place of the
        // built-in confirmation dialog.
        builder.AddComponentParameter(400, "ConfirmationYesAction", EventCallback.Factory.Create(this, HandleSubmit));
        builder.AddComponentParameter(401, "AdditionalClasses", "w-550px");
        builder.AddComponentParameter(402, "ChildContent", (RenderFragment)(contentBuilder =>
            contentBuilder.AddContent(403, (string)localizer["SubscriptionQuantityDiscrepanciesWithConnectionSubscription"])));
        builder.AddComponentReferenceCapture(404, component => confirmationModalComponent = (ConfirmationModal)component);
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // Validates data annotations across the model's object graph, alongside the quantity
        // checks in CustomValidations.
        builder.OpenComponent<ObjectGraphDataAnnotationsValidator>(7);
        builder.CloseComponent();

        // For OfferType.AzurePlan offers of this provider, UpdateAzurePlan renders the whole form.
        // The early return skips every field below, including the Update and Reset buttons.
        if (providerInstance.Provider.Name.Equals("Microsoft") && ParentPage.Subscription.Offer.OfferType.Equals(OfferType.AzurePlan))
        {
            builder.OpenComponent<UpdateAzurePlan>(8);
            builder.AddComponentParameter(9, "Subscription", Subscription);
            builder.AddComponentParameter(10, "CustomerId", ParentPage.Subscription.CustomerId);
            builder.AddComponentParameter(11, "ReadOnly", ReadOnly);
            builder.AddComponentParameter(12, "SubscriptionStatus", ParentPage.Subscription.Status);
            builder.AddComponentParameter(13, "isSubmitting", isSubmitting);
            builder.AddComponentParameter(14, "SubscriptionId", ParentPage.Subscription.Id);
            builder.AddComponentParameter(15, "ResellerId", ParentPage.Subscription.ResellerId);
            builder.AddComponentParameter(16, "Currency", ParentPage.RevenuePrice.Currency);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "row mb-6");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "col-md-6");
        builder.OpenElement(21, "label");
        builder.AddAttribute(22, "class", "form-label required");
        builder.AddContent(23, (string)localizer["SubscriptionName"]);
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n                    ");
        builder.OpenComponent<InputText>(25);
        builder.AddComponentParameter(26, "class", "form-control");
        // The name is editable only when the editable fields allow it and the subscription is
        // active and not read-only.
        builder.AddComponentParameter(27, "disabled", !EditableFields.CanEditName || IsNotActive());
        builder.AddComponentParameter(28, "Value", Subscription.Name);
        builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Subscription.Name = value; }));
        builder.AddComponentParameter(30, "ValueExpression", (Expression<Func<string>>)(() => Subscription.Name));
        builder.CloseComponent();
        builder.AddMarkupContent(31, "\n                    ");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "form-text");
        builder.AddContent(34, (string)localizer["SubscriptionNameHint"]);
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n                    ");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "fv-plugins-message-container");
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "fv-help-block");
        AddValidationMessage(builder, 40, () => Subscription.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // A scheduled change to the billing frequency is shown as a notice with its date.
        if (ParentPage.Subscription.NextBillingFrequency != null)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "notice d-flex bg-light-primary rounded border-primary border border-dashed p-3 mb-6");
            builder.AddMarkupContent(44, "<span class=\"svg-icon svg-icon-2hx svg-icon-primary me-3\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\"><rect opacity=\"0.3\" x=\"2\" y=\"2\" width=\"20\" height=\"20\" rx=\"10\" fill=\"currentColor\"></rect>\n                            <rect x=\"11\" y=\"17\" width=\"7\" height=\"2\" rx=\"1\" transform=\"rotate(-90 11 17)\" fill=\"currentColor\"></rect>\n                            <rect x=\"11\" y=\"9\" width=\"2\" height=\"2\" rx=\"1\" transform=\"rotate(-90 11 9)\" fill=\"currentColor\"></rect></svg></span>\n                    ");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "d-flex flex-stack flex-grow-1");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "fw-bold");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "fs-7 text-gray-700");
            // The date is written as day, abbreviated month, four-digit year and 24-hour time,
            // then a literal GMT followed by the offset, using the current culture for month
            // names.
            builder.AddContent(51, localizer["ScheduledBillingFrequency"].Value.Replace("{date}",
                ParentPage.Subscription.NextBillingFrequency.ScheduledDate.ToString("d MMM yyyy HH:mm \"GMT\"zzz", CultureInfo.CurrentCulture)));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "row g-8 mb-2");
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "col-md-3");
        builder.OpenElement(56, "label");
        builder.AddAttribute(57, "class", "form-label required fw-bold fs-6");
        builder.AddContent(58, (string)localizer["Term"]);
        builder.CloseElement();
        builder.OpenElement(59, "select");
        // The term and current billing frequency are shown in disabled selects that have a single
        // option each, so they can be seen but not edited.
        builder.AddAttribute(60, "disabled");
        builder.AddAttribute(61, "value", ParentPage.Subscription.TermDuration);
        builder.AddAttribute(62, "class", "form-select");
        builder.OpenElement(63, "option");
        builder.AddAttribute(64, "value", ParentPage.Subscription.TermDuration);
        builder.AddContent(65, (string)localizer[ParentPage.Subscription.TermDuration.Name]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(66, "\n                ");
        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "col-md-3");
        builder.OpenElement(69, "label");
        builder.AddAttribute(70, "class", "form-label required fw-bold fs-6");
        builder.AddContent(71, (string)localizer["BillingFrequency"]);
        builder.CloseElement();
        builder.AddMarkupContent(72, "\n                    ");
        builder.OpenElement(73, "select");
        builder.AddAttribute(74, "disabled");
        builder.AddAttribute(75, "value", ParentPage.Subscription.BillingFrequency);
        builder.AddAttribute(76, "class", "form-select");
        builder.OpenElement(77, "option");
        builder.AddAttribute(78, "value", ParentPage.Subscription.BillingFrequency);
        builder.AddContent(79, (string)localizer[ParentPage.Subscription.BillingFrequency.Name]);
        builder.CloseElement();
        builder.CloseElement();

        // The next billing frequency can only be chosen for offers that are neither LicenseLegacy
        // nor AzureReservation and whose billing frequency is editable. Otherwise a spacer keeps
        // the layout.
        if (!ParentPage.Subscription.Offer.OfferType.Equals(OfferType.LicenseLegacy) &&
            !ParentPage.Subscription.Offer.OfferType.Equals(OfferType.AzureReservation) &&
            EditableFields.CanEditBillingFrequency)
        {
            // When IsEquivalentBillingFrequency reports the form's next frequency as equivalent to
            // the current term, only a spacer is rendered instead of the selector.
            if (ParentPage.Subscription.TermDuration.IsEquivalentBillingFrequency(Subscription.NextBillingFrequency))
            {
                builder.AddMarkupContent(80, "<div class=\"mb-7\"></div>");
            }
            else
            {
                BuildNextBillingFrequency(builder);
            }
        }
        else
        {
            builder.AddMarkupContent(127, "<div class=\"mb-7\"></div>");
        }

        builder.CloseElement();
        builder.AddMarkupContent(128, "\n                ");
        builder.OpenElement(129, "div");
        builder.AddAttribute(130, "class", "col-md-2 col-xs-2");
        builder.OpenElement(131, "label");
        builder.AddAttribute(132, "class", "form-label required fw-bold fs-6");
        builder.AddContent(133, (string)localizer["Quantity"]);
        builder.CloseElement();
        builder.AddMarkupContent(134, "\n                    ");
        // Using int? lets a cleared input become null, which HasQuantityBeenUpdated treats as a
        // change. The min and max attributes mirror the bounds that ValidateQuantity enforces.
        builder.OpenComponent<InputNumber<int?>>(135);
        builder.AddComponentParameter(136, "class", "form-control");
        builder.AddComponentParameter(137, "disabled", !EditableFields.CanEditQuantity || IsNotActive());
        builder.AddComponentParameter(138, "min", ParentPage.Subscription.Offer.MinQuantity);
        builder.AddComponentParameter(139, "max", ParentPage.Subscription.Offer.MaxQuantity);
        builder.AddComponentParameter(140, "Value", Subscription.Quantity);
        builder.AddComponentParameter(141, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { Subscription.Quantity = value; }));
        builder.AddComponentParameter(142, "ValueExpression", (Expression<Func<int?>>)(() => Subscription.Quantity));
        builder.CloseComponent();
        builder.AddMarkupContent(143, "\n                    ");
        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "fv-plugins-message-container");
        builder.OpenElement(146, "div");
        builder.AddAttribute(147, "class", "fv-help-block");
        AddValidationMessage(builder, 148, () => Subscription.Quantity);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (ParentPage.Subscription.Offer.OfferType.Equals(OfferType.AzureReservation))
        {
            builder.OpenElement(150, "div");
            builder.AddAttribute(151, "class", "row g-8 mb-7");
            builder.OpenComponent<ReservedInstanceScope>(152);
            builder.AddComponentParameter(153, "IsDisabled", true);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The notice is shown while the quantity differs from the saved one, the same condition
        // that rebuilds the renewal settings and disables their inputs.
        if (HasQuantityBeenUpdated())
        {
            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "class", "notice d-flex bg-light-warning rounded border-warning border border-dashed p-3 mb-6");
            builder.AddMarkupContent(156, "<span class=\"svg-icon svg-icon-2hx svg-icon-warning me-3\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24px\" height=\"24px\" viewBox=\"0 0 24 24\" version=\"1.1\" fill=\"currentcolor\"><path d=\"M11.1669899,4.49941818 L2.82535718,19.5143571 C2.557144,19.9971408 2.7310878,20.6059441 3.21387153,20.8741573 C3.36242953,20.9566895 3.52957021,21 3.69951446,21 L21.2169432,21 C21.7692279,21 22.2169432,20.5522847 22.2169432,20 C22.2169432,19.8159952 22.1661743,19.6355579 22.070225,19.47855 L12.894429,4.4636111 C12.6064401,3.99235656 11.9909517,3.84379039 11.5196972,4.13177928 C11.3723594,4.22181902 11.2508468,4.34847583 11.1669899,4.49941818 Z\" fill=\"currentcolor\" opacity=\"0.3\"></path>\n                            <rect fill=\"currentcolor\" x=\"11\" y=\"9\" width=\"2\" height=\"7\" rx=\"1\"></rect>\n                            <rect fill=\"currentcolor\" x=\"11\" y=\"17\" width=\"2\" height=\"2\" rx=\"1\"></rect></svg></span>\n                    ");
            builder.OpenElement(157, "div");
            builder.AddAttribute(158, "class", "d-flex flex-stack flex-grow-1");
            builder.OpenElement(159, "div");
            builder.AddAttribute(160, "class", "fw-bold");
            builder.OpenElement(161, "div");
            builder.AddAttribute(162, "class", "fs-7 text-gray-700");
            builder.AddContent(163, (string)localizer["QuantityChangedAutoRenewSettingsReseted"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The whole auto-renew section depends on EditableFields.ShowAutoRenew, separately from
        // whether it can be edited.
        if (EditableFields.ShowAutoRenew)
        {
            BuildAutoRenew(builder);
        }

        // Action buttons are only offered for active, editable subscriptions that are not Azure
        // reservations.
        if (!IsNotActive() && !SubscriptionIsAzureReservation())
        {
            builder.OpenElement(279, "div");
            builder.AddAttribute(280, "class", "separator " + (Subscription.AutoRenewEnabled ? "mb-6" : "my-6"));
            builder.CloseElement();
            builder.OpenElement(281, "div");
            builder.AddAttribute(282, "class", "d-flex justify-content-end");
            builder.OpenElement(283, "button");
            // Reset is disabled during any submission, so the model cannot be replaced while a
            // request is using it.
            builder.AddAttribute(284, "disabled", isSubmitting || ParentPage.IsUpdating);
            builder.AddAttribute(285, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetDefaultValues));
            builder.AddAttribute(286, "class", "btn btn-light me-3");
            builder.AddContent(287, (string)localizer["Reset"]);
            builder.CloseElement();

            // While a price is loading or an update is running, the submit button is replaced by a
            // disabled spinner button. Otherwise a submit button triggers the EditForm's
            // validation.
            if (ParentPage.IsFetchingPrice || isSubmitting || ParentPage.IsUpdating)
            {
                builder.OpenElement(288, "button");
                builder.AddAttribute(289, "disabled");
                builder.AddAttribute(290, "class", "btn btn-primary w-200px");
                builder.OpenComponent<SmallSpinner>(291);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(292, "button");
                builder.AddAttribute(293, "type", "submit");
                builder.AddAttribute(294, "data-kt-contacts-type", "submit");
                builder.AddAttribute(295, "class", "btn btn-primary w-200px");
                builder.AddContent(296, (string)localizer["UpdateSubscription"]);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }

    private void BuildNextBillingFrequency(RenderTreeBuilder builder)
    {
        // The options are the offer's frequencies for the saved term, minus those
        // IsEquivalentBillingFrequency reports as equivalent to it.
        var nextBillingFrequencies = offer.GetOfferTermBillingFrequencies(ParentPage.Subscription.TermDuration)
            .Where(x => !ParentPage.Subscription.TermDuration.IsEquivalentBillingFrequency(x))
            .ToList();

        // There is nothing to choose when no option remains, or when the only option is already
        // the selected one. In that case a spacer is rendered instead.
        if (nextBillingFrequencies.Count == 0 ||
            (nextBillingFrequencies.Count == 1 && Subscription.NextBillingFrequency != null &&
             nextBillingFrequencies[0].Equals(Subscription.NextBillingFrequency)))
        {
            builder.AddMarkupContent(81, "<div class=\"mb-7\"></div>");
            return;
        }

        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "accordion accordion-icon-toggle");
        builder.AddAttribute(84, "id", "kt_accordion_2");
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "accordion-header py-3 d-flex collapsed");
        builder.AddAttribute(87, "data-bs-toggle", "collapse");
        builder.AddAttribute(88, "data-bs-target", "#kt_accordion_2_item_1");
        builder.AddMarkupContent(89, "<span class=\"accordion-icon\"><i class=\"fas fa-angle-right me-1\"></i></span>\n                                        ");
        builder.OpenElement(90, "span");
        builder.AddAttribute(91, "class", "mb-0 ms-4 text-primary");
        builder.AddContent(92, (string)localizer["NextBillingFrequency"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(93, "\n                                    ");
        builder.OpenElement(94, "div");
        builder.AddAttribute(95, "id", "kt_accordion_2_item_1");
        builder.AddAttribute(96, "class", "fs-6 collapse");
        builder.AddAttribute(97, "data-bs-parent", "#kt_accordion_2");
        builder.OpenElement(98, "div");
        builder.AddAttribute(99, "class", "row");
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "col");
        builder.OpenElement(102, "label");
        builder.AddAttribute(103, "class", "form-label required fw-bold fs-6");
        builder.AddContent(104, (string)localizer["BillingFrequency"]);
        builder.CloseElement();
        builder.AddMarkupContent(105, "\n                                                ");
        builder.OpenComponent<InputSelect<BillingFrequency>>(106);
        builder.AddComponentParameter(107, "Value", Subscription.NextBillingFrequency);
        // ChangeBillingFrequency also notifies the parent, so the price updates after each
        // selection.
        builder.AddComponentParameter(108, "ValueChanged", EventCallback.Factory.Create<BillingFrequency>(this, ChangeBillingFrequency));
        builder.AddComponentParameter(109, "ValueExpression", (Expression<Func<BillingFrequency>>)(() => Subscription.NextBillingFrequency));
        // The selector is locked while the quantity differs, because OnFormUpdate resets the next
        // frequency on every change in that state.
        builder.AddComponentParameter(110, "disabled", HasQuantityBeenUpdated() || !EditableFields.CanEditBillingFrequency || IsNotActive());
        builder.AddComponentParameter(111, "class", "form-select");
        builder.AddComponentParameter(112, "ChildContent", (RenderFragment)(optionsBuilder =>
        {
            foreach (var frequency in nextBillingFrequencies)
            {
                optionsBuilder.OpenElement(113, "option");
                optionsBuilder.AddAttribute(114, "value", frequency);
                optionsBuilder.AddContent(115, (string)localizer[frequency.Name]);
                optionsBuilder.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(116, "\n                                                ");
        builder.OpenElement(117, "div");
        builder.AddAttribute(118, "class", "form-text");
        builder.AddContent(119, (string)localizer["NextBillingFrequencyHint"]);
        builder.CloseElement();
        builder.AddMarkupContent(120, "\n                                                ");
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "fv-plugins-message-container");
        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "fv-help-block");
        AddValidationMessage(builder, 125, () => Subscription.NextBillingFrequency);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildAutoRenew(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(164, "<div class=\"separator separator-dashed mb-7\"></div>");
        builder.OpenElement(165, "label");
        builder.AddAttribute(166, "class", "form-check form-check-custom form-check-solid align-items-start mb-2");
        builder.OpenComponent<InputCheckbox>(167);
        builder.AddComponentParameter(168, "class", "form-check-input me-2");
        // The checkbox is also disabled for a trial whose auto-renew is off, as set in
        // OnInitializedAsync.
        builder.AddComponentParameter(169, "disabled", !EditableFields.CanEditAutoRenew || IsNotActive() || disableAutoRenewToogle);
        builder.AddComponentParameter(170, "Value", Subscription.AutoRenewEnabled);
        builder.AddComponentParameter(171, "ValueChanged", EventCallback.Factory.Create<bool>(this, AutoRenewToggle));
        builder.AddComponentParameter(172, "ValueExpression", (Expression<Func<bool>>)(() => Subscription.AutoRenewEnabled));
        builder.CloseComponent();
        builder.AddMarkupContent(173, "\n\n                    ");
        builder.OpenElement(174, "div");
        builder.AddAttribute(175, "class", "form-check-label d-flex flex-column");
        builder.OpenElement(176, "div");
        builder.AddAttribute(177, "class", "form-label mb-0");
        builder.AddContent(178, (string)localizer["AutoRenew"]);
        builder.CloseElement();
        builder.AddMarkupContent(179, "\n                        ");
        builder.OpenElement(180, "div");
        builder.AddAttribute(181, "class", "form-text mt-0");
        builder.AddContent(182, (string)localizer["AutoRenewWarning"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (SubscriptionIsAzureReservation())
        {
            builder.OpenComponent<AzureReservationAutoRenewNotice>(183);
            builder.CloseComponent();
        }

        // The renewal settings are hidden when auto-renew is off, for LicenseLegacy offers, when
        // renewal is not editable, or when a trial has no next-term offer; a spacer keeps the
        // layout.
        if (!Subscription.AutoRenewEnabled ||
            ParentPage.Subscription.Offer.OfferType.Equals(OfferType.LicenseLegacy) ||
            !EditableFields.CanEditAutoRenew ||
            disableRenewalSettings)
        {
            builder.AddMarkupContent(278, "<div class=\"mb-7\"></div>");
            return;
        }

        builder.OpenElement(184, "div");
        builder.AddAttribute(185, "class", "accordion accordion-icon-toggle");
        builder.AddAttribute(186, "id", "kt_accordion_0");
        builder.OpenElement(187, "div");
        builder.AddAttribute(188, "class", "mb-2");
        builder.OpenElement(189, "div");
        builder.AddAttribute(190, "class", "ms-11 accordion-header py-3 d-flex collapsed");
        builder.AddAttribute(191, "data-bs-toggle", "collapse");
        builder.AddAttribute(192, "data-bs-target", "#kt_accordion_item_0");
        builder.AddMarkupContent(193, "<span class=\"accordion-icon\"><i class=\"fas fa-angle-right me-1\"></i></span>\n                                ");
        builder.OpenElement(194, "span");
        builder.AddAttribute(195, "class", "mb-0 ms-4 text-primary");
        builder.AddContent(196, (string)localizer["ManageRenewalSettings"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(197, "\n                            ");
        builder.OpenElement(198, "div");
        builder.AddAttribute(199, "id", "kt_accordion_item_0");
        builder.AddAttribute(200, "class", "fs-6 collapse ps-10");
        builder.AddAttribute(201, "data-bs-parent", "#kt_accordion_0");
        builder.OpenElement(202, "div");
        builder.AddAttribute(203, "class", "row g-8 ms-1");

        builder.OpenElement(204, "div");
        builder.AddAttribute(205, "class", "col-md-3");
        builder.OpenElement(206, "label");
        builder.AddAttribute(207, "class", "form-label required fw-bold fs-6");
        builder.AddContent(208, (string)localizer["Term"]);
        builder.CloseElement();
        // Terms come from the resolved offer. With exactly one term, the select below is disabled.
        var autoRenewTermDurations = offer.GetOfferTerms();
        builder.OpenComponent<InputSelect<TermDuration>>(209);
        builder.AddComponentParameter(210, "Value", Subscription.AutoRenewSettings!.Term);
        // ChangeTermDuration also rebuilds the frequency list and picks a frequency that is valid
        // for the new term.
        builder.AddComponentParameter(211, "ValueChanged", EventCallback.Factory.Create<TermDuration>(this, ChangeTermDuration));
        builder.AddComponentParameter(212, "ValueExpression", (Expression<Func<TermDuration>>)(() => Subscription.AutoRenewSettings!.Term));
        builder.AddComponentParameter(213, "disabled", HasQuantityBeenUpdated() || autoRenewTermDurations.Count == 1 || IsNotActive());
        builder.AddComponentParameter(214, "class", "form-select");
        builder.AddComponentParameter(215, "ChildContent", (RenderFragment)(optionsBuilder =>
        {
            foreach (var term in autoRenewTermDurations)
            {
                optionsBuilder.OpenElement(216, "option");
                optionsBuilder.AddAttribute(217, "value", term);
                optionsBuilder.AddContent(218, (string)localizer[term.Name]);
                optionsBuilder.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.OpenElement(219, "div");
        builder.AddAttribute(220, "class", "fv-plugins-message-container");
        builder.OpenElement(221, "div");
        builder.AddAttribute(222, "class", "fv-help-block");
        AddValidationMessage(builder, 223, () => Subscription.AutoRenewSettings!.Term);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(225, "\n                                    ");

        builder.OpenElement(226, "div");
        builder.AddAttribute(227, "class", "col-md-3");
        builder.OpenElement(228, "label");
        builder.AddAttribute(229, "class", "form-label required fw-bold fs-6");
        builder.AddContent(230, (string)localizer["BillingFrequency"]);
        builder.CloseElement();
        builder.AddMarkupContent(231, "\n                                        ");
        builder.OpenComponent<InputSelect<BillingFrequency>>(232);
        builder.AddComponentParameter(233, "Value", Subscription.AutoRenewSettings!.BillingFrequency);
        builder.AddComponentParameter(234, "ValueExpression", (Expression<Func<BillingFrequency>>)(() => Subscription.AutoRenewSettings!.BillingFrequency));
        builder.AddComponentParameter(235, "ValueChanged", EventCallback.Factory.Create<BillingFrequency>(this, ChangeAutoRenewBillingFrequency));
        // Locked while the quantity differs, because the settings are rebuilt on every change in
        // that state.
        builder.AddComponentParameter(236, "disabled", HasQuantityBeenUpdated() || IsNotActive());
        builder.AddComponentParameter(237, "class", "form-select");
        builder.AddComponentParameter(238, "ChildContent", (RenderFragment)(optionsBuilder =>
        {
            // Options come from billingFrequencies, which AutoRenewToggle, ChangeTermDuration or
            // OnInitializedAsync keep matched to the renewal term.
            if (Subscription.AutoRenewSettings != null)
            {
                foreach (var frequency in billingFrequencies)
                {
                    optionsBuilder.OpenElement(239, "option");
                    optionsBuilder.AddAttribute(240, "value", frequency);
                    optionsBuilder.AddContent(241, (string)localizer[frequency.Name]);
                    optionsBuilder.CloseElement();
                }
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(242, "\n                                        ");
        builder.OpenElement(243, "div");
        builder.AddAttribute(244, "class", "fv-plugins-message-container");
        builder.OpenElement(245, "div");
        builder.AddAttribute(246, "class", "fv-help-block");
        AddValidationMessage(builder, 247, () => Subscription.AutoRenewSettings!.BillingFrequency);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(249, "\n                                    ");

        builder.OpenElement(250, "div");
        builder.AddAttribute(251, "class", "col-md-2 col-xs-2");
        builder.OpenElement(252, "label");
        builder.AddAttribute(253, "class", "form-label required fw-bold fs-6");
        builder.AddContent(254, (string)localizer["Quantity"]);
        builder.CloseElement();
        builder.AddMarkupContent(255, "\n                                        ");
        builder.OpenComponent<InputNumber<int?>>(256);
        // The renewal quantity follows the same editability rule as the main quantity, and it is
        // also locked while the main quantity differs from the saved one.
        builder.AddComponentParameter(257, "disabled", !EditableFields.CanEditQuantity || HasQuantityBeenUpdated() || IsNotActive());
        builder.AddComponentParameter(258, "class", "form-control");
        builder.AddComponentParameter(259, "min", ParentPage.Subscription.Offer.MinQuantity);
        builder.AddComponentParameter(260, "max", ParentPage.Subscription.Offer.MaxQuantity);
        builder.AddComponentParameter(261, "Value", Subscription.AutoRenewSettings!.Quantity);
        builder.AddComponentParameter(262, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { Subscription.AutoRenewSettings!.Quantity = value; }));
        builder.AddComponentParameter(263, "ValueExpression", (Expression<Func<int?>>)(() => Subscription.AutoRenewSettings!.Quantity));
        builder.CloseComponent();
        builder.AddMarkupContent(264, "\n                                        ");
        builder.OpenElement(265, "div");
        builder.AddAttribute(266, "class", "fv-plugins-message-container");
        builder.OpenElement(267, "div");
        builder.AddAttribute(268, "class", "fv-help-block");
        AddValidationMessage(builder, 269, () => Subscription.AutoRenewSettings!.Quantity);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The end-date component is only rendered for License offers of the provider checked here.
        // Its reference is captured so that AutoRenewToggle and ChangeTermDuration can refresh it.
        if (ParentPage.Subscription.Offer.OfferType.Equals(OfferType.License) && providerInstance.Provider.Name.Equals("Microsoft"))
        {
            builder.OpenComponent<AutoRenewSubscriptionEndDate>(271);
            builder.AddComponentParameter(272, "Subscription", Subscription);
            builder.AddComponentParameter(273, "HasNoTerm", hasNoTerm);
            builder.AddComponentParameter(274, "CustomerId", ParentPage.Subscription.CustomerId.ToString());
            builder.AddComponentParameter(275, "ProviderInstanceId", providerInstance.Id.ToString());
            builder.AddComponentParameter(276, "SubscriptionEndDate", (DateTime?)ParentPage.Subscription.EndDate);
            builder.AddComponentReferenceCapture(277, component => autoRenewSubscriptionEndDateComponent = (AutoRenewSubscriptionEndDate)component);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildDialogs(RenderTreeBuilder builder)
    {
        // Only one dialog renders, chosen in this order: spinner, contract error, confirmation,
        // success, error, warning, conflict. Setting several flags therefore shows them one after
        // another as each is dismissed.
        if (isSubmitting)
        {
            builder.OpenComponent<PageSpinner>(297);
            builder.CloseComponent();
        }
        else if (showContractErrorMessage)
        {
            builder.OpenElement(298, "div");
            builder.AddAttribute(299, "class", "swal2-container swal2-center swal2-backdrop-show  " + (showContractErrorMessage ? string.Empty : "d-none"));
            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "class", "swal2-popup swal2-modal swal2-icon-warning swal2-show d-grid");
            builder.AddMarkupContent(302, "<div class=\"swal2-icon swal2-warning swal2-icon-show d-flex\"><div class=\"swal2-icon-content\">!</div></div>\n            ");
            builder.OpenElement(303, "div");
            builder.AddAttribute(304, "class", "swal2-html-container text-center mt-10 d-block");
            // The localized text is rendered as raw markup, so the contract name is HTML-encoded
            // to show as text inside it.
            builder.AddContent(305, new MarkupString(string.Format((string)localizer["ContractHasIssues"], WebUtility.HtmlEncode(connectionContractName))));
            builder.CloseElement();
            builder.AddMarkupContent(306, "\n            ");
            builder.OpenElement(307, "div");
            builder.AddAttribute(308, "class", "swal2-actions");
            builder.OpenElement(309, "button");
            builder.AddAttribute(310, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showContractErrorMessage = false; }));
            builder.AddAttribute(311, "type", "button");
            builder.AddAttribute(312, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(313, (string)localizer["OkMessage"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (showConfirmMessage)
        {
            builder.OpenElement(314, "div");
            builder.AddAttribute(315, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(316, "div");
            builder.AddAttribute(317, "class", "swal2-popup swal2-modal swal2-icon-warning swal2-show d-grid");
            builder.AddMarkupContent(318, "<div class=\"swal2-icon swal2-question swal2-icon-show d-flex\"><div class=\"swal2-icon-content\">?</div></div>\n            ");
            builder.OpenElement(319, "div");
            builder.AddAttribute(320, "class", "swal2-html-container text-center mt-10 d-block");
            builder.AddContent(321, (string)localizer["AreYouSureYouWantToSubmit"]);
            builder.CloseElement();
            builder.AddMarkupContent(322, "\n            ");
            builder.OpenElement(323, "div");
            builder.AddAttribute(324, "class", "swal2-actions");
            builder.OpenElement(325, "button");
            builder.AddAttribute(326, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
            builder.AddAttribute(327, "type", "button");
            builder.AddAttribute(328, "class", "swal2-confirm btn btn-primary d-inline-block");
            builder.AddContent(329, (string)localizer["Submit"]);
            builder.CloseElement();
            builder.AddMarkupContent(330, "\n                ");
            builder.OpenElement(331, "button");
            builder.AddAttribute(332, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showConfirmMessage = false; }));
            builder.AddAttribute(333, "type", "button");
            builder.AddAttribute(334, "class", "swal2-cancel btn btn-light d-inline-block");
            builder.AddContent(335, (string)localizer["Cancel"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (showSuccessMessage)
        {
            builder.OpenElement(336, "div");
            builder.AddAttribute(337, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(338, "div");
            builder.AddAttribute(339, "class", "swal2-popup swal2-modal swal2-icon-success swal2-show d-grid");
            builder.AddMarkupContent(340, "<div class=\"swal2-icon swal2-success swal2-icon-show d-flex\"><div class=\"swal2-success-circular-line-left\" style=\"background-color: rgb(255, 255, 255);\"></div>\n                <span class=\"swal2-success-line-tip\"></span> <span class=\"swal2-success-line-long\"></span>\n                <div class=\"swal2-success-ring\"></div> <div class=\"swal2-success-fix\" style=\"background-color: rgb(255, 255, 255);\"></div>\n                <div class=\"swal2-success-circular-line-right\" style=\"background-color: rgb(255, 255, 255);\"></div></div>\n            ");
            builder.OpenElement(341, "div");
            builder.AddAttribute(342, "class", "swal2-html-container text-center mt-10");
            builder.AddContent(343, (string)localizer["SubscriptionUpdated"]);
            builder.CloseElement();
            builder.AddMarkupContent(344, "\n            ");
            builder.OpenElement(345, "div");
            builder.AddAttribute(346, "class", "swal2-actions");
            builder.OpenElement(347, "button");
            builder.AddAttribute(348, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showSuccessMessage = false; }));
            builder.AddAttribute(349, "type", "button");
            builder.AddAttribute(350, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(351, (string)localizer["OkMessage"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (showErrorMessage)
        {
            builder.OpenElement(352, "div");
            builder.AddAttribute(353, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(354, "div");
            builder.AddAttribute(355, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
            builder.AddMarkupContent(356, "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\"><span class=\"swal2-x-mark-line-left\"></span>\n                    <span class=\"swal2-x-mark-line-right\"></span></span></div>\n            ");
            builder.OpenElement(357, "div");
            builder.AddAttribute(358, "class", "swal2-html-container text-center mt-10");
            // The server's description is preferred when it is not blank; otherwise the generic
            // localized update error is shown.
            builder.AddContent(359, !string.IsNullOrWhiteSpace(errorResponse?.Description)
                ? errorResponse!.Description
                : (string)localizer["ErrorUpdateSubscriptionMessage"]);
            builder.CloseElement();

            // The correlation id line appears only when the error response carried one.
            if (!string.IsNullOrEmpty(errorResponse?.CorrelationId))
            {
                builder.OpenElement(360, "div");
                builder.AddAttribute(361, "class", "mt-6 fs-7");
                builder.AddMarkupContent(362, "<b>CorrelationId:</b>\n                    ");
                builder.OpenElement(363, "span");
                builder.AddContent(364, errorResponse!.CorrelationId);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(365, "div");
            builder.AddAttribute(366, "class", "swal2-actions");
            builder.OpenElement(367, "button");
            builder.AddAttribute(368, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showErrorMessage = false; }));
            builder.AddAttribute(369, "type", "button");
            builder.AddAttribute(370, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(371, (string)localizer["OkMessage"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (showWarningMessage)
        {
            builder.OpenElement(372, "div");
            builder.AddAttribute(373, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(374, "div");
            builder.AddAttribute(375, "class", "swal2-popup swal2-modal swal2-icon-warning swal2-show d-grid");
            builder.AddMarkupContent(376, "<div class=\"swal2-icon swal2-warning swal2-icon-show d-flex\"><div class=\"swal2-icon-content\">!</div></div>\n            ");
            builder.OpenElement(377, "div");
            builder.AddAttribute(378, "class", "swal2-html-container text-center mt-10 d-block");
            builder.AddContent(379, errorResponse?.Description);
            builder.CloseElement();
            builder.AddMarkupContent(380, "\n            ");
            builder.OpenElement(381, "div");
            builder.AddAttribute(382, "class", "swal2-actions");
            builder.OpenElement(383, "button");
            builder.AddAttribute(384, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showWarningMessage = false; }));
            builder.AddAttribute(385, "type", "button");
            builder.AddAttribute(386, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(387, (string)localizer["OkMessage"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (showConflictMessage)
        {
            // Closing clears the flag, and a sync request goes through SyncSubscription, which
            // closes this modal before opening the sync modal.
            builder.OpenComponent<SubscriptionConflictModal>(388);
            builder.AddComponentParameter(389, "ConflictingSubscriptions", conflictingSubscriptions);
            builder.AddComponentParameter(390, "OnClosed", EventCallback.Factory.Create(this, () => { showConflictMessage = false; }));
            builder.AddComponentParameter(391, "OnSyncRequested", EventCallback.Factory.Create(this, SyncSubscription));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Uses two sequence numbers, sequence and sequence + 1, so callers leave a gap. For example,
    /// 40 takes 40 and 41, and the next literal used is 42.
    /// </summary>
    private static void AddValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenComponent<ValidationMessage<TValue>>(sequence);
        builder.AddComponentParameter(sequence + 1, "For", field);
        builder.CloseComponent();
    }
}
