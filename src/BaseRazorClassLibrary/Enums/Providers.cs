namespace BaseRazorClassLibrary.Enums;

/// <summary>
/// The names of the providers the portal has own parts for, as the API names them (a provider's Name).
/// Callers compare a provider's name with e.g. <c>Providers.Microsoft.ToString()</c>.
/// </summary>
public static class Providers
{
    public const string Microsoft = "Microsoft";

    public const string Generic = "Generic";

    /// <summary>The Generic provider, under the name some pages use for it.</summary>
    public const string generic_provider = Generic;
}
