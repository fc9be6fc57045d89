/*
 * Drives the reseller creation page. On load it checks the caller's permissions, wraps Reseller in
 * an EditContext with custom phone and zip checks, loads provider instances with Microsoft ones
 * first, and prepares one ProviderReseller per instance along with a country list sorted by
 * display name. Ticking a provider copies its prepared entry into
 * Reseller.AuxilliaryProviderResellers. Changing the country drops selected providers that do not
 * support it and fetches phone and postal-code rules through the first Microsoft instance. On
 * submit, every registered child provider form and the page's own EditContext must both pass
 * before the selection is copied to ProviderResellers and sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Spa.Services;
using Spa.ViewModels.Providers;
using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.RazorClassLibrary.Partials.Resellers;
using Generic.RazorClassLibrary.Partials.Resellers;
using System.Linq.Expressions;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using System.Text.RegularExpressions;
using BaseRazorClassLibrary.Interfaces;
using BaseRazorClassLibrary.ViewModels.Resellers;

namespace Spa.Pages.Resellers
{
    /// <summary>Create.</summary>
    [Authorize(Roles = "csp")]
    [Layout(typeof(PrivateLayout))]
    [Route("/Resellers/Create")]
    public partial class Create : ComponentWithCancellationToken
    {
        [Inject]
        private IClaimsTokenService claimsTokenService { get; set; }

        [Inject]
        private NavigationManager navigationManager { get; set; }

        [Inject]
        private IProvidersService providersService { get; set; }

        [Inject]
        private IResellersService resellersService { get; set; }

        [Inject]
        private IValidationsService validationsService { get; set; }

        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; }

        /// <summary>
        /// The EditContext is built around this instance in OnInitializedAsync, so assigning a new
        /// ResellerViewModel later would leave validation pointing at the old one.
        /// </summary>
        public ResellerViewModel Reseller { get; set; } = new ResellerViewModel();

        /// <summary>
        /// This stays null when the service returns no providers; otherwise it holds Microsoft
        /// instances first, followed by the rest ordered by provider Id.
        /// </summary>
        private List<ProviderInstanceViewModel> providersInstances;

        /// <summary>
        /// Keyed by provider instance id and filled by the setter-only properties below. Submit
        /// validates every component held here, and Dictionary.Add throws if an id is registered
        /// twice without first being removed.
        /// </summary>
        private IDictionary<Guid, IProviderReseller> componentsRefs = new Dictionary<Guid, IProviderReseller>();

        /// <summary>
        /// Each instance's entry is created once, so toggling a provider off and on re-adds the
        /// same object rather than a fresh one.
        /// </summary>
        private Dictionary<Guid, ProviderReseller> providerResellers = new Dictionary<Guid, ProviderReseller>();

        /// <summary>
        /// Its PhoneNumberRegex and PostalCodeRegex drive the phone and zip checks. An empty or
        /// whitespace pattern switches the matching check off.
        /// </summary>
        public CountryRules CountryRules { get; set; } = new CountryRules();

        private List<string> supportedCountries = new List<string>();

        private HashSet<string> defaultSupportedCountries = new HashSet<string>();
        
        /// <summary>
        /// Stays null when no instance is named exactly "Microsoft"; a country change then leaves
        /// CountryRules as it was.
        /// </summary>
        private ProviderInstanceViewModel firstMicrosoftInstance;

        private EditContext editContext;

        private ErrorResponseViewModel errorResponse;

        /// <summary>
        /// Holds only the custom phone and zip messages, separate from any annotation-based
        /// validation errors.
        /// </summary>
        private ValidationMessageStore messageStore;

        /// <summary>
        /// Stays true until OnInitializedAsync has finished loading providers and countries.
        /// </summary>
        private bool isInitializing = true;

        private bool showInvalidFormMessage = false;

        private bool showSuccessMessage = false;

        private bool showErrorMessage = false;

        private bool isFetchingValidations = false;

        private bool isSubmitting = false;

        /// <summary>
        /// Setter-only so it can serve as a component reference target; each assignment registers
        /// the component under its ProviderReseller.ProviderInstanceId.
        /// </summary>
        private IProviderReseller MicrosoftCreateResellerComponent
        {
            set => componentsRefs.Add(value.ProviderReseller.ProviderInstanceId, value);
        }
        private IProviderReseller GenericCreateResellerComponent
        {
            set => componentsRefs.Add(value.ProviderReseller.ProviderInstanceId, value);
        }

        protected override async Task OnInitializedAsync()
        {
            var permissions = await claimsTokenService.GetPermissions();

            // NavigateTo does not end this method, so the rest of initialization still runs after
            // the redirect is requested.
            if (!permissions.Contains("Reseller.Create"))
            {
                // Permisos insuficientes
                navigationManager.NavigateTo("/Forbidden");
            }

            editContext = new EditContext(Reseller);
            messageStore = new ValidationMessageStore(editContext);

            // Submit triggers a full recheck of both fields, while an edit rechecks only the field
            // that changed.
            editContext.OnValidationRequested += CustomValidations;
            editContext.OnFieldChanged += OnFormUpdate;

            var providers = await providersService.GetAllProviderInstances(ComponentCancellationToken);

            if (providers != null && providers.Any())
            {
                // Names are compared with case-sensitive ordinal matching. For example, [Generic
                // Id 3, Microsoft, Generic Id 1] becomes [Microsoft, Generic Id 1, Generic Id 3],
                // and Microsoft instances keep their service order.
                providersInstances = providers.Where(instance => instance.Provider.Name.Equals("Microsoft")).Concat(providers.Where(instance => !instance.Provider.Name.Equals("Microsoft")).OrderBy(instance => instance.Provider.Id)).ToList();

                firstMicrosoftInstance = providersInstances.Where(instance => instance.Provider.Name.Equals("Microsoft")).FirstOrDefault();

                foreach (var providerInstance in providersInstances)
                {
                    // Add throws if the service returns the same instance Id twice.
                    providerResellers.Add(providerInstance.Id, new ProviderReseller(providerInstance.Id));
                }
            }

            InitializeSupportedCountries();

            isInitializing = false;
        }

        /// <summary>Toggle provider.</summary>
        /// <param name="e">                 The ChangeEventArgs to process.</param>
        /// <param name="providerId">        Identifier for the provider.</param>
        /// <param name="providerInstanceId">Identifier for the provider instance.</param>
        public void ToggleProvider(ChangeEventArgs e, Guid providerId, Guid providerInstanceId)
        {
            // The checkbox value is cast directly to bool. The ContainsKey guards make a repeated
            // check or uncheck a no-op.
            if ((bool)e.Value)
            {
                if (!Reseller.AuxilliaryProviderResellers.ContainsKey(providerInstanceId))
                {
                    Reseller.AuxilliaryProviderResellers.Add(providerInstanceId, providerResellers[providerInstanceId]);
                }
            }
            else
            {
                if (Reseller.AuxilliaryProviderResellers.ContainsKey(providerInstanceId))
                {
                    // This also drops the component reference, so the form of a deselected
                    // provider is no longer validated on submit.
                    RemoveProviderReseller(providerInstanceId);
                }
            }
        }

        /// <summary>Removes the provider reseller described by provider instance identifier.</summary>
        /// <param name="providerInstanceId">Identifier for the provider instance.</param>
        private void RemoveProviderReseller(Guid providerInstanceId)
        {
            Reseller.AuxilliaryProviderResellers.Remove(providerInstanceId);
            componentsRefs.Remove(providerInstanceId);
        }

        /// <summary>Query if 'instanceSupportedCountries' is provider instance disabled.</summary>
        /// <param name="selectedCountry">           Selected country.</param>
        /// <param name="instanceSupportedCountries">Enumerable of supported countries.</param>
        /// <returns>true if provider instance disabled, false if not.</returns>
        private bool IsProviderInstanceDisabled(string selectedCountry, HashSet<string> instanceSupportedCountries)
        {
            // "None" marks an instance that accepts every country. Otherwise the instance is
            // disabled only when a country is chosen and absent from its set. With {"US","CA"},
            // "MX" gives true and an empty country gives false.
            if (instanceSupportedCountries.Contains("None"))
            {
                return false;
            }
            else if (!string.IsNullOrWhiteSpace(selectedCountry) && !instanceSupportedCountries.Contains(selectedCountry))
            {
                return true;
            }

            return false;
        }

        /// <summary>Initializes the supported countries.</summary>
        private void InitializeSupportedCountries()
        {
            // The codes come from the mapping's keys, and they are then ordered by the mapped
            // display name rather than by code.
            supportedCountries = CultureConstants.TwoISOCodeCountryMapping.Select(keyValuePair => keyValuePair.Key).ToList();

            SortSupportedCountriesByDisplayName();

            defaultSupportedCountries = new HashSet<string>(supportedCountries);
        }

        /// <summary>Executes the 'display name asc' action.</summary>
        private void SortSupportedCountriesByDisplayName()
        {
            // A code missing from the mapping sorts by the code itself. For lists built from the
            // mapping's keys, every code is present.
            supportedCountries = supportedCountries?.OrderBy(country => CultureConstants.TwoISOCodeCountryMapping.ContainsKey(country) ?
                CultureConstants.TwoISOCodeCountryMapping[country] : country).ToList();
        }

        /// <summary>Executes the new country action.</summary>
        /// <param name="country">The selected country.</param>
        private async Task ChangeCountry(string country)
        {
            // The country is set first because IsProviderInstanceDisabled below reads it from
            // Reseller.
            Reseller.Country = country;
            isFetchingValidations = true;

            if (!string.IsNullOrWhiteSpace(country))
            {
                // Remove the selected providers that don't support the new country.
                foreach (var providerInstanceId in Reseller.AuxilliaryProviderResellers.Keys)
                {
                    var instance = providersInstances.Where(instance => instance.Id == providerInstanceId).FirstOrDefault();

                    if (IsProviderInstanceDisabled(Reseller.Country, instance.SupportedCountries))
                    {
                        RemoveProviderReseller(providerInstanceId);
                    }
                }

                if (firstMicrosoftInstance != null)
                {
                    // Rules are requested with the Microsoft instance's InstanceProviderId.
                    // Existing phone and zip messages are not rechecked until the next field edit
                    // or submit.
                    CountryRules = await validationsService.GetCountryRules(firstMicrosoftInstance.InstanceProviderId, country, ComponentCancellationToken);
                }
            }
            else
            {
                // Clearing the country resets both patterns to empty, which turns off the phone
                // and zip checks.
                CountryRules = new CountryRules();
            }

            isFetchingValidations = false;
        }

        /// <summary>Handles the submit.</summary>
        public async Task HandleSubmit()
        {
            isSubmitting = true;

            // The child forms are validated first and always, so their errors appear even when the
            // page's own fields fail.
            var childComponentIsValid = await ValidateChildComponents();

            if (editContext.Validate() && childComponentIsValid)
            {
                // The dictionary is only the page's working selection; ProviderResellers is the
                // list actually sent to the service.
                Reseller.ProviderResellers = Reseller.AuxilliaryProviderResellers.Values.ToList();

                var response = await resellersService.CreateReseller(Reseller, ComponentCancellationToken);

                // When the response or its content is null, no success, error or invalid-form
                // message is set.
                if (response != null && response.Content != null)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        showSuccessMessage = true;
                    }
                    else
                    {
                        // The error details are read from the response body before the error
                        // banner is enabled.
                        errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                        showErrorMessage = true;
                    }
                }
            }
            else
            {
                showInvalidFormMessage = true;
            }

            // This is reached on every path that completes, whether the form was sent, rejected or
            // got no usable response.
            isSubmitting = false;
        }

        /// <summary>Validates the child components.</summary>
        /// <returns>A Task.</returns>
        private async Task<bool> ValidateChildComponents()
        {
            bool childComponentsValid = true;
            if (componentsRefs.Count > 0)
            {

                foreach (var component in componentsRefs.Values)
                {
                    var isValidResult = await component.IsFormValid();
                    // The loop does not stop at the first failure, so every child form runs its
                    // own validation. Results [true, false, true] give false.
                    childComponentsValid = isValidResult && childComponentsValid;
                }
            }

            return childComponentsValid;
        }

        /// <summary>Executes the 'form update' action.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">     The FieldChangedEventArgs to process.</param>
        private void OnFormUpdate(object sender, FieldChangedEventArgs e)
        {
            // Only the edited field's messages are cleared, and a recheck runs only for the two
            // fields that have custom rules.
            messageStore.Clear(e.FieldIdentifier);

            if (e.FieldIdentifier.FieldName.Equals("Phone"))
            {
                ValidateCompanyPhoneFormat();
            }
            else if (e.FieldIdentifier.FieldName.Equals("ZipCode"))
            {
                ValidateCompanyZipFormat();
            }
        }

        /// <summary>Executes the 'custom validations' action.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">  The ValidationRequestedEventArgs to process.</param>
        private void CustomValidations(object sender, ValidationRequestedEventArgs args)
        {
            // All custom messages are cleared first, so messages produced under a previous
            // country's rules do not linger.
            messageStore.Clear();

            ValidateCompanyPhoneFormat();
            ValidateCompanyZipFormat();
        }

        /// <summary>Validates the company zip format.</summary>
        private void ValidateCompanyZipFormat()
        {
            // The check is skipped when there is no pattern or no zip. Regex.Match succeeds on a
            // match anywhere in the input, so an unanchored pattern such as \d{5} also accepts
            // "AB12345".
            if (!string.IsNullOrWhiteSpace(CountryRules.PostalCodeRegex)
                && !string.IsNullOrWhiteSpace(Reseller.ZipCode)
                && !Regex.Match(Reseller.ZipCode, CountryRules.PostalCodeRegex).Success)
            {
                messageStore.Add(editContext.Field("ZipCode"), localizer["CompanyZipNotValid"]);
            }
        }

        /// <summary>Validates the company phone format.</summary>
        private void ValidateCompanyPhoneFormat()
        {
            // This follows the same skip rules as the zip check; an empty phone or empty pattern
            // never adds a message.
            if (!string.IsNullOrWhiteSpace(Reseller.Phone)
                           && !string.IsNullOrWhiteSpace(CountryRules.PhoneNumberRegex)
                           && !Regex.Match(Reseller.Phone, CountryRules.PhoneNumberRegex).Success)
            {
                messageStore.Add(editContext.Field("Phone"), localizer["PhoneNotValid"]);
            }
        }
    }
}
