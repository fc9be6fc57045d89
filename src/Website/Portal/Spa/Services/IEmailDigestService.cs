/*
 * Declares saving an email digest configuration, which returns the raw HTTP response, and reading
 * one by digest type for an optional reseller.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.ViewModels.EmailDigests;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Spa.Services;

public interface IEmailDigestService
{
    Task<HttpResponseMessage> ConfigureEmailDigest(EmailDigestViewModel emailDigest, CancellationToken cancellationToken);
    Task<EmailDigestViewModel> GetEmailDigest(Guid? resellerId, EmailDigestType digestType, CancellationToken cancellationToken);
}
