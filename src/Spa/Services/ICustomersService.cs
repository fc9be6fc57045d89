using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Spa.ViewModels.Providers;

namespace Spa.Services;

/// <summary>
/// resellerId is a Guid? in some methods and a string in others. When it is null, or for strings
/// empty or blank depending on the method, the key is omitted. UpdateCustomerInternalIdentifier and
/// UpdateMargins take a non-null string resellerId that always goes in the body. Results of type
/// HttpResponseMessage are not status-checked, so callers decide on success. Getters that return a
/// value throw on a non-success status and return null only for a JSON null body.
/// GetProviderInstanceCustomers pages with pageNumber and pageSize plus an optional
/// continuationToken header and seekOperation. ValidateAddress sends null optional address parts as
/// empty values.
/// </summary>
public interface ICustomersService
{
    /// <summary>
    /// Retrieves a collection of customers based on the provided pagination details and filter criteria.
    /// </summary>
    /// <param name="pageNumber">The page number to retrieve.</param>
    /// <param name="searchValue">The search value to filter customers by.</param>
    /// <param name="searchField">The search field to filter customers by.</param>
    /// <param name="pageSize">The number of customers to include per page.</param>
    /// <param name="sortFilter">Sorting option.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <param name="resellerId">The optional resellerId from which to obtain the customers. Will use the main reseller if not specified.</param>
    /// <returns>
    /// A <see cref="PagedCollection{CustomerViewModel}"/> containing the list of customers that match the filtering criteria and paging details, or <c>null</c> if an error occurred.
    /// </returns>
    Task<PagedCollection<CustomerViewModel>?> GetCustomers(int pageNumber, string searchValue, string searchField, 
        int pageSize, SortFilter sortFilter, CancellationToken cancellationToken, Guid? resellerId = null);
    
    /// <summary>
    /// Gets the customer with the provided id.
    /// </summary>
    /// <param name="customerId">The customer unique identifier.</param>
    /// <param name="resellerId">The reseller unique identifier. If not provided, will use the main one.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>
    /// An instance of <see cref="CustomerViewModel"/> containing the information of the found customer, or <c>null</c> if was not found or an error occurred.
    /// </returns>
    Task<CustomerViewModel?> GetCustomerById(Guid customerId, Guid? resellerId, CancellationToken cancellationToken);

    /// <summary>
    /// Creates a new customer.
    /// </summary>
    /// <param name="customer">The customer contract to create.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> representing the response from the endpoint.</returns>
    Task<HttpResponseMessage> CreateCustomer(CustomerViewModel customer, CancellationToken cancellationToken);

    /// <summary>
    /// Validates the address
    /// </summary>
    /// <param name="tenantId">The provider Tenant Id from where to validate the address if it's Tier1 Provider.</param>
    /// <param name="addressLine1">The first line of the address.</param>
    /// <param name="addressLine2">The second line of the address</param>
    /// <param name="city">The city of the address</param>
    /// <param name="state">The state of the address</param>
    /// <param name="zipCode">The zip code of the address</param>
    /// <param name="country">The country of the address</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>true if the provided address is valid, false otherwise.</returns>
    Task<bool> ValidateAddress(string tenantId, string addressLine1, string? addressLine2, string? city,
        string? state, string zipCode, string country, CancellationToken cancellationToken);

    /// <summary>
    /// Updates the customer internal identifier.
    /// </summary>
    /// <param name="id">The customer unique identifier.</param>
    /// <param name="internalIdentifier">The internal identifier to do the update with.</param>
    /// <param name="resellerId">The reseller unique identifier.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> representing the response from the endpoint.</returns>
    Task<HttpResponseMessage> UpdateCustomerInternalIdentifier(Guid id, string? internalIdentifier, string resellerId,
        CancellationToken cancellationToken);

    /// <summary>
    /// Updates the customer account information.
    /// </summary>
    /// <param name="customer">The new customer contract.</param>
    /// <param name="retryFailedProviderCustomersFromCompanyInfo">If true, will also update provider customers that are in error state</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> representing the response from the endpoint.</returns>
    Task<HttpResponseMessage> UpdateAccountInfo(CustomerViewModel customer,
        bool retryFailedProviderCustomersFromCompanyInfo, CancellationToken cancellationToken);
    /// <summary>
    /// Syncs the customer from the provider.
    /// </summary>
    /// <param name="customerId">The customer unique identifier.</param>
    /// <param name="providerInstanceId">The provider instance identifier that holds the customer.</param>
    /// <param name="resellerId">The reseller unique identifier.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> representing the response from the endpoint.</returns>
    Task<HttpResponseMessage> SyncProviderCustomer(Guid customerId, Guid providerInstanceId, string? resellerId,
        CancellationToken cancellationToken);

    /// <summary>
    /// Updates the mark ups of the specified customer.
    /// </summary>
    /// <param name="providerCustomer">The models with the customer information.</param>
    /// <param name="customerId">The customer unique identifier.</param>
    /// <param name="resellerId">The reseller unique identifier.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> representing the response from the endpoint.</returns>
    Task<HttpResponseMessage> UpdateMargins(ProviderCustomerViewModel providerCustomer, Guid customerId, string resellerId,
        CancellationToken cancellationToken);

