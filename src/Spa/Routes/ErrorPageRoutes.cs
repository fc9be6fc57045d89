/*
 * Holds the relative route paths of the not-found, forbidden and service-error pages.
 */
namespace Spa.Routes
{
    public static class ErrorPageRoutes
    {
        public const string NotFoundPage = "/PageNotFound";
        public const string ForbiddenPage = "/Forbidden";
        public const string ServiceErrorPage = "/ServiceError";
    }
}
