namespace BaseRazorClassLibrary.ViewModels.Customers;

/// <summary>
/// A customer of a provider instance that can be imported into the portal.
/// </summary>
public class CustomerListItemViewModel
{
    /// <summary>
    /// The provider's own id of the customer.
    /// </summary>
    public string Id { get; set; }

    public string CompanyName { get; set; }

    public string Domain { get; set; }
}
