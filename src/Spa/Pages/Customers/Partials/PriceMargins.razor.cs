/*
 * A Blazor component for viewing and editing a provider customer's default price margin and its
 * per-offer-type margins. Blazor runs OnInitialized before OnInitializedAsync, so the EditContext
 * and the custom message store exist before the permission check redirects users who lack
 * Customer.View. Entering edit mode copies the current margins so that DiscardMarginChanges can
 * restore them. Submitting validates, sends the margins through the customers service, and on
 * success rebuilds the edit context. A change to MarginRule or Value revalidates only that
 * margin's Value field.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using Spa.Services;
using Spa.ViewModels.Providers;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Extensions;
using Spa.Helpers;

namespace Spa.Pages.Customers.Partials;

[Layout(typeof(PrivateLayout))]
public partial class PriceMargins : ComponentWithCancellationToken
{
    [Inject]
    IClaimsTokenService claimsTokenService { get; set; }
    [Inject]
    NavigationManager navigationManager { get; set; }
    [Inject]
    ICustomersService customersService { get; set; }
    [Inject]
    IStringLocalizer<Resources> localizer { get; set; }
    [Parameter]
    public ProviderCustomerViewModel ProviderCustomer { get; set; }
    [Parameter]
    public ProviderInstanceViewModel ProviderInstance { get; set; }
    [Parameter]
    public Guid CustomerId { get; set; }
    [Parameter]
    public string ResellerId { get; set; }
    string successResponse = string.Empty;
    /// <summary>
    /// Snapshots are taken when edit mode is entered; they are used for discarding and for
    /// restoring an offer type that is re-checked.
    /// </summary>
    PriceMargin originalPriceMargin;
    Dictionary<string, PriceMargin> originalOfferTypeMargins;
    bool isInitializing = true;
    bool isEditingMargins;
    bool isSubmitting;
    bool showErrorMessage;
    EditContext editContext;
    ErrorResponseViewModel errorResponse;
    ValidationMessageStore messageStore;
    bool showSuccessMessage;
    HashSet<string> permissions;

    protected override async Task OnInitializedAsync()
    {
        permissions = await claimsTokenService.GetPermissions();
        if (!permissions.Contains("Customer.View"))
        {
            navigationManager.NavigateTo("/Forbidden", false, false);
        }
        // Cleared even when the user is being redirected, so the loading state always ends.
        isInitializing = false;
    }

    protected override void OnInitialized()
    {
        // Also called after a successful submit and after a discard. Each call creates a fresh
        // context and store, which drops old messages, and subscribes OnFormUpdate to the new
        // context.
        editContext = new EditContext(ProviderCustomer);
        messageStore = new ValidationMessageStore(editContext);
        editContext.OnFieldChanged += OnFormUpdate;
    }

    void ToggleMarginEditing()
    {
        isEditingMargins = !isEditingMargins;

        if (isEditingMargins)
        {
            // Builds new PriceMargin objects rather than keeping references, so edits to the live
            // margins leave the snapshot unchanged.
            originalPriceMargin = new PriceMargin(ProviderCustomer.Margin.MarginRule, ProviderCustomer.Margin.Value);

            originalOfferTypeMargins = new Dictionary<string, PriceMargin>();
            if (ProviderCustomer.OfferTypeMargins != null)
            {
                foreach (KeyValuePair<string, PriceMargin> pair in ProviderCustomer.OfferTypeMargins)
                {
                    originalOfferTypeMargins.Add(pair.Key, new PriceMargin(pair.Value.MarginRule, pair.Value.Value));
                }
            }
        }
    }

    public async Task HandleSubmit()
    {
        isSubmitting = true;

        // Validate also counts messages in messageStore. An invalid margin value added in
        // OnFormUpdate therefore blocks the call to UpdateMargins.
        if (editContext.Validate())
        {
            HttpResponseMessage result = await customersService.UpdateMargins(ProviderCustomer, CustomerId, ResellerId, ComponentCancellationToken);

            // If the response or its content is null, no message is shown and only isSubmitting is
            // reset.
            if (result != null && result.Content != null)
            {
                if (result.IsSuccessStatusCode)
                {
                    isEditingMargins = false;
                    OnInitialized();

                    successResponse = localizer[nameof(Resources.SuccessEditingMargins)];
                    showSuccessMessage = true;
                }
                else
                {
                    errorResponse = await ErrorResponseViewModel.ReadFromAsync(result);
                    showErrorMessage = true;
                }
            }
        }

        isSubmitting = false;
    }

    void ToggleOfferTypeMargin(ChangeEventArgs e, OfferType offerType)
    {
        if ((bool)e.Value)
        {
            // Re-checking an offer type in the same edit session restores its snapshot value, so
            // unchecking and then checking it loses nothing. A new type gets (null, null), which
            // ValidateCustomerPriceMargin skips until both parts are set.
            ProviderCustomer.OfferTypeMargins ??= new Dictionary<string, PriceMargin>();

            if (!ProviderCustomer.OfferTypeMargins.ContainsKey(offerType.Name))
            {
                if (originalOfferTypeMargins != null && originalOfferTypeMargins.ContainsKey(offerType.Name))
                {
                    ProviderCustomer.OfferTypeMargins.Add(
                        offerType.Name,
                        new PriceMargin(originalOfferTypeMargins[offerType.Name].MarginRule, originalOfferTypeMargins[offerType.Name].Value));
                }
                else
                {
                    ProviderCustomer.OfferTypeMargins.Add(offerType.Name, new PriceMargin(null, null));
                }
            }
        }
        else
        {
            if (ProviderCustomer.OfferTypeMargins.ContainsKey(offerType.Name))
            {
                var offerTypeMargin = ProviderCustomer.OfferTypeMargins.First(x => x.Key == offerType.Name).Value;

                // The removed margin's message is cleared first; otherwise it would stay in the
                // store and make Validate fail.
                messageStore.Clear(new FieldIdentifier(offerTypeMargin, nameof(offerTypeMargin.Value)));

                ProviderCustomer.OfferTypeMargins.Remove(offerType.Name);
            }
        }
    }

    /// <summary>
    /// Returns true for any non-blank text: "0" gives true, " " gives false.
    /// </summary>
    bool IsInputModified(string fieldValue)
    {
        return !string.IsNullOrWhiteSpace(fieldValue);
    }

    void DiscardMarginChanges()
    {
        // The snapshot objects become the live model. Entering edit mode again takes a fresh copy.
        ProviderCustomer.Margin = originalPriceMargin;
        ProviderCustomer.OfferTypeMargins = originalOfferTypeMargins;

        OnInitialized();
        isEditingMargins = false;
    }

    string HideComponent(string permission)
    {
        if (claimsTokenService.IsAuthorized(permissions, new string[] { permission }))
        {
            return string.Empty;
        }

        // A CSS class that hides the element when the permission check fails.
        return "d-none";
    }
       
    void OnFormUpdate(object sender, FieldChangedEventArgs e)
    {
        // Every PriceMargin field change is keyed to its Value field, so one message per margin is
        // shown whether the rule or the value changed.
        if (e.FieldIdentifier.FieldName == "MarginRule" || e.FieldIdentifier.FieldName == "Value")
        {
            PriceMargin priceMargin = (PriceMargin)e.FieldIdentifier.Model;
            FieldIdentifier fieldIdentifier = new FieldIdentifier(priceMargin, nameof(priceMargin.Value));

            messageStore.Clear(fieldIdentifier);
            ValidateCustomerPriceMargin(priceMargin, fieldIdentifier);
        }
    }

    /// <summary>
    /// Checks only when both the rule and the value are set. For example, a rule with a null value
    /// adds no message, and any error text comes from GetMarginValueError using the localized
    /// message.
    /// </summary>
    void ValidateCustomerPriceMargin(PriceMargin priceMargin, FieldIdentifier fieldIdentifier)
    {
        if (priceMargin.MarginRule != null)
        {
            if (priceMargin.Value != null)
            {
                string? validationResult = priceMargin.GetMarginValueError(localizer[nameof(Resources.InvalidMarginValue)]);

                if (validationResult != null)
                {
                    messageStore.Add(fieldIdentifier, validationResult);
                }
            }
        }
    }
}
