namespace Microsoft.RazorClassLibrary.ViewModels;

/// <summary>A granular delegated admin relationship between the partner and a customer's Microsoft tenant.</summary>
public class GdapRelationshipViewModel
{
    public string DisplayName { get; set; }

    public string Status { get; set; }

    public DateTime? EndDate { get; set; }
}
