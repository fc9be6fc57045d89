using System.ComponentModel.DataAnnotations;

namespace BaseRazorClassLibrary.ViewModels.Customers;

/// <summary>
/// A customer: its company and contact data and its accounts on the provider instances.
/// </summary>
public class CustomerViewModel
{
    public Guid Id { get; set; }

    [Required]
    public string CompanyName { get; set; }

    [Required]
    public string Country { get; set; }

    public string TaxId { get; set; }

    [Required]
    public string AddressLine1 { get; set; }

    public string AddressLine2 { get; set; }

    [Required]
    public string City { get; set; }

    [Required]
    public string State { get; set; }

    [Required]
    public string Zip { get; set; }

    [Required]
    public string FirstName { get; set; }

    public string MiddleName { get; set; }

    [Required]
    public string LastName { get; set; }

    [Required]
    [EmailAddress]
    public string Email { get; set; }

    [Required]
    public string Phone { get; set; }

    public string InternalIdentifier { get; set; }

    /// <summary>
    /// The reseller the customer is created for, or null for a direct customer.
    /// </summary>
    public Guid? ResellerId { get; set; }

    /// <summary>
    /// Provider instance id -> the customer's account on that instance.
    /// </summary>
    public Dictionary<Guid, ProviderCustomerViewModel> ProviderCustomers { get; set; } = new();

    public List<CustomerAssociationViewModel> CustomerAssociations { get; set; } = new();

    public bool HasProviderCustomerByProviderInstanceId(Guid providerInstanceId) =>
        ProviderCustomers != null && ProviderCustomers.ContainsKey(providerInstanceId);
}
