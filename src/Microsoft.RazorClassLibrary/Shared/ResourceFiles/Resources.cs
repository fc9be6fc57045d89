namespace Microsoft.RazorClassLibrary.Shared.ResourceFiles;

/// <summary>
/// The texts of the Microsoft provider's parts (Resources.resx beside this class), read through IStringLocalizer&lt;Resources&gt;.
/// </summary>
public class Resources
{
}
