namespace BaseRazorClassLibrary.ViewModels.Providers;

/// <summary>
/// A provider (e.g. "Microsoft") whose instances the portal can connect.
/// </summary>
public class ProviderViewModel
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string ImageUrl { get; set; }
}
