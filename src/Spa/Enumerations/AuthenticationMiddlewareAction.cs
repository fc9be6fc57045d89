/*
 * Names two authentication middleware actions as fixed string values.
 */
namespace Spa.Enumerations
{
    public class AuthenticationMiddlewareAction
    {
        public const string StoreTenantDomainCookie = "store-tenant-domain-cookie";
        public const string RedirectToTenantDomain = "redirect-to-tenant-domain";
    }
}
