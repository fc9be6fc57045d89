using System.Text.RegularExpressions;

namespace BaseRazorClassLibrary.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Splits a PascalCase word into words: "CreateCustomer" -> "Create Customer".
    /// </summary>
    public static string SplitPascalCaseString(this string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return value;
        }

        return Regex.Replace(value, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
    }
}
