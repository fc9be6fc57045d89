/*
 * Defines string constants for four branding items: page title, company logo, favicon and login
 * page footer image, each equal to its own name.
 */
namespace Spa.Constants
{
    public static class PortalBrandingConstants
    {
        public const string PageTitle = "PageTitle";
        public const string CompanyLogo = "CompanyLogo";
        public const string Favicon = "Favicon";
        public const string LoginPageFooterImage = "LoginPageFooterImage";
    }
}
