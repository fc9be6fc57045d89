/*
 * The portal's branding: its page title, its image URLs and its theme's primary colour.
 */
namespace BaseRazorClassLibrary.Models;

public class PortalBrandingViewModel
{
    public string PageTitle { get; set; }

    public string CompanyLogoUrl { get; set; }

    public string FaviconUrl { get; set; }

    public string LoginPageFooterImageUrl { get; set; }

    public string ThemePrimaryColor { get; set; }
}
