/*
 * Declares API access management for a reseller or customer scope given by nullable ids. It can
 * enable or update access for a list of groups, read the current access, disable it, or generate a
 * new client secret. Each change returns the raw HTTP response for the caller to inspect.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BaseRazorClassLibrary.ViewModels.Users;

namespace Spa.Services;

public interface IApiAccessesService
{
    Task<HttpResponseMessage> EnableApiAccess(IList<GroupViewModel> groups, Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);
    Task<ApiAccessViewModel> GetApiAccess(Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);
    Task<HttpResponseMessage> DisableApiAccess(Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);
    Task<HttpResponseMessage> GenerateNewClientSecret(Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);
    Task<HttpResponseMessage> UpdateApiAccess(IList<GroupViewModel> groups, Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);
}
