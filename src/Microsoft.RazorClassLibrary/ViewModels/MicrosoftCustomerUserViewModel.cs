namespace Microsoft.RazorClassLibrary.ViewModels;

/// <summary>A user of a customer's Microsoft tenant.</summary>
public class MicrosoftCustomerUserViewModel
{
    public string DisplayName { get; set; }

    public string UserPrincipalName { get; set; }
}
