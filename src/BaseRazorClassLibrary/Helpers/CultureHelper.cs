using System.Globalization;
using BaseRazorClassLibrary.Constants;

namespace BaseRazorClassLibrary.Helpers;

public static class CultureHelper
{
    /// <summary>
    /// Formats an amount with the user's current culture, followed by the currency's symbol
    /// (or its code when no symbol is known).
    /// </summary>
    public static string GetDecimalValueAccordingToUserLocaleAndCurrency(decimal value, string currency)
    {
        var amount = value.ToString("N2", CultureInfo.CurrentCulture);
        if (string.IsNullOrWhiteSpace(currency))
        {
            return amount;
        }

        var symbol = CultureConstants.CurrencyMapping.TryGetValue(currency, out var mappedSymbol) ? mappedSymbol : currency;
        return $"{amount} {symbol}";
    }
}
