namespace BaseRazorClassLibrary.ViewModels.Subscriptions;

/// <summary>
/// An Azure resource that earns no partner earned credit (PEC).
/// </summary>
public class ResourcesWithoutPECViewModel
{
    public string ResourceName { get; set; }

    public string ResourceGroupName { get; set; }
}
