using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.ViewModels.EmailDigests;

namespace Spa.Services;

/// <summary>
/// Defines the operations related with the email digest.
/// </summary>
public interface IEmailDigestService
{
    /// <summary>
    /// Configures a new email digest.
    /// </summary>
    /// <param name="emailDigest">The email digest configuration to create.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> from executing the http request with the corresponding body in case anything went wrong.</returns>
    Task<HttpResponseMessage> ConfigureEmailDigest(EmailDigestViewModel emailDigest, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the email digest for the specified reseller if any.
    /// </summary>
    /// <param name="resellerId">The reseller unique identifier.</param>
    /// <param name="digestType">The digest type.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="EmailDigestViewModel"/> containing the email digest configured for the reseller. If no configurations were set yet it will return <c>null</c>.</returns>
    Task<EmailDigestViewModel?> GetEmailDigest(Guid? resellerId, EmailDigestType digestType,
        CancellationToken cancellationToken);
}
