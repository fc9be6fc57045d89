using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;

namespace Spa.Helpers;
public class PriceMarginHelper
{
    /// <summary>
    /// Gets a given price margin string based on a value.
    /// </summary>
    /// <param name="value">Thr price margin to be set.</param>
    /// <returns>Value of the price margin or a dash.</returns>
    public static string GetPriceMarginValue(decimal? value)
    {
        // The value is a percentage number, so it is divided by 100 before P formatting, which
        // multiplies by 100. For example, 12.5 shows as 12.50% in the current culture's style.
        // Zero shows with no decimals, and null shows a dash.
        return value.HasValue ? (value.Value.Equals(0) ? 0.ToString("P0") : (value.Value / 100).ToString("P02")) : "-";
    }

    /// <summary>
    /// Checks if the offer type margins contain a given offer type as a key.
    /// </summary>
    /// <param name="offerTypeMargins">The price margins.</param>
    /// <param name="offerType">The offer type.</param>
    /// <returns>True/False.</returns>
    public static bool OfferMarginsContainsOfferType(Dictionary<string, PriceMargin>? offerTypeMargins, OfferType offerType)
    {
        return offerTypeMargins == null ? false : offerTypeMargins.Keys.Contains(offerType.Name);
    }

    /// <summary>
    /// Retrieves a given price margin for an offer type.
    /// </summary>
    /// <param name="offerTypeMargins">The price margins for each offer type.</param>
    /// <param name="offerType">The offer type to use as a key.</param>
    /// <returns>Price Margin for the Offer Type.</returns>
    public static PriceMargin? GetPriceMarginFromOfferType(Dictionary<string, PriceMargin>? offerTypeMargins, OfferType offerType)
    {
        if (offerTypeMargins == null)
        {
            return null;
        }

        // Keys must equal offerType.Name exactly, with case-sensitive matching. When nothing
        // matches, the result is null.
        var offerMargins = offerTypeMargins.Where(margin => margin.Key.Equals(offerType.Name)).Select(x => x.Value);

        return offerMargins?.FirstOrDefault();
    }
}
