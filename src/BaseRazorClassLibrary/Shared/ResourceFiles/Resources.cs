/*
 * Serves the texts of the Resources resource file as static string properties, each looking up the
 * entry named exactly as the property through one shared ResourceManager.
 */
using System.Globalization;
using System.Resources;

namespace BaseRazorClassLibrary.Shared.ResourceFiles;

/// <summary>
/// The texts of Resources.resx: read through IStringLocalizer&lt;Resources&gt;, or by name where an attribute needs a static property.
/// </summary>
public class Resources
{
    /// <summary>
    /// The manager finds the embedded resources by this class's full name within its assembly, so
    /// moving or renaming the class changes the name looked up.
    /// </summary>
    private static readonly ResourceManager resourceManager = new(typeof(Resources).FullName, typeof(Resources).Assembly);

    public static string CompanyInternalIdMaxLength => GetString(nameof(CompanyInternalIdMaxLength));

    public static string CompanyZipNotValid => GetString(nameof(CompanyZipNotValid));

    public static string InvalidMarginValue => GetString(nameof(InvalidMarginValue));

    public static string PhoneNotValid => GetString(nameof(PhoneNotValid));

    public static string QuantityMustBe => GetString(nameof(QuantityMustBe));

    public static string QuantityNotValid => GetString(nameof(QuantityNotValid));

    public static string SuccessEditingMargins => GetString(nameof(SuccessEditingMargins));

    public static string UnauthorizedToAccessResource => GetString(nameof(UnauthorizedToAccessResource));

    /// <summary>
    /// The culture is read on every call, so a change of the current UI culture shows on the next
    /// read.
    /// </summary>
    private static string GetString(string name) => resourceManager.GetString(name, CultureInfo.CurrentUICulture);
}
