using System.Globalization;

namespace BaseRazorClassLibrary.Constants;

public static class CultureConstants
{
    public static readonly CultureInfo DefaultCulture = new("en-US");
}
