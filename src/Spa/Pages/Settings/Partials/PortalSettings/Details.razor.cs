/*
 * Blazor page at /Settings/PortalSettings that loads the user's permissions and role from the
 * claims token on initialization and, for resellers, the reseller's custom domain. Both edit
 * checks need the PortalBranding.Manage permission; resellers must also be on their own custom
 * domain.
 */
#region

using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Services;

using Microsoft.AspNetCore.Components;

#endregion

namespace Spa.Pages.Settings.Partials.PortalSettings;

[Route("/Settings/PortalSettings")]
[Layout(typeof(Settings))]
public partial class Details : ComponentBase
{
	[Inject]
	private IResellersService resellersService { get; set; }

	[Inject]
	private IClaimsTokenService claimsTokenService { get; set; }

	[Inject]
	private NavigationManager navigationManager { get; set; }

	private HashSet<string> permissions = new();

	private string role;
	private string customDomain;

	protected override async Task OnInitializedAsync()
	{
		permissions = await claimsTokenService.GetPermissions();
		role = await claimsTokenService.GetUserRole();
		customDomain = null;

		if (role.Equals(UserRole.Reseller.Name))
			customDomain = await GetResellerCustomDomain();
	}

	/// <summary>
	/// Besides resellers on their domain, only the CSP role qualifies.
	/// </summary>
	private bool CanEditCarousels( string customDomain)
	{
		var canEdit = permissions.Contains("PortalBranding.Manage");

		if (canEdit)
		{
			if (role.Equals(UserRole.Reseller.Name))
			{
				var uri = new Uri(navigationManager.BaseUri);
				canEdit = customDomain != null && customDomain.Equals(uri.Authority);
			}
			else
				canEdit = role.Equals(UserRole.CSP.Name);
		}

		return canEdit;
	}
	
	/// <summary>
	/// Unlike CanEditCarousels, any non-reseller role with the permission passes.
	/// </summary>
	private bool CanEditPortalBranding(string customDomain)
	{
		var canEdit = permissions.Contains("PortalBranding.Manage");

		if (canEdit && role.Equals(UserRole.Reseller.Name))
		{
			var uri = new Uri(navigationManager.BaseUri);
			canEdit = canEdit && customDomain != null && customDomain.Equals(uri.Authority);
		}

		return canEdit;
	}

	private async Task<string> GetResellerCustomDomain()
	{
		string? customDomain = null;

		// Without either permission the domain stays null, so reseller edit checks fail.
		if (permissions.Contains("PortalBranding.Manage") || permissions.Contains("TermsConditions.Manage"))
		{
			// The user context id serves as the reseller id.
			var resellerId = await claimsTokenService.GetUserContextId();
			var reseller = await resellersService.GetResellerById(resellerId.Value, CancellationToken.None);
			customDomain = reseller.CustomDomain?.CustomDomain;
		}

		return customDomain;
	}
}
