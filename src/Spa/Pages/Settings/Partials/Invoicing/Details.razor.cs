/*
 * A Blazor settings page at /Settings/Invoicing that loads invoice settings for either one
 * reseller or the portal, lets the user edit a copy, and saves it back. On initialization it reads
 * the user's permissions, role and context id from the claims token service and checks access. It
 * then picks the reseller service or the portal administration service based on ResellerId. Two
 * InvoiceSettings objects are kept: currentInvoiceSettings is the last loaded or saved baseline,
 * and NewInvoiceSettings is the edit copy bound to the EditContext. InitializeSettingsToEdit
 * copies the baseline into the edit copy, UpdateCurrentSettingsOnSuccess copies a saved edit back
 * into the baseline, and HaveSettingsChanged compares the two.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Providers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

#nullable enable
namespace Spa.Pages.Settings.Partials.Invoicing;

[Layout(typeof(Pages.Settings.Settings))]
[Route("/Settings/Invoicing")]
public partial class Details : ComponentWithCancellationToken
{
    #region Injected Services

    [Inject] private NavigationManager navigationManager { get; set; } = default!;
    [Inject] private IResellersService resellerService { get; set; } = default!;
    [Inject] private IProvidersService providersService { get; set; } = default!;
    [Inject] private IPortalAdministrationService portalAdministrationService { get; set; } = default!;
    [Inject] private IClaimsTokenService claimsTokenService { get; set; } = default!;
    [Inject] private IStringLocalizer<Resources> localizer { get; set; } = default!;

    #endregion

    #region Parameters
    /// <summary>
    /// When null, portal-level settings are loaded and saved; for a user in the reseller role it is
    /// replaced with that user's own context id during initialization.
    /// </summary>
    [Parameter]
    public Guid? ResellerId { get; set; }
    #endregion

    #region Private Members
    /// <summary>
    /// Edit copy used by the form; it is replaced with a new object, not mutated, whenever it is
    /// reset from the baseline.
    /// </summary>
    public InvoiceSettings NewInvoiceSettings = new InvoiceSettings();
    /// <summary>
    /// Baseline for discarding and change detection; it only changes after a load or a successful
    /// save.
    /// </summary>
    private InvoiceSettings currentInvoiceSettings = new InvoiceSettings();
    private ErrorResponseViewModel errorResponse;
    private EditContext editContext;
    /// <summary>
    /// Stays true until the settings are loaded and the EditContext exists.
    /// </summary>
    private bool isInitializing = true;
    private bool isSubmitting = false;
    private bool showSuccessMessage = false;
    private bool showErrorMessage = false;
    private bool canEditInvoiceSettings;
    private bool canViewInvoiceSettings;
    private Dictionary<Guid, string> providerInvoiceSettings;
    /// <summary>
    /// Remains Guid.Empty when no available provider is named Microsoft.
    /// </summary>
    private Guid microsoftProviderId;
    #endregion End Of Private Members

    #region Lifecycle Events

    protected override async Task OnInitializedAsync()
    {
        var permissions = await claimsTokenService.GetPermissions();
        var role = await claimsTokenService.GetUserRole();
        var userContextId = await claimsTokenService.GetUserContextId();
        // Runs before ResellerId is overwritten below, so a reseller's route id is checked against
        // their context id while it still holds the route value.
        ValidateIfUserIsAuthorized(permissions, role, userContextId);
        canEditInvoiceSettings = permissions.Contains("InvoiceSettings.Manage");
        canViewInvoiceSettings = permissions.Contains("InvoiceSettings.View");

        // A reseller always works on their own settings, whatever id the route supplied.
        if (role.Equals(UserRole.Reseller.Name))
            ResellerId = userContextId;

        if (ResellerId.HasValue)
            currentInvoiceSettings = await resellerService.GetInvoiceSettings(ResellerId.Value, ComponentCancellationToken);
        else
            currentInvoiceSettings = await portalAdministrationService.GetInvoiceSettings(ComponentCancellationToken);

        var availableProviders = await providersService.GetAvailableProviders(ComponentCancellationToken);
        // Matches the provider whose name equals the enum member's name, ignoring case, e.g.
        // "microsoft" matches.
        var microsoftProvider = availableProviders.FirstOrDefault(p => p.Name.Equals(Providers.Microsoft.ToString(), StringComparison.InvariantCultureIgnoreCase));
        if (microsoftProvider is not null)
            microsoftProviderId = microsoftProvider.Id;

        // Must follow the load so the copy holds fetched values, and precede the EditContext so
        // the context wraps this copy.
        InitializeSettingsToEdit();
        editContext = new EditContext(NewInvoiceSettings);
        isInitializing = false;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Checks if user is authorized to view this page
    /// </summary>
    private void ValidateIfUserIsAuthorized(HashSet<string> permissions, string role, Guid? userContextId)
    {
        // Only the CSP and Reseller roles may open the page.
        if (!role.Equals(UserRole.CSP.Name) && !role.Equals(UserRole.Reseller.Name))
            navigationManager.NavigateTo($"/{nameof(Forbidden)}", false, false);

        // Either the view or the manage permission is enough to enter.
        if (!permissions.Contains("InvoiceSettings.View") && !permissions.Contains("InvoiceSettings.Manage"))
            navigationManager.NavigateTo($"/{nameof(Forbidden)}", false, false);

        if (role.Equals(UserRole.Reseller.Name))
        {
            // Fires only when both ids are present and differ, e.g. route id A with context id B;
            // a missing route id passes this check.
            if ((ResellerId.HasValue && userContextId.HasValue) && (ResellerId.Value != userContextId.Value))
                navigationManager.NavigateTo($"/{nameof(Forbidden)}", false, false);
        }

        if (role.Equals(UserRole.Reseller.Name))
        {
            // A reseller must have a non-empty context id, since it becomes the ResellerId used
            // for loading and saving.
            if (!userContextId.HasValue || userContextId.Value == Guid.Empty)
                navigationManager.NavigateTo($"/{nameof(Forbidden)}", false, false);
        }
    }

    /// <summary>
    /// Saves the invoice settings
    /// </summary>
    private async Task SaveInvoiceSettings()
    {
        // Stays true across the awaited update call, so the form can reflect the pending save.
        this.isSubmitting = true;
        HttpResponseMessage response;
        if (ResellerId.HasValue)
            response = await resellerService.UpdateInvoiceSettings(ResellerId.Value, NewInvoiceSettings, ComponentCancellationToken);
        else
            response = await portalAdministrationService.UpdateInvoiceSettings(NewInvoiceSettings, ComponentCancellationToken);

        // A null response sets neither message flag, so nothing is shown.
        if (response is not null)
        {
            if (response.IsSuccessStatusCode)
            {
                // The baseline moves only on success, so HaveSettingsChanged reports false right
                // after a save.
                UpdateCurrentSettingsOnSuccess();
                showSuccessMessage = true;
            }
            else
            {
                // The parsed error may be null if the body is not readable JSON.
                errorResponse = await ProcessErrorResponseOnSave(response);
                showErrorMessage = true;
            }
        }
        this.isSubmitting = false;
    }

    /// <summary>
    /// Discards the changes from the form, setting the original setttings back into the NewInvoiceSettings model
    /// </summary>
    private void DiscardChanges()
    {
        InitializeSettingsToEdit();
    }

    /// <summary>
    /// Initializes the NewInvoiceSettings with the current invoice settings to allow the edit form to revert back
    /// </summary>
    private void InitializeSettingsToEdit()
    {
        // Builds a new dictionary with new string instances, so form edits to provider values
        // never touch the baseline's dictionary.
        NewInvoiceSettings = new InvoiceSettings
        {
            DiscountLimit = currentInvoiceSettings.DiscountLimit,
            MarkupLimit = currentInvoiceSettings.MarkupLimit,
            RIsMarginOverERP = currentInvoiceSettings.RIsMarginOverERP,
            ProvidersInvoiceSettings = currentInvoiceSettings.ProvidersInvoiceSettings == null ? null : currentInvoiceSettings.ProvidersInvoiceSettings
                      .Select(x => new KeyValuePair<Guid, string>(x.Key, new string(x.Value)))
                      .ToDictionary(x => x.Key, x => x.Value)
        };
    }

    /// <summary>
    /// Updates the value of the CurrentInvoiceSettings by after being saved successfully
    /// </summary>
    private void UpdateCurrentSettingsOnSuccess()
    {
        // Mirrors InitializeSettingsToEdit in the other direction, keeping the baseline
        // independent of the object the form keeps editing.
        currentInvoiceSettings = new InvoiceSettings
		{
			DiscountLimit = NewInvoiceSettings.DiscountLimit,
			MarkupLimit = NewInvoiceSettings.MarkupLimit,
			RIsMarginOverERP = NewInvoiceSettings.RIsMarginOverERP,
			ProvidersInvoiceSettings = NewInvoiceSettings.ProvidersInvoiceSettings == null ? null : NewInvoiceSettings.ProvidersInvoiceSettings
                .Select(x => new KeyValuePair<Guid, string>(x.Key, new string(x.Value)))
                .ToDictionary(x => x.Key, x => x.Value)
		};
    }

    private bool HaveSettingsChanged()
    {
        var discountLimitChanged = NewInvoiceSettings.DiscountLimit != currentInvoiceSettings.DiscountLimit;
        var markupLimitChanged = NewInvoiceSettings.MarkupLimit != currentInvoiceSettings.MarkupLimit;
        var rIsMarginOverERPChanged = NewInvoiceSettings.RIsMarginOverERP != currentInvoiceSettings.RIsMarginOverERP;
        // Differing counts mean a change; otherwise each baseline key is looked up in the edit
        // copy and compared with ordinal, case-sensitive string equality, e.g. {A:"x"} against
        // {A:"X"} counts as changed.
        var providerInvoiceSettingChanged = (currentInvoiceSettings.ProvidersInvoiceSettings.Count != NewInvoiceSettings.ProvidersInvoiceSettings.Count)
                                            || currentInvoiceSettings.ProvidersInvoiceSettings.Any(pair => !NewInvoiceSettings.ProvidersInvoiceSettings[pair.Key].Equals(pair.Value));

        // Any single differing field is enough to report a change.
        return (discountLimitChanged || markupLimitChanged || rIsMarginOverERPChanged || providerInvoiceSettingChanged);
    }

    /// <summary>
    /// Processes the response from the http client to parse the ErrorResponseViewModel
    /// </summary>
    /// <param name="response">Http Response</param>
    private async Task<ErrorResponseViewModel> ProcessErrorResponseOnSave(HttpResponseMessage response)
    {
        // Any exception while reading or deserializing the body is swallowed, leaving the result
        // null.
        ErrorResponseViewModel result = null;
        try
        {
            result = await response.Content.ReadFromJsonAsync<ErrorResponseViewModel>();
        }
        catch
        {
        }
        return result;
    }
    #endregion End Of Private Methods

}
