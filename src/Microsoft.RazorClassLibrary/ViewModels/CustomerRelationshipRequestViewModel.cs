namespace Microsoft.RazorClassLibrary.ViewModels;

/// <summary>The link a customer follows to accept a relationship with a Microsoft provider instance.</summary>
public class CustomerRelationshipRequestViewModel
{
    public Guid ProviderInstanceId { get; set; }

    public string ProviderInstanceAlias { get; set; }

    public string Url { get; set; }
}
