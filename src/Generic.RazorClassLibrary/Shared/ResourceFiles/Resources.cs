namespace Generic.RazorClassLibrary.Shared.ResourceFiles;

/// <summary>
/// The texts of the Generic provider's Resources.resx, read through IStringLocalizer&lt;Resources&gt;.
/// </summary>
public class Resources
{
}
