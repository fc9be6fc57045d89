namespace BaseRazorClassLibrary.ViewModels.Users;

/// <summary>
/// The API access (an app registration's client credentials) of the distributor, a reseller or a customer.
/// </summary>
public class ApiAccessViewModel
{
    /// <summary>
    /// The app registration's client id; together with ClientSecret it forms the client credentials
    /// of this API access.
    /// </summary>
    public string ClientId { get; set; }

    /// <summary>The client secret; in full only right after it was generated.</summary>
    public string ClientSecret { get; set; }

    /// <summary>When the client secret expires; null when it does not.</summary>
    public DateTimeOffset? EndDateTime { get; set; }

    /// <summary>The groups whose permissions the API access has.</summary>
    public IList<GroupViewModel> Groups { get; set; } = new List<GroupViewModel>();
}
