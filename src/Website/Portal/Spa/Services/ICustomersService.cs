/*
 * Declares the customer operations the SPA calls: listing, creating, reading, updating and
 * deleting customers, validating addresses, and managing each customer's links to provider
 * instances. Those links cover import, sync, margins, subscriptions and direct relationships.
 * Every call that changes data returns the raw HTTP response, leaving status handling to the
 * caller, while reads return view models, booleans or paged collections. Reseller scope is passed
 * as a nullable Guid in some methods and as a string in others.
 */
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Spa.ViewModels.Providers;
using BaseRazorClassLibrary.ViewModels;

namespace Spa.Services;

public interface ICustomersService
{
    /// <summary>
    /// resellerId is optional and so must follow the cancellation token; leaving it out passes
    /// null.
    /// </summary>
    Task<PagedCollection<CustomerViewModel>> GetCustomers(int pageNumber, string searchValue,
        string searchField, int pageSize, SortFilter sortFilter, CancellationToken cancellationToken, Guid? resellerId = null);
    Task<HttpResponseMessage> CreateCustomer(CustomerViewModel customer, CancellationToken cancellationToken);
    /// <summary>
    /// The result is nullable, so callers must handle a null customer.
    /// </summary>
    Task<CustomerViewModel?> GetCustomerById(Guid customerId, Guid? resellerId, CancellationToken cancellationToken);
    Task<bool> ValidateAddress(string tenantId, string addressLine1, string addressLine2, string city, string state,
        string zipCode, string country, CancellationToken cancellationToken);
    Task<HttpResponseMessage> UpdateCustomerInternalIdentifier(Guid id, string internalIdentifier, string resellerId,
        CancellationToken cancellationToken);
    /// <summary>
    /// The flag chooses whether failed provider customers are retried from the company info.
    /// </summary>
    Task<HttpResponseMessage> UpdateAccountInfo(CustomerViewModel customer, bool retryFailedProviderCustomersFromCompanyInfo, CancellationToken cancellationToken);
    Task<HttpResponseMessage> SyncProviderCustomer(Guid customerId, Guid providerInstanceId, string ResellerId, CancellationToken cancellationToken);
    Task<HttpResponseMessage> UpdateMargins(ProviderCustomerViewModel providerCustomer, Guid customerId, string resellerId, CancellationToken cancellationToken);
    /// <summary>
    /// Paging here carries a continuation token and a seek operation alongside page number and
    /// size, and the customer and reseller ids are strings.
    /// </summary>
    Task<PagedCollection<CustomerListItemViewModel>> GetProviderInstanceCustomers(Guid providerInstanceId, int pageNumber, int pageSize, string searchField, string searchValue, string continuationToken, string seekOperation, string resellerId, CancellationToken cancellationToken);
    Task<HttpResponseMessage> ImportProviderInstanceCustomer(Guid providerInstanceId, string customerId, string resellerId, CancellationToken cancellationToken);
    Task<IEnumerable<ProviderSubscriptionViewModel>> GetCustomerProviderInstanceSubscriptions(Guid providerInstanceId, string customerId, string resellerId, CancellationToken cancellationToken);
    Task<HttpResponseMessage> AddProviderInstance(ProviderCustomerViewModel providerCustomer, Guid customerId, Guid? resellerId, CancellationToken cancellationToken);
    Task<HttpResponseMessage> RetryProviderCustomerCreation(Guid customerId, Guid providerInstanceId, CancellationToken cancellationToken);
    Task<IEnumerable<ProviderInstanceViewModel>> GetCustomerCreatableProvidersInstances(Guid customerId, string resellerId, CancellationToken cancellationToken);
    Task<HttpResponseMessage> AddDirectRelationship(ProviderCustomerViewModel providerCustomer, Guid customerId, CancellationToken cancellationToken);
    Task<bool> HasDirectRelationship(Guid customerId, Guid providerInstanceId, CancellationToken cancellationToken);
    Task<HttpResponseMessage> DeleteCustomer(Guid customerId, CancellationToken cancellationToken);
}
