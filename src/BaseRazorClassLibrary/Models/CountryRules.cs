namespace BaseRazorClassLibrary.Models;

/// <summary>
/// The address and company validation rules of a country, as the API answers them.
/// </summary>
public class CountryRules
{
    public string PostalCodeRegex { get; set; }

    public string PhoneNumberRegex { get; set; }

    public List<string> SupportedStatesList { get; set; }

    public string DefaultCulture { get; set; }

    public bool CustomerOrganizationRegistrationNumberRequired { get; set; }

    public string CustomerOrganizationRegistrationNumberRegex { get; set; }
}
