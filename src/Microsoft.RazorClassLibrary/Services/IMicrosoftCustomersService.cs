/*
 * Declares the calls for a customer's Microsoft tenant. The reads return deserialized lists, while
 * removing a relationship returns the raw response for the caller to check.
 */
using Microsoft.RazorClassLibrary.ViewModels;

namespace Microsoft.RazorClassLibrary.Services;

/// <summary>Calls the API for a customer's Microsoft tenant: users, GDAP, licenses and relationships.</summary>
public interface IMicrosoftCustomersService
{
    Task<List<MicrosoftCustomerUserViewModel>> GetCustomerUsers(Guid customerId, Guid? resellerId, CancellationToken cancellationToken);

    Task<List<GdapRelationshipViewModel>> GetGdapRelationships(Guid customerId, CancellationToken cancellationToken);

    Task<List<MicrosoftLicenseViewModel>> GetCustomerLicenses(Guid customerId, Guid? resellerId, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the other reads, this takes no customer id; the optional reseller id narrows the
    /// request.
    /// </summary>
    Task<List<CustomerRelationshipRequestViewModel>> GetCustomerRelationshipRequests(Guid? resellerId, CancellationToken cancellationToken);

    Task<HttpResponseMessage> RemoveCustomerRelationship(Guid customerId, Guid providerInstanceId, CancellationToken cancellationToken);
}
