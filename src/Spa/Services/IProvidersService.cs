/*
 * Declares how the SPA reads provider data: available providers and provider instances, fetched
 * all at once, by page, by id, by legacy license offer support, or filtered by a user role and
 * reseller instance ids. Every call takes a cancellation token.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Providers;
using Spa.ViewModels.Providers;

namespace Spa.Services;

public interface IProvidersService
{
    Task<List<ProviderViewModel>> GetAvailableProviders(CancellationToken cancellationToken);

    Task<IEnumerable<ProviderInstanceViewModel>> GetAllProviderInstances(CancellationToken cancellationToken);

    Task<PagedCollection<ProviderInstanceViewModel>> GetProviderInstances(int pageNumber, int pageSize, CancellationToken cancellationToken);

    Task<IEnumerable<ProviderInstanceViewModel>> GetAllInstancesThatSupportLicenseLegacyOfferType(CancellationToken cancellationToken);

    Task<ProviderInstanceViewModel> GetProviderInstanceById(Guid providerInstanceId, CancellationToken cancellationToken);

    Task<IEnumerable<ProviderInstanceViewModel>> GetProviderInstancesByContext(UserRole userRole,
        IEnumerable<Guid> resellerProviderInstanceIds, CancellationToken cancellationToken);
}
