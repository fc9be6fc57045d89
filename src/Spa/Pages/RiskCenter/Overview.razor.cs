/*
 * Renders the risk center alerts page by building its render tree by hand: dashboard count tiles,
 * an alerts card with search, three multi-select filters and a paged table, then the confirmation,
 * error and success modals. OnInitializedAsync resolves the role, context IDs and permissions and
 * loads the tile counts before the table replaces the spinner. Search text, filter changes from
 * the static JS-invokable handlers (which reach the page through the static self field) and a
 * confirmed resolution reload the table through its FetchItems; FetchAlerts is the table's
 * OnFetchItems handler. Setting errorResponse or successMessage opens the matching modal.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Exceptions;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Alerts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Globalization;
using System.Net.Http.Json;
using Spa.Pages.RiskCenter.Partials;
using BaseRazorClassLibrary.Constants;

namespace Spa.Pages.RiskCenter;

/// <summary>
/// ComponentWithCancellationToken supplies ComponentCancellationToken, which is passed to every
/// subscriptions and alerts service call on this page; the claims calls take no token.
/// </summary>
[Layout(typeof(PrivateLayout))]
public class Overview: ComponentWithCancellationToken
{
    [Inject]
    private ISubscriptionsService subscriptionsService { get; set; } = null!;

    [Inject]
    private IDashboardService dashboardService { get; set; } = null!;

    [Inject]
    private NavigationManager navigationManager { get; set; } = null!;

    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; } = null!;

    [Inject]
    private IAlertsService alertsService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; } = null!;


    /// <summary>
    /// Starts true so the tiles show their loading state on the first render, before
    /// LoadDashboardTiles runs; LoadDashboardTiles sets it true again and clears it once all its
    /// counts have been attempted.
    /// </summary>
    private bool isLoadingDashboardTiles = true;

    /// <summary>
    /// Filled by the reference capture when the table renders, so it stays null while
    /// isInitializing is true; GetAlertsWithFilterOrSearchAsync, RefreshItems and RequestExport all
    /// dereference it and so require the table to have rendered.
    /// </summary>
    private Table<AlertViewModel>? tableComponent;
    /// <summary>
    /// Built once in OnInitializedAsync; its column order has to match the cell order written by
    /// BuildAlertRow.
    /// </summary>
    private List<TableColumnHeaderModel> tableColumnHeaders = null!;

    /// <summary>
    /// Current page returned by GetAlerts and handed to the table as Items; null until the first
    /// fetch completes.
    /// </summary>
    private PagedCollection<AlertViewModel>? alerts;

    /// <summary>
    /// Last applied search text, null until the first search; it is sent as the search text to both
    /// GetAlerts and the export request.
    /// </summary>
    private string? entityNameSearchValue;

    /// <summary>
    /// Raised for the whole of UpdateAlertResolution; BuildModals shows a PageSpinner while it is
    /// true.
    /// </summary>
    private bool isSubmitting;

    /// <summary>
    /// Disables the export button and is passed to the SearchBox as IsFetchingResults.
    /// </summary>
    private bool isFetching;

    /// <summary>
    /// Also disables the export button, so a second export cannot be confirmed while one is being
    /// requested.
    /// </summary>
    private bool isExporting;

    /// <summary>
    /// While true, BuildCardBody renders a spinner in place of the table.
    /// </summary>
    private bool isInitializing;

    /// <summary>
    /// Filter sets sent with every GetAlerts and export call; the select handlers add and remove
    /// entries. Their starting contents must match the InitialValues lists given to the three
    /// selects in BuildCardBody, or the selects would show a different choice than the query uses.
    /// </summary>
    public HashSet<AlertStatus> filteredStatuses = new()
    {
        AlertStatus.Active,
    };
    public HashSet<AlertPolicy> filteredPolicies = new()
    {
        AlertPolicy.BudgetThreshold,
        AlertPolicy.UnexpectedConsumption,
    };
    public HashSet<AlertSeverity> filteredSeverities = new()
    {
        AlertSeverity.Low,
        AlertSeverity.Medium,
        AlertSeverity.High,
    };

    /// <summary>
    /// Set in OnInitializedAsync to sort by LastDetected, which is one of the two sortable columns.
    /// </summary>
    private SortFilter? defaultSortFilter;

    /// <summary>
    /// A non-null value opens the ErrorModal; the modal's OnClosed sets it back to null.
    /// </summary>
    private ErrorResponseViewModel? errorResponse;

    // Confirm alert resolution.
    private AlertResolution resolution = null!;
    /// <summary>
    /// alertId and resolution hold the pending choice between ConfirmAlertResolution and
    /// UpdateAlertResolution, because the modal's yes action takes no arguments.
    /// </summary>
    private Guid alertId;
    /// <summary>
    /// Captured so ConfirmAlertResolution can open the dialog programmatically.
    /// </summary>
    private ConfirmationModal? confirmationModalComponent;
    /// <summary>
    /// A non-null value opens the SuccessModal; its OnClosed clears it.
    /// </summary>
    private string? successMessage;

    // Dashboard tiles.
    private UserRole? userRole;
    /// <summary>
    /// A null count means not yet loaded, not requested for this role, or its request failed; Tiles
    /// receives the nulls unchanged.
    /// </summary>
    private int? outdatedSubscriptionsCount = null;
    private int? subscriptionsWthoutPECCount = null;
    private int? unresolvedAlertsCount = null;
    private int? lastSevenDaysAlertsCount = null;

    /// <summary>
    /// Set from the Alerts.Create permission; BuildAlertRow shows the Resolve dropdown only when it
    /// is true.
    /// </summary>
    private bool userCanUpdateAlertResolution;
    /// <summary>
    /// Filled from claims by role in OnInitializedAsync: a Reseller gets its own context ID here, a
    /// Customer gets its reseller's ID plus customerId; a CSP leaves both null. resellerId is
    /// passed to the outdated consumption count.
    /// </summary>
    public Guid? resellerId = null;
    public Guid? customerId = null;

    /// <summary>
    /// Static handle on the most recently initialized page, assigned in OnInitializedAsync. The
    /// static JSInvokable filter handlers have no instance, so they change self's filter sets and
    /// refresh self's table through it. It is assigned before the permission check, so it is set
    /// even for users who are then redirected.
    /// </summary>
    private static Overview self = null!;

    /// <summary>
    /// Writes the tiles block, the alerts card and the modals in that order. Sequence numbers are
    /// fixed per call site so the Blazor diff can match frames between renders; each helper keeps
    /// its own block (20s header, 50s to 90s body, 100s filter select, 200s modals), so new frames
    /// should take unused numbers inside the right block.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Dashboard tiles.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-5 mb-xl-10");
        builder.OpenComponent<Tiles>(2);
        // The four counts below are nullable and stay null until LoadDashboardTiles sets them.
        builder.AddComponentParameter(3, "Role", userRole);
        builder.AddComponentParameter(4, "IsLoading", isLoadingDashboardTiles);
        builder.AddComponentParameter(5, "OutdatedSubscriptionConsumptionsCount", outdatedSubscriptionsCount);
        builder.AddComponentParameter(6, "SubscriptionWithoutPECCount", subscriptionsWthoutPECCount);
        builder.AddComponentParameter(7, "LastSevenDaysAlertsCount", lastSevenDaysAlertsCount);
        builder.AddComponentParameter(8, "UnresolvedAlertsCount", unresolvedAlertsCount);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n");

        // Alerts card.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "card mb-5 mb-xl-10");
        // The header and body helpers write into the card div opened above, which is closed only
        // after both return.
        BuildCardHeader(builder);
        builder.AddMarkupContent(12, "\n    ");
        BuildCardBody(builder);
        builder.CloseElement();

        // The modals are rendered on every pass at the top level; each decides from page state
        // whether it is visible.
        BuildModals(builder);
    }

    private void BuildCardHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "card-header border-0 pt-5 mb-2");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "card-title flex-column");
        builder.OpenElement(24, "h3");
        builder.AddAttribute(25, "class", "mb-1");
        builder.AddContent(26, localizer["alerts"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n            ");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "fs-6 fw-normal text-gray-500");
        // The resource text carries an {alertSettingsLink} placeholder that is replaced with the
        // settings path; casting to MarkupString renders the resource's HTML as markup instead of
        // escaped text.
        builder.AddContent(30, (MarkupString)localizer["AlertDescription"].Value.Replace("{alertSettingsLink}", "/Settings/AlertsAndNotifications"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n        ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "card-toolbar");
        builder.OpenComponent<ButtonWithConfirmationDialog>(34);
        builder.AddComponentParameter(35, "ButtonCss", "btn btn-sm btn-light");
        // Disabled while a fetch or an export is in progress.
        builder.AddComponentParameter(36, "ButtonDisabled", isFetching || isExporting);
        builder.AddComponentParameter(37, "ConfirmationMessage", localizer["AreYouSureYouWantToCreateAlertsReport"].Value);
        // RequestExport runs only after the user confirms in the button's dialog.
        builder.AddComponentParameter(38, "ConfirmationYesAction", EventCallback.Factory.Create(this, RequestExport));
        builder.AddComponentParameter(39, "IconType", IconType.Question);
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(41, "<i class=\"ki-duotone ki-exit-up fs-2\"><span class=\"path1\"></span>\n                    <span class=\"path2\"></span></i>\n                ");
            content.AddContent(42, localizer["Export"].Value);
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildCardBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "card-body pt-2");

        // Search and filters.
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "d-flex flex-wrap justify-content-start align-items-center gap-3");

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "col-sm-auto col-12");
        builder.OpenElement(56, "label");
        builder.AddAttribute(57, "class", "form-label");
        builder.AddContent(58, localizer["Search"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(59, "\n                ");
        builder.OpenComponent<SearchBox>(60);
        builder.AddComponentParameter(61, "IsFetchingResults", isFetching);
        builder.AddComponentParameter(62, "MinSearchLength", (int?)3);
        builder.AddComponentParameter(63, "SearchPlaceholder", localizer["SearchByEntityName"].Value);
        // Entered text goes to SearchAlertsAsync, which refetches only when the text differs from
        // the last applied value.
        builder.AddComponentParameter(64, "SearchEventCallback", EventCallback.Factory.Create<string>(this, SearchAlertsAsync));
        builder.AddComponentParameter(65, "InputCssClasses", "form-control form-control-sm w-250px ps-9");
        builder.AddAttribute(66, "IconElement", (RenderFragment)(icon =>
        {
            icon.AddMarkupContent(67, "<span class=\"svg-icon svg-icon-3 position-absolute ms-3 z-index-4\"><svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" width=\"24px\" height=\"24px\" viewBox=\"0 0 24 24\" version=\"1.1\"><g stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><rect x=\"0\" y=\"0\" width=\"24\" height=\"24\"></rect>\n                                    <path d=\"M14.2928932,16.7071068 C13.9023689,16.3165825 13.9023689,15.6834175 14.2928932,15.2928932 C14.6834175,14.9023689 15.3165825,14.9023689 15.7071068,15.2928932 L19.7071068,19.2928932 C20.0976311,19.6834175 20.0976311,20.3165825 19.7071068,20.7071068 C19.3165825,21.0976311 18.6834175,21.0976311 18.2928932,20.7071068 L14.2928932,16.7071068 Z\" fill=\"currentColor\" fill-rule=\"nonzero\" opacity=\"0.3\"></path>\n                                    <path d=\"M11,16 C13.7614237,16 16,13.7614237 16,11 C16,8.23857625 13.7614237,6 11,6 C8.23857625,6 6,8.23857625 6,11 C6,13.7614237 8.23857625,16 11,16 Z M11,18 C7.13400675,18 4,14.8659932 4,11 C4,7.13400675 7.13400675,4 11,4 C14.8659932,4 18,7.13400675 18,11 C18,14.8659932 14.8659932,18 11,18 Z\" fill=\"currentColor\" fill-rule=\"nonzero\"></path></g></svg></span>");
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(68, "\n            ");

        // Each select is wired to this page by method name: the select and unselect names are the
        // static JSInvokable handlers below, given with the "Spa" assembly name, so renaming those
        // methods keeps working through nameof but their signatures must stay as JS calls them.
        BuildFilterSelect(
            builder,
            labelKey: "Status",
            elementId: "selectAlertStatus",
            selectFunctionName: nameof(SelectAlertStatus),
            unselectFunctionName: nameof(UnselectAlertStatus),
            initialValues: new List<string> { AlertStatus.Active.Name },
            placeholderKey: "FilterByStatus",
            options: AlertStatus.List().OrderBy(x => x.Id)
        );
        builder.AddMarkupContent(69, "\n            ");

        BuildFilterSelect(
            builder,
            labelKey: "Policy",
            elementId: "selectAlertPolicy",
            selectFunctionName: nameof(SelectAlertPolicy),
            unselectFunctionName: nameof(UnselectAlertPolicy),
            initialValues: new List<string> { AlertPolicy.BudgetThreshold.Name, AlertPolicy.UnexpectedConsumption.Name },
            placeholderKey: "FilterByPolicy",
            options: AlertPolicy.List().OrderBy(x => x.Id)
        );
        builder.AddMarkupContent(70, "\n            ");

        BuildFilterSelect(
            builder,
            labelKey: "Severity",
            elementId: "selectAlertSeverity",
            selectFunctionName: nameof(SelectAlertSeverity),
            unselectFunctionName: nameof(UnselectAlertSeverity),
            initialValues: new List<string> { AlertSeverity.Low.Name, AlertSeverity.Medium.Name, AlertSeverity.High.Name },
            placeholderKey: "FilterBySeverity",
            options: AlertSeverity.OrderedSeverities()
        );

        builder.CloseElement();

        // Alerts table.
        if (!isInitializing)
        {
            builder.OpenComponent<Table<AlertViewModel>>(80);
            builder.AddComponentParameter(81, "Items", alerts);
            builder.AddComponentParameter(82, "OnFetchItems", EventCallback.Factory.Create<TableRequestArgs>(this, FetchAlerts));
            builder.AddComponentParameter(83, "ColumnHeaders", tableColumnHeaders);
            builder.AddComponentParameter(84, "HeaderCssClasses", "text-start text-gray-600 fw-medium fs-7 gs-0");
            builder.AddComponentParameter(85, "BodyCssClasses", "fs-6 fw-medium text-gray-700");
            // The table is given 25 rows per page; FetchAlerts forwards whatever page size the
            // table's request carries.
            builder.AddComponentParameter(86, "PageSize", 25);
            builder.AddComponentParameter(87, "DefaultSortFilter", defaultSortFilter);
            // Both templates are method groups converted to RenderFragment<AlertViewModel>, so the
            // table calls them once per row with that row's alert.
            builder.AddComponentParameter(88, "RowTemplate", (RenderFragment<AlertViewModel>)BuildAlertRow);
            builder.AddComponentParameter(89, "ExpandedRowTemplate", (RenderFragment<AlertViewModel>)BuildAlertDetails);
            // Every time the table renders, the capture stores the current instance in
            // tableComponent.
            builder.AddComponentReferenceCapture(90, component => tableComponent = (Table<AlertViewModel>)component);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "d-flex justify-content-center p-10");
            builder.OpenComponent<LoadingSpinner>(93);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one labeled multi-select; each option's text is the localized Name of an Enumeration
    /// value, and the element ID ties the label's for attribute to the select. It is called three
    /// times from BuildCardBody with the same sequence numbers, each call sitting at a fixed
    /// position among its siblings.
    /// </summary>
    private void BuildFilterSelect(
        RenderTreeBuilder builder,
        string labelKey,
        string elementId,
        string selectFunctionName,
        string unselectFunctionName,
        List<string> initialValues,
        string placeholderKey,
        IEnumerable<Enumeration> options)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "col-sm-auto col-12");
        builder.OpenElement(102, "label");
        builder.AddAttribute(103, "class", "form-label");
        builder.AddAttribute(104, "for", elementId);
        builder.AddContent(105, localizer[labelKey].Value);
        builder.CloseElement();
        builder.AddMarkupContent(106, "\n                ");
        builder.OpenComponent<InputSelect2Multiple>(107);
        builder.AddComponentParameter(108, "Assembly", "Spa");
        builder.AddComponentParameter(109, "SelectFunctionName", selectFunctionName);
        builder.AddComponentParameter(110, "UnselectFunctionName", unselectFunctionName);
        builder.AddComponentParameter(111, "InitialValues", initialValues);
        builder.AddComponentParameter(112, "InputCssClasses", "form-select form-select-sm");
        builder.AddComponentParameter(113, "id", elementId);
        builder.AddComponentParameter(114, "Placeholder", localizer[placeholderKey].Value);
        builder.AddAttribute(115, "ChildContent", (RenderFragment)(content =>
        {
            foreach (var option in options)
            {
                content.OpenElement(116, "option");
                content.AddAttribute(117, "value", option);
                content.AddContent(118, localizer[option.Name].Value);
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes the seven cells of one alert row in the same order as tableColumnHeaders: policy,
    /// entity name with the entity ID beneath it, status badge, start date, last detected date,
    /// severity badge and resolution.
    /// </summary>
    private RenderFragment BuildAlertRow(AlertViewModel alert) => builder =>
    {
        // Policy.
        builder.OpenElement(0, "td");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "d-flex flex-column justify-content-center");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "text-gray-700 fw-medium fs-6");
        builder.AddContent(5, localizer[alert.Policy.Name].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n                    ");

        // Entity.
        builder.OpenElement(7, "td");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "d-flex flex-column justify-content-center");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "text-gray-800 fw-bold fs-6");
        builder.AddContent(12, alert.EntityName);
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n                            ");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "text-gray-500 fw-semibold fs-base");
        builder.AddContent(16, alert.EntityId);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n                    ");

        // Status.
        builder.OpenElement(18, "td");
        builder.OpenElement(19, "span");
        // The badge colour class comes from MappersToCss, looked up by the alert's status;
        // severity uses the matching severity map below.
        builder.AddAttribute(20, "class", "badge fw-bold " + MappersToCss.AlertStatusMapper[alert.Status]);
        builder.AddContent(21, localizer[alert.Status.Name].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(22, "\n                    ");

        // Start date.
        builder.OpenElement(23, "td");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "d-flex flex-column text-gray-700");
        // The date is formatted with the current culture as abbreviated month, unpadded day and
        // four-digit year, then passed to the localizer as a key; the standard localizer returns
        // the key text when no resource matches, so the formatted date is normally shown as is.
        builder.AddContent(26, localizer[alert.StartDate.ToString("MMM d, yyyy", CultureInfo.CurrentCulture)].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n                    ");

        // Last detected.
        builder.OpenElement(28, "td");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "d-flex flex-column text-gray-700");
        builder.AddContent(31, localizer[alert.LastDetected.ToString("MMM d, yyyy", CultureInfo.CurrentCulture)].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\n                    ");

        // Severity.
        builder.OpenElement(33, "td");
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "badge fw-bold " + MappersToCss.AlertSeverityMapper[alert.Severity]);
        builder.AddContent(36, localizer[alert.Severity.Name].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(37, "\n                    ");

        // Resolution.
        builder.OpenElement(38, "td");
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "d-flex flex-column justify-content-center");

        // Unresolved alerts (resolution None) get a Resolve dropdown when the user may update
        // resolutions, otherwise an empty no-value placeholder; alerts already resolved show the
        // localized resolution name.
        if (alert.Resolution.Equals(AlertResolution.None))
        {
            if (userCanUpdateAlertResolution)
            {
                builder.OpenElement(41, "a");
                builder.AddAttribute(42, "id", "kt_alerts_actions");
                builder.AddAttribute(43, "class", "btn btn-sm btn-primary text-nowrap");
                builder.AddAttribute(44, "data-kt-menu-trigger", "click");
                builder.AddAttribute(45, "data-kt-menu-placement", "bottom-end");
                builder.AddContent(46, localizer["Resolve"].Value);
                builder.AddMarkupContent(47, "\n                                        ");
                builder.AddMarkupContent(48, "<span class=\"svg-icon svg-icon-5 m-0\"><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M11.4343 12.7344L7.25 8.55005C6.83579 8.13583 6.16421 8.13584 5.75 8.55005C5.33579 8.96426 5.33579 9.63583 5.75 10.05L11.2929 15.5929C11.6834 15.9835 12.3166 15.9835 12.7071 15.5929L18.25 10.05C18.6642 9.63584 18.6642 8.96426 18.25 8.55005C17.8358 8.13584 17.1642 8.13584 16.75 8.55005L12.5657 12.7344C12.2533 13.0468 11.7467 13.0468 11.4343 12.7344Z\" fill=\"currentColor\"></path></svg></span>");
                builder.CloseElement();
                builder.AddMarkupContent(49, "\n                                    ");

                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "menu menu-sub menu-sub-dropdown menu-column menu-rounded menu-gray-800 menu-state-bg-light-primary fw-bold w-200px py-3");
                builder.AddAttribute(52, "data-kt-menu", "true");

                // One menu item per possible resolution; the click lambda captures the row's alert
                // and the loop variable, and since each foreach iteration has its own variable in
                // C#, every item carries its own resolution.
                foreach (var possibleResolution in AlertResolution.PossibleResolutions())
                {
                    builder.OpenElement(53, "div");
                    builder.AddAttribute(54, "class", "menu-item px-3");
                    builder.OpenElement(55, "a");
                    // Clicking changes nothing yet: ConfirmAlertResolution only stores the choice
                    // and opens the confirmation modal.
                    builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmAlertResolution(alert.Id, possibleResolution)));
                    builder.AddAttribute(57, "class", "menu-link px-3");
                    builder.AddContent(58, localizer[possibleResolution.Name].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(59, "<div class=\"no-value\"></div>");
            }
        }
        else
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "text-gray-700 fw-medium fs-6");
            builder.AddContent(62, localizer[alert.Resolution.Name].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// The expanded row passes the raw trigger data together with the policy, so ExpandAlertDetails
    /// can lay out the data per policy.
    /// </summary>
    private RenderFragment BuildAlertDetails(AlertViewModel alert) => builder =>
    {
        builder.OpenComponent<ExpandAlertDetails>(0);
        builder.AddComponentParameter(1, "AlertTriggerData", alert.AlertTriggerData);
        builder.AddComponentParameter(2, "Policy", alert.Policy);
        builder.CloseComponent();
    };

    private void BuildModals(RenderTreeBuilder builder)
    {
        // The full-page spinner is shown only while UpdateAlertResolution is running.
        if (isSubmitting)
        {
            builder.OpenComponent<PageSpinner>(200);
            builder.CloseComponent();
        }

        // Confirm alert resolution.
        builder.OpenComponent<ConfirmationModal>(201);
        builder.AddComponentParameter(202, "IconType", IconType.Question);
        builder.AddComponentParameter(203, "ConfirmationYesMessage", localizer["Submit"].Value);
        builder.AddComponentParameter(204, "ConfirmationNoMessage", localizer["Cancel"].Value);
        // The yes action takes no arguments, so UpdateAlertResolution works from the alertId and
        // resolution stored by ConfirmAlertResolution.
        builder.AddComponentParameter(205, "ConfirmationYesAction", EventCallback.Factory.Create(this, UpdateAlertResolution));
        builder.AddComponentParameter(206, "AdditionalClasses", "w-550px");
        builder.AddAttribute(207, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(208, "h4");
            content.AddContent(209, localizer["ResolveAlert"].Value);
            content.CloseElement();
            content.AddMarkupContent(210, "\n    ");
            content.OpenElement(211, "div");
            content.AddAttribute(212, "class", "text-muted fs-6 mt-5");
            // Built at render time from the current resolution field, replacing {resolutionName}
            // with the resolution's localized name, and rendered as markup.
            content.AddContent(213, (MarkupString)localizer["ConfirmResolveAlertMessage"].Value.Replace("{resolutionName}", localizer[resolution.Name].Value));
            content.CloseElement();
        }));
        builder.AddComponentReferenceCapture(214, component => confirmationModalComponent = (ConfirmationModal)component);
        builder.CloseComponent();
        builder.AddMarkupContent(215, "\n\n");

        // Error modal.
        builder.OpenComponent<ErrorModal>(216);
        // Shown whenever errorResponse is set; OnClosed clears it, and because the callback
        // targets this page, the page re-renders and the modal hides.
        builder.AddComponentParameter(217, "Show", errorResponse != null);
        builder.AddComponentParameter(218, "CorrelationId", errorResponse?.CorrelationId);
        builder.AddComponentParameter(219, "OnClosed", EventCallback.Factory.Create(this, () => errorResponse = null));
        // Prefers the localized description set on this page and falls back to the server's
        // Description when none was set.
        builder.AddComponentParameter(220, "Message", errorResponse?.LocalizedDescription ?? errorResponse?.Description);
        builder.CloseComponent();
        builder.AddMarkupContent(221, "\n\n");

        // Success modal.
        builder.OpenComponent<SuccessModal>(222);
        // Same show-and-clear pattern as the error modal, keyed on successMessage.
        builder.AddComponentParameter(223, "Show", successMessage != null);
        builder.AddComponentParameter(224, "Message", successMessage);
        builder.AddComponentParameter(225, "OnClosed", EventCallback.Factory.Create(this, () => successMessage = null));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs setup in a fixed order: role and context IDs first, because LoadDashboardTiles branches
    /// on userRole and passes resellerId; then the static self handle, the default sort and the
    /// column headers; then the permission gate; then the tiles. Example: a Customer gets
    /// customerId and resellerId from claims, passes the Alerts.View check, sees Resolve buttons
    /// only with Alerts.Create, and skips both subscription tiles.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Keeps the table unrendered until initialization reaches its end.
        isInitializing = true;

        // The role name from the claims is mapped to a UserRole, which is then compared against
        // the Reseller and Customer values.
        userRole = UserRole.FromName(await claimsTokenService.GetUserRole());

        if (userRole.Equals(UserRole.Reseller))
        {
            resellerId = await claimsTokenService.GetUserContextId();
        }

        if (userRole.Equals(UserRole.Customer))
        {
            customerId = await claimsTokenService.GetUserContextId();
            resellerId = await claimsTokenService.GetUserContextResellerId();
        }

        self = this;

        defaultSortFilter = SortFilter.CreateNew("LastDetected");
        tableColumnHeaders = GetTableColumnHeaderModels();

        var permissions = await claimsTokenService.GetPermissions();

        // Without Alerts.View the user is sent to /Forbidden and the method returns early:
        // isInitializing stays true, so the table is never rendered and no tile counts are
        // requested.
        if (!permissions.Contains("Alerts.View"))
        {
            navigationManager.NavigateTo("/Forbidden");
            return;
        }

        // Alerts.Create is the permission that enables resolving alerts from the table.
        userCanUpdateAlertResolution = permissions.Contains("Alerts.Create");

        // Tiles load before isInitializing is cleared, so the table appears only after every tile
        // request has finished or failed.
        await LoadDashboardTiles();

        isInitializing = false;
    }

    /// <summary>
    /// Seven columns matching the cells of BuildAlertRow; only StartDate and LastDetected are
    /// sortable, and LastDetected is the field named by the default sort. The LastDetected column
    /// is labeled with the LastObserved resource.
    /// </summary>
    private List<TableColumnHeaderModel> GetTableColumnHeaderModels()
    {
        return new()
        {
            TableColumnHeaderModel.CreateNew(
                name: localizer["Policy"],
                fieldName: "Policy",
                widthCss: "min-w-175px"
            ),
            TableColumnHeaderModel.CreateNew(
                name: localizer["Entity"],
                fieldName: "Entity",
                widthCss: "min-w-300px",
                includeInfoIcon: true,
                infoText: localizer["EntityInfo"]
            ),
            TableColumnHeaderModel.CreateNew(
                name: localizer["Status"],
                fieldName: "Status",
                widthCss: "min-w-75px"
            ),
            TableColumnHeaderModel.CreateNew(
                name: localizer["StartDate"],
                fieldName: "StartDate",
                widthCss: "min-w-100px",
                isSortable: true
            ),
            TableColumnHeaderModel.CreateNew(
                name: localizer["LastObserved"],
                fieldName: "LastDetected",
                widthCss: "min-w-100px",
                isSortable: true
            ),
            TableColumnHeaderModel.CreateNew(
                name: localizer["Severity"],
                fieldName: "Severity",
                widthCss: "min-w-50px"
            ),
            TableColumnHeaderModel.CreateNew(
                name: localizer["Resolution"],
                fieldName: "Resolution",
                widthCss: "min-w-75px"
            ),
        };
    }

    /// <summary>
    /// OnFetchItems handler given to the table: it sends the current search text and all three
    /// filter sets together with the table's page number, page size and sort, and stores the result
    /// in alerts for the next render. A null request is ignored and leaves alerts unchanged.
    /// </summary>
    private async Task FetchAlerts(TableRequestArgs tableRequestArgs)
    {
        if (tableRequestArgs != null)
        {
            isFetching = true;

            alerts = await alertsService.GetAlerts(
                searchText: entityNameSearchValue,
                filteredSeverities: filteredSeverities,
                filteredStatus: filteredStatuses,
                filteredPolicies: filteredPolicies,
                currentPage: tableRequestArgs.PageNumber,
                itemsPerPage: tableRequestArgs.PageSize,
                tableRequestArgs.SortFilter,
                ComponentCancellationToken
            );

            isFetching = false;
        }
    }

    private async Task SearchAlertsAsync(string entityName)
    {
        // Refetches only when the text changed. Example: a first search for "abc" stores it and
        // reloads; searching "abc" again does nothing; a later "" reloads again because it differs
        // from "abc".
        if (entityNameSearchValue == null || !entityNameSearchValue.Equals(entityName))
        {
            entityNameSearchValue = entityName;
            await GetAlertsWithFilterOrSearchAsync();
        }
    }

    /// <summary>
    /// Reloads the table through its FetchItems with isFetching raised for the duration, then
    /// re-renders so the new rows and the cleared flag are shown.
    /// </summary>
    private async Task GetAlertsWithFilterOrSearchAsync()
    {
        isFetching = true;

        await tableComponent!.FetchItems();

        isFetching = false;

        StateHasChanged();
    }

    /// <summary>
    /// Stores the pending alert and resolution, then opens the modal; the modal body reads
    /// resolution when it renders, and its yes action reads both. Choosing another resolution
    /// before confirming overwrites the stored pair.
    /// </summary>
    private void ConfirmAlertResolution(Guid alertId, AlertResolution resolution)
    {
        this.alertId = alertId;
        this.resolution = resolution;

        confirmationModalComponent!.OpenDialog();
    }

    /// <summary>
    /// Sends the stored resolution. On success it reloads the table first and then sets the success
    /// message, which shows on the render that follows the handler. A failure status reads the body
    /// as an error response (an empty one if the body is null) and sets the localized error text;
    /// any thrown exception gives the same text without a correlation ID.
    /// </summary>
    private async Task UpdateAlertResolution()
    {
        isSubmitting = true;

        try
        {
            var response = await alertsService.UpdateAlertResolution(alertId, resolution, ComponentCancellationToken);

            if (response.IsSuccessStatusCode)
            {
                await GetAlertsWithFilterOrSearchAsync();

                successMessage = localizer["AlertResolutionUpdatedSuccessfully"];
            }
            else
            {
                // A body that is not valid JSON makes ReadFromJsonAsync throw, which lands in the
                // catch below with the generic error.
                errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponseViewModel>() ?? new ErrorResponseViewModel();
                errorResponse.LocalizedDescription = localizer["ErrorUpdatingAlertResolution"];
            }
        }
        catch (Exception)
        {
            errorResponse = new ErrorResponseViewModel
            {
                LocalizedDescription = localizer["ErrorUpdatingAlertResolution"],
            };
        }
        finally
        {
            // Clearing in finally hides the spinner in every outcome, including the exception
            // path.
            isSubmitting = false;
        }
    }

    /// <summary>
    /// Asks the alerts service to create an export from the same search text, table sort and filter
    /// sets as the table, so the report uses the same criteria. An ApiErrorException supplies the
    /// server's error response as is; any other exception yields a generic localized message. The
    /// two catches cover every exception, so isExporting is always reset.
    /// </summary>
    public async Task RequestExport()
    {
        isExporting = true;

        try
        {
            await alertsService.RequestAlertExport(
                entityNameSearchValue,
                tableComponent!.TableRequestArgs.SortFilter,
                filteredSeverities,
                filteredStatuses,
                filteredPolicies,
                ComponentCancellationToken
            );

            successMessage = localizer["CreateAlertsReportSuccess"];
        }
        catch (ApiErrorException ex)
        {
            errorResponse = ex.ErrorResponse;
        }
        catch (Exception)
        {
            errorResponse = new ErrorResponseViewModel
            {
                LocalizedDescription = localizer["ErrorExportingAlerts"],
            };
        }

        isExporting = false;
    }

    // JSInvokable methods.

    /// <summary>
    /// Used when selecting an alert status to filter by.
    /// </summary>
    /// <param name="status">The alert status name.</param>
    [JSInvokable]
    public static async Task SelectAlertStatus(string status)
    {
        // Static because JS invokes it by assembly and method name without an instance; the work
        // is done against the status set of the page held in self.
        await SelectEntity(status, self.filteredStatuses, AlertStatus.FromName);
    }

    /// <summary>
    /// Used when deselecting an alert status to filter by.
    /// </summary>
    /// <param name="status">The alert status name.</param>
    [JSInvokable]
    public static async Task UnselectAlertStatus(string status)
    {
        await UnselectEntity(status, self.filteredStatuses, AlertStatus.FromName);
    }

    /// <summary>
    /// Used when selecting an alert severity to filter by.
    /// </summary>
    /// <param name="severity">The alert severity name.</param>
    [JSInvokable]
    public static async Task SelectAlertSeverity(string severity)
    {
        await SelectEntity(severity, self.filteredSeverities, AlertSeverity.FromName);
    }

    /// <summary>
    /// Used when deselecting an alert severity to filter by.
    /// </summary>
    /// <param name="severity">The alert severity name.</param>
    [JSInvokable]
    public static async Task UnselectAlertSeverity(string severity)
    {
        await UnselectEntity(severity, self.filteredSeverities, AlertSeverity.FromName);
    }

    /// <summary>
    /// Used when selecting the alert policy to filter by.
    /// </summary>
    /// <param name="policy">The alert policy name.</param>
    [JSInvokable]
    public static async Task SelectAlertPolicy(string policy)
    {
        await SelectEntity(policy, self.filteredPolicies, AlertPolicy.FromName);
    }

    /// <summary>
    /// Used when deselecting the alert policy to filter by.
    /// </summary>
    /// <param name="policy">The alert policy name.</param>
    [JSInvokable]
    public static async Task UnselectAlertPolicy(string policy)
    {
        await UnselectEntity(policy, self.filteredPolicies, AlertPolicy.FromName);
    }

    /// <summary>
    /// Turns the name into a value with the given FromName function and adds it only if absent,
    /// refreshing self's table once per real change. Example: with filteredStatuses holding Active,
    /// selecting Active again adds nothing and skips the fetch, while selecting another status adds
    /// it and reloads.
    /// </summary>
    private static async Task SelectEntity<T>(string entityName, HashSet<T> filteredEntities, Func<string, T> fromNameFunc)
        where T : class
    {
        var entity = fromNameFunc(entityName);

        if (!filteredEntities.Contains(entity))
        {
            filteredEntities.Add(entity);

            await self.RefreshItems();
        }
    }

    /// <summary>
    /// Mirror of SelectEntity: removes the value and refreshes only if it was present. Removing the
    /// last entry leaves the set empty, and the next fetch sends that empty set to GetAlerts as is.
    /// </summary>
    private static async Task UnselectEntity<T>(string entityName, HashSet<T> filteredEntities, Func<string, T> fromNameFunc)
        where T : class
    {
        var entity = fromNameFunc(entityName);

        if (filteredEntities.Contains(entity))
        {
            filteredEntities.Remove(entity);

            await self.RefreshItems();
        }
    }

    /// <summary>
    /// Unlike GetAlertsWithFilterOrSearchAsync, this neither raises isFetching nor calls
    /// StateHasChanged.
    /// </summary>
    private async Task RefreshItems()
    {
        await tableComponent!.FetchItems();
    }

    /// <summary>
    /// Requests up to four counts one after another; CSP and Reseller users also get the two
    /// subscription counts, other roles only the two alert counts. Each request has its own empty
    /// catch, so a failure leaves only that count null while the rest still load. After all the
    /// attempts it clears the loading flag and re-renders so Tiles receives the results.
    /// </summary>
    private async Task LoadDashboardTiles()
    {
        isLoadingDashboardTiles = true;

        if (userRole.Equals(UserRole.CSP) || userRole.Equals(UserRole.Reseller))
        {
            // Outdated subscriptions consumption count.
            try
            {
                // resellerId is null for CSP users and holds the user's own context ID for
                // resellers.
                outdatedSubscriptionsCount = await subscriptionsService.GetOutdatedSubscriptionConsumptionsCount(resellerId, ComponentCancellationToken);
            }
            catch (Exception) {}

            // Subscriptions without PEC count.
            try
            {
                subscriptionsWthoutPECCount = await subscriptionsService.GetSubscriptionsWithoutPECCount(ComponentCancellationToken);
            }
            catch (Exception) {}
        }

        // Unresolved alerts count.
        try
        {
            unresolvedAlertsCount = await alertsService.GetUnresolvedAlertsCount(ComponentCancellationToken);
        }
        catch (Exception) {}

        // Usage alerts from last seven days count.
        try
        {
            lastSevenDaysAlertsCount = await alertsService.GetLastSevenDaysAlertsCount(ComponentCancellationToken);
        }
        catch (Exception) {}

        isLoadingDashboardTiles = false;

        StateHasChanged();
    }
}
