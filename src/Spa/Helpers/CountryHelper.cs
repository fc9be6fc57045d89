using BaseRazorClassLibrary.Constants;

namespace Spa.Helpers;

public class CountryHelper
{
    /// <summary>
    /// Will return a country from a 2ISO code.
    ///
    /// Returns the countryCode requested if i cannot map it.
    /// </summary>
    /// <param name="countryCode">The code to matched with existing dictionary.</param>
    /// <returns>Country if matched otherwise the given code.</returns>
    public static string GetCountryFromCode(string? countryCode)
    {
        // Null, empty or whitespace input is returned unchanged, so a null argument yields null
        // despite the non-nullable return type.
        if (string.IsNullOrWhiteSpace(countryCode))
        {
            return countryCode!;
        }

        if (!CultureConstants.TwoISOCodeCountryMapping.ContainsKey(countryCode))
        {
            return countryCode;
        }

        return CultureConstants.TwoISOCodeCountryMapping[countryCode];
    }
}
