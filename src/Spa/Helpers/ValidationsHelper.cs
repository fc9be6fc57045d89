using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Microsoft.AspNetCore.Components.Forms;
using System.Text.RegularExpressions;

namespace Spa.Helpers;
public class ValidationsHelper
{
    /// <summary>
    /// Validate the Zip format.
    /// </summary>
    /// <param name="countryValidationRules">Country's regular expression for postal/zip code.</param>
    /// <param name="reseller">Reseller model.</param>
    /// <param name="editContext">Edit context.</param>
    /// <param name="messageStore">Validation message store.</param>
    public static void ValidateCompanyZipFormat(CountryRules countryValidationRules, ResellerViewModel reseller, EditContext editContext, ValidationMessageStore messageStore)
    {
        // A null argument, a blank zip or a blank country pattern skips the check, so a country
        // without a rule never raises an error.
        if (reseller is not null && countryValidationRules is not null && editContext is not null && messageStore is not null
        && !string.IsNullOrWhiteSpace(countryValidationRules.PostalCodeRegex)
        && !string.IsNullOrWhiteSpace(reseller.ZipCode)
            && !Regex.Match(reseller.ZipCode, countryValidationRules.PostalCodeRegex).Success)
        {
            messageStore.Add(editContext.Field(nameof(ResellerViewModel.ZipCode)), Resources.CompanyZipNotValid);
        }
    }

    /// <summary>
    /// Validate the Phone format.
    /// </summary>
    /// <param name="countryValidationRules">Country's regular expression for phone number.</param>
    /// <param name="reseller">Reseller model.</param>
    /// <param name="editContext">Edit context.</param>
    /// <param name="messageStore">Validation message store.</param>
    public static void ValidateCompanyPhoneFormat(CountryRules countryValidationRules, ResellerViewModel reseller, EditContext editContext, ValidationMessageStore messageStore)
    {
        // This follows the same skip rules as the zip check: a blank phone or a blank country
        // pattern adds no message.
        if (reseller is not null && countryValidationRules is not null && editContext is not null && messageStore is not null
        && !string.IsNullOrWhiteSpace(reseller.Phone)
        && !string.IsNullOrWhiteSpace(countryValidationRules.PhoneNumberRegex)
            && !Regex.Match(reseller.Phone, countryValidationRules.PhoneNumberRegex).Success)
        {
            messageStore.Add(editContext.Field(nameof(ResellerViewModel.Phone)), Resources.PhoneNotValid);
        }
    }

    /// <summary>
    /// Validate the Zip format.
    /// </summary>
    /// <param name="countryValidationRules">Country's regular expression for postal/zip code.</param>
    /// <param name="customer">Customer model.</param>
    /// <param name="editContext">Edit context.</param>
    /// <param name="messageStore">Validation message store.</param>
    public static void ValidateCompanyZipFormat(CountryRules countryValidationRules, CustomerViewModel customer, EditContext editContext, ValidationMessageStore messageStore)
    {
        // Any null argument or blank input skips the check, and the error is attached to the Zip
        // field.
        if (customer is not null && countryValidationRules is not null && editContext is not null && messageStore is not null
        && !string.IsNullOrWhiteSpace(countryValidationRules.PostalCodeRegex)
        && !string.IsNullOrWhiteSpace(customer.Zip)
            && !Regex.Match(customer.Zip, countryValidationRules.PostalCodeRegex).Success)
        {
            messageStore.Add(editContext.Field(nameof(CustomerViewModel.Zip)), Resources.CompanyZipNotValid);
        }
    }

    /// <summary>
    /// Validate the Phone format.
    /// </summary>
    /// <param name="countryValidationRules">Country's regular expression for phone number.</param>
    /// <param name="customer">Customer model.</param>
    /// <param name="editContext">Edit context.</param>
    /// <param name="messageStore">Validation message store.</param>
    public static void ValidateCompanyPhoneFormat(CountryRules countryValidationRules, CustomerViewModel customer, EditContext editContext, ValidationMessageStore messageStore)
    {
        // Any null argument or blank input skips the check, and the error is attached to the Phone
        // field.
        if (customer is not null && countryValidationRules is not null && editContext is not null && messageStore is not null
        && !string.IsNullOrWhiteSpace(customer.Phone)
        && !string.IsNullOrWhiteSpace(countryValidationRules.PhoneNumberRegex)
            && !Regex.Match(customer.Phone, countryValidationRules.PhoneNumberRegex).Success)
        {
            messageStore.Add(editContext.Field(nameof(CustomerViewModel.Phone)), Resources.PhoneNotValid);
        }
    }


    /// <summary>
    /// Validate the Internal identifier.
    /// </summary>
    /// <param name="customer">Customer model.</param>
    /// <param name="editContext">Edit context.</param>
    /// <param name="messageStore">Validation message store.</param>
    public static void ValidateCustomerInternalIdentifier(CustomerViewModel customer, EditContext editContext, ValidationMessageStore messageStore)
    {
        // Null and lengths up to 255 pass. editContext and messageStore are not checked for null
        // here and must be set when the limit is exceeded.
        if (customer is not null && customer.InternalIdentifier is not null && customer.InternalIdentifier.Length > 255)
        {
            messageStore.Add(editContext.Field(nameof(CustomerViewModel.InternalIdentifier)), Resources.CompanyInternalIdMaxLength);
        }
    }


    /// <summary>
    /// Validate the Internal identifier.
    /// </summary>
    /// <param name="reseller">Reseller model.</param>
    /// <param name="editContext">Edit context.</param>
    /// <param name="messageStore">Validation message store.</param>
    public static void ValidateResellerInternalIdentifier(ResellerViewModel reseller, EditContext editContext, ValidationMessageStore messageStore)
    {
        // Null and lengths up to 255 pass. editContext and messageStore must be non-null when the
        // limit is exceeded.
        if (reseller is not null && reseller.InternalIdentifier is not null && reseller.InternalIdentifier.Length > 255)
        {
            messageStore.Add(editContext.Field(nameof(ResellerViewModel.InternalIdentifier)), Resources.CompanyInternalIdMaxLength);
        }
    }


    /// <summary>
    /// Checks if country has states list.
    /// </summary>
    /// <param name="countryValidationRules">Country's properties.</param>
    /// <returns>True if country has supported states list, otherwise false.</returns>
    public static bool HasStatesList(CountryRules? countryValidationRules)
    {
        // A null or empty SupportedStatesList both count as having no states list.
        return countryValidationRules != null && countryValidationRules.SupportedStatesList != null && countryValidationRules.SupportedStatesList.Any();
    }
}
