using System.Globalization;
using System.Resources;

namespace BaseRazorClassLibrary.Shared.ResourceFiles;

/// <summary>
/// The texts of Resources.resx: read through IStringLocalizer&lt;Resources&gt;, or by name where an attribute needs a static property.
/// </summary>
public class Resources
{
    private static readonly ResourceManager resourceManager = new(typeof(Resources).FullName, typeof(Resources).Assembly);

    public static string UnauthorizedToAccessResource => GetString(nameof(UnauthorizedToAccessResource));

    private static string GetString(string name) => resourceManager.GetString(name, CultureInfo.CurrentUICulture);
}
