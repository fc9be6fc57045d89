namespace BaseRazorClassLibrary.ViewModels.Customers;

/// <summary>
/// A relationship of a customer: with a reseller, or direct when it has no reseller.
/// </summary>
public class CustomerAssociationViewModel
{
    public Guid? ResellerId { get; set; }

    /// <summary>
    /// The reseller's company name.
    /// </summary>
    public string Name { get; set; }
}
