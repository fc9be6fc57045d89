/*
 * Code-behind for a page in the private layout that takes a single audit log change as an optional
 * parameter, with navigation and localization services injected.
 */
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Spa.Models;

namespace Spa.Pages.AuditLogs;

[Layout(typeof(PrivateLayout))]
public partial class Change
{

    #region Services
    [Inject]
    private NavigationManager navigationManager { get; set; }
    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }
    #endregion

    [Parameter]
    public AuditLogChange? AuditLog { get; set; }

}
