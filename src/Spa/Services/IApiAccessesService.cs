using BaseRazorClassLibrary.ViewModels.Products;
using BaseRazorClassLibrary.ViewModels.Users;

namespace Spa.Services;

/// <summary>
/// Defines the operations related with API access management.
/// </summary>
public interface IApiAccessesService
{
    /// <summary>
    /// Enables the API access for the specified reseller or customer.
    /// </summary>
    /// <param name="groups">The list of custom groups.</param>
    /// <param name="resellerId">The reseller unique identifier. If provided will enable the API access for the reseller specified. If null and <paramref name="customerId"/> is not null it will enable the API for the customer specified. If both are null it will enable the API for the main reseller.</param>
    /// <param name="customerId">The customer unique identifier. If provided will enable the API access for the customer specified. If null and <paramref name="resellerId"/> is not null it will enable the API for the reseller specified. If both are null it will enable the API for the main reseller.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> representing the response from the endpoint.</returns>
    /// <exception cref="ApiErrorException">The API endpoint failed.</exception>
    Task<HttpResponseMessage> EnableApiAccess(IList<GroupViewModel> groups, Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);
    
    /// <summary>
    /// Gets the API access info.
    /// </summary>
    /// <param name="resellerId">The reseller unique identifier. If provided will get the API access for the reseller specified. If null and <paramref name="customerId"/> is not null it will get the API for the customer specified. If both are null it will get the API for the main reseller.</param>
    /// <param name="customerId">The customer unique identifier. If provided will get the API access for the customer specified. If null and <paramref name="resellerId"/> is not null it will get the API for the reseller specified. If both are null it will get the API for the main reseller.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    Task<ApiAccessViewModel?> GetApiAccess(Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);
    
    /// <summary>
    /// Disables the API access for the specified reseller or customer.
    /// </summary>
    /// <param name="resellerId">The reseller unique identifier. If provided will disable the API access for the reseller specified. If null and <paramref name="customerId"/> is not null it will disable the API for the customer specified. If both are null it will disable the API for the main reseller.</param>
    /// <param name="customerId">The customer unique identifier. If provided will disable the API access for the customer specified. If null and <paramref name="resellerId"/> is not null it will disable the API for the reseller specified. If both are null it will disable the API for the main reseller.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>The response can return a body with the type ProfileError with a list of messages detailing the error. Other HTTP responses can be returned upon failure depending on the nature of the error.</returns>
    /// <exception cref="ApiErrorException">The API endpoint failed.</exception>
    Task<HttpResponseMessage> DisableApiAccess(Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);
    
    /// <summary>
    /// Generates a new client secret for the current API access for the reseller or customer specified.
    /// </summary>
    /// <param name="resellerId">The reseller unique identifier. If provided will generate a new client secret for the API access of the reseller specified. If null and <paramref name="customerId"/> is not null it will generate a new client secret for the API of the customer specified. If both are null it will generate a new client secret for the API of the main reseller.</param>
    /// <param name="customerId">The customer unique identifier. If provided will generate a new client secret for the API access of the customer specified. If null and <paramref name="resellerId"/> is not null it will generate a new client secret for the API of the reseller specified. If both are null it will generate a new client secret for the API of the main reseller.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>The response can return a body with the type ProfileError with a list of messages detailing the error. Other HTTP responses can be returned upon failure depending on the nature of the error.</returns>
    /// <exception cref="ApiErrorException">The API endpoint failed.</exception>
    public Task<HttpResponseMessage> GenerateNewClientSecret(Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);
    
    /// <summary>
    /// Updates the current API access for the specified reseller or customer.
    /// </summary>
    /// <param name="groups">The list of custom groups.</param>
    /// <param name="resellerId">The reseller unique identifier. If provided will update the API access for the reseller specified. If null and <paramref name="customerId"/> is not null it will update the API for the customer specified. If both are null it will update the API for the main reseller.</param>
    /// <param name="customerId">The customer unique identifier. If provided will update the API access for the customer specified. If null and <paramref name="resellerId"/> is not null it will update the API for the reseller specified. If both are null it will update the API for the main reseller.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> representing the response from the endpoint.</returns>
    /// <exception cref="ApiErrorException">The API endpoint failed.</exception>
    public Task<HttpResponseMessage> UpdateApiAccess(IList<GroupViewModel> groups, Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);
}