    /// <summary>
    /// Gets a list of customers from the provider instance specified.
    /// </summary>
    /// <param name="providerInstanceId">The provider instance unique identifier.</param>
    /// <param name="pageNumber">The page number to retrieve.</param>
    /// <param name="pageSize">The number of customers to include per page.</param>
    /// <param name="searchField">The filter key for field search.</param>
    /// <param name="searchValue">The search term to filter customers by.</param>
    /// <param name="continuationToken">The continuation token used to continue pagination.</param>
    /// <param name="seekOperation">The seek operation used to continue pagination.</param>
    /// <param name="resellerId">The optional resellerId from which to search the customers. Will use the main reseller if not specified.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    Task<PagedCollection<CustomerListItemViewModel>?> GetProviderInstanceCustomers(Guid providerInstanceId,
        int pageNumber, int pageSize, string? searchField, string searchValue, string? continuationToken, string? seekOperation,
        string? resellerId, CancellationToken cancellationToken);

    /// <summary>
    /// Adds a new provider customer to the system by using the external identifier retrieved from the provider instance
    /// </summary>
    /// <param name="providerInstanceId">The provider instance unique identifier.</param>
    /// <param name="customerId">The external customer identifier.</param>
    /// <param name="resellerId">The reseller unique identifier.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    Task<HttpResponseMessage> ImportProviderInstanceCustomer(Guid providerInstanceId, string customerId,
        string? resellerId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the instance customer subscriptions.
    /// </summary>
    /// <param name="providerInstanceId">The provider instance unique identifier.</param>
    /// <param name="customerId">The external customer identifier.</param>
    /// <param name="resellerId">The reseller unique identifier.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>
    /// A collection of <see cref="ProviderSubscriptionViewModel"/> containing the list of subscriptions, or <c>null</c>.
    /// </returns>
    Task<IEnumerable<ProviderSubscriptionViewModel>?> GetCustomerProviderInstanceSubscriptions(
        Guid providerInstanceId, string customerId, string? resellerId, CancellationToken cancellationToken);

    /// <summary>
    /// Adds a new provider instance from the specified customer.
    /// </summary>
    /// <param name="providerCustomer">The customer information.</param>
    /// <param name="customerId">The customer unique identifier.</param>
    /// <param name="resellerId">The reseller unique identifier.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> representing the response from the endpoint.</returns>
    Task<HttpResponseMessage> AddProviderInstance(ProviderCustomerViewModel providerCustomer, Guid customerId,
        Guid? resellerId, CancellationToken cancellationToken);

    /// <summary>
    /// Retries provider customer creation for provider customers that are on a failed state.
    /// </summary>
    /// <param name="customerId">The customer unique identifier.</param>
    /// <param name="providerInstanceId">The provider instance unique identifier.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> representing the response from the endpoint.</returns>
    Task<HttpResponseMessage> RetryProviderCustomerCreation(Guid customerId, Guid providerInstanceId,
        CancellationToken cancellationToken);

    /// <summary>
    /// Gets the collection of providers instances that are creatable for the customer specified.
    /// </summary>
    /// <param name="customerId">The customer unique identifier.</param>
    /// <param name="resellerId">The reseller unique identifier.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>
    /// A collection of <see cref="Spa.ViewModels.Providers.ProviderInstanceViewModel"/> containing the creatable provider instances for the specified customer, or <c>null</c>.
    /// </returns>
    Task<IEnumerable<ProviderInstanceViewModel>?> GetCustomerCreatableProvidersInstances(Guid customerId,
        string? resellerId, CancellationToken cancellationToken);

    /// <summary>
    /// Adds a new direct relationship for the specified customer.
    /// </summary>
    /// <param name="providerCustomer">The customer information.</param>
    /// <param name="customerId">The customer unique identifier.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> representing the response from the endpoint.</returns>
    Task<HttpResponseMessage> AddDirectRelationship(ProviderCustomerViewModel providerCustomer, Guid customerId,
        CancellationToken cancellationToken);
    
    /// <summary>
    /// Checks if the customer has a direct relationship with the specified provider instance.
    /// </summary>
    /// <param name="customerId">The customer unique identifier.</param>
    /// <param name="providerInstanceId">The provider instance unique identifier.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="bool"/> containing whether it has a direct relationship or not.</returns>
    Task<bool> HasDirectRelationship(Guid customerId, Guid providerInstanceId, CancellationToken cancellationToken);
    
    /// <summary>
    /// Deletes the specified customer. This operation will only remove the customer from CloudCockpit database and it
    /// won't affect the ones in the providers.
    /// </summary>
    /// <param name="customerId">The customer unique identifier.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> representing the response from the endpoint.</returns>
    Task<HttpResponseMessage> DeleteCustomer(Guid customerId, CancellationToken cancellationToken);
}
