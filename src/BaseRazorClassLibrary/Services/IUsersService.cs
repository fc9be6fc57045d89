using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Users;

namespace BaseRazorClassLibrary.Services;

public interface IUsersService
{
    /// <summary>
    /// Gets a page of the users of the signed-in context (or of a reseller), searched by name or email and
    /// optionally only those in one of <paramref name="groups"/>.
    /// </summary>
    Task<PagedCollection<UserViewModel>> GetUsers(int pageNumber, int pageSize, string searchValue, SortFilter sortFilter,
        IList<GroupViewModel> groups, Guid? resellerId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the groups a user (or an API access) can be put in.
    /// </summary>
    Task<IList<GroupViewModel>> GetGroups(CancellationToken cancellationToken);

    /// <summary>
    /// Creates a user in the context of a reseller or a customer (the signed-in context when both are null).
    /// </summary>
    Task<HttpResponseMessage> CreateUser(UserViewModel user, Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);

    /// <summary>
    /// Updates a user's name and groups.
    /// </summary>
    Task<HttpResponseMessage> UpdateUser(UserViewModel user, CancellationToken cancellationToken);

    Task<HttpResponseMessage> DeleteUser(Guid userId, CancellationToken cancellationToken);
}
