using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.ViewModels.Resellers;

/// <summary>
/// A reseller: its company and contact data, its portal domain and its relationships on the provider instances.
/// </summary>
public class ResellerViewModel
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
    public string ZipCode { get; set; }

    [Required]
    public string FirstName { get; set; }

    [Required]
    public string LastName { get; set; }

    [Required]
    [EmailAddress]
    public string Email { get; set; }

    [Required]
    public string Phone { get; set; }

    public string InternalIdentifier { get; set; }

    public CustomDomainViewModel CustomDomain { get; set; }

    public List<ProviderReseller> ProviderResellers { get; set; } = new();

    /// <summary>
    /// Provider instance id -> the relationship being filled in on the creation form
    /// (copied to <see cref="ProviderResellers"/> before the reseller is sent).
    /// </summary>
    [JsonIgnore]
    public Dictionary<Guid, ProviderReseller> AuxilliaryProviderResellers { get; set; } = new();

    public bool HasProviderResellerByProviderInstanceId(Guid providerInstanceId) =>
        ProviderResellers != null && ProviderResellers.Any(x => x.ProviderInstanceId == providerInstanceId);

    /// <summary>
    /// The ids of the provider instances on which the reseller's relationship was created.
    /// </summary>
    public IEnumerable<Guid> GetSuccessProviderResellerProvidersInstancesIds() =>
        (ProviderResellers ?? new List<ProviderReseller>())
            .Where(x => EntityStatus.Success.Equals(x.Status))
            .Select(x => x.ProviderInstanceId)
            .ToList();
}
