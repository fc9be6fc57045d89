/*
 * Reads one value from the current address's query string and converts it to the requested type,
 * or reports that it cannot. The key is looked up first, then the text is matched against each
 * supported type in turn, and the first successful conversion wins.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using System.Globalization;

namespace BaseRazorClassLibrary.Extensions;

public static class NavigationManagerExtensions
{
    /// <summary>
    /// Reads a value of the current address's query string, converted to <typeparamref name="T"/>
    /// (string, int, decimal, bool or Guid).
    /// </summary>
    /// <returns>Whether the key was present and its value could be converted.</returns>
    public static bool TryGetQueryString<T>(this NavigationManager navigationManager, string key, out T value)
    {
        var uri = navigationManager.ToAbsoluteUri(navigationManager.Uri);
        if (QueryHelpers.ParseQuery(uri.Query).TryGetValue(key, out var values))
        {
            // A key repeated in the query is joined with commas, so "?id=1&id=2" gives "1,2",
            // which fails the int parse.
            var text = values.ToString();
            if (typeof(T) == typeof(string))
            {
                value = (T)(object)text;
                return true;
            }

            if (typeof(T) == typeof(int) && int.TryParse(text, out var intValue))
            {
                value = (T)(object)intValue;
                return true;
            }

            // The invariant culture makes "1.5" read as 1.5 whatever the user's culture is, and
            // NumberStyles.Number also accepts "1,000.5".
            if (typeof(T) == typeof(decimal) && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalValue))
            {
                value = (T)(object)decimalValue;
                return true;
            }

            if (typeof(T) == typeof(bool) && bool.TryParse(text, out var boolValue))
            {
                value = (T)(object)boolValue;
                return true;
            }

            if (typeof(T) == typeof(Guid) && Guid.TryParse(text, out var guidValue))
            {
                value = (T)(object)guidValue;
                return true;
            }
        }

        // Reached when the key is missing, T is unsupported or parsing fails.
        value = default;
        return false;
    }
}
