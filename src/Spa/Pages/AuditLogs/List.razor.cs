/*
 * Renders the audit-log page: a filter form (date range, operations, status, reseller, customer)
 * above a paged table whose rows can be expanded. The filters live in one static AuditLogFilters
 * object. Blazor inputs write status, reseller and customer into it, and the static [JSInvokable]
 * methods write the date range and the selected operations. Initialization resolves the user role,
 * drops the Reseller column for non-CSP users, checks the AuditLogs.View permission and loads the
 * operation names. The table then calls FetchAuditLogs with paging, which sends the current
 * filters to the service. Apply and Reset reload from page 1, and Dispose replaces the shared
 * filters.
 */
using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Extensions;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.AuditLogs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Spa.Services;
using Spa.ViewModels.AuditLogs;
using System.Globalization;
using System.Linq.Expressions;

namespace Spa.Pages.AuditLogs
{
    /// <summary>
    /// The page is reached at /AuditLogs inside the private layout. It inherits
    /// ComponentWithCancellationToken, so every service call passes ComponentCancellationToken.
    /// </summary>
    [Layout(typeof(PrivateLayout)), Route("/AuditLogs")]
    public class List : ComponentWithCancellationToken, IDisposable
    {
        [Inject]
        private IJSRuntime jsRuntime {  get; set; }
        [Inject]
        private IDateTimeService dateTimeService { get; set; }
        [Inject]
        private IAuditLogsService auditLogsService { get; set; }
        [Inject]
        private IClaimsTokenService claimsTokenService { get; set; }
        [Inject]
        private NavigationManager navigationManager { get; set; }
        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; }

        private Table<AuditLogViewModel> tableComponent;
        /// <summary>
        /// This field is static so that SetRange, AddSelectedValue and RemoveSelectedValue can
        /// reach it without an instance. It is shared by every instance of the page and keeps its
        /// values until ResetFilters or Dispose replaces it.
        /// </summary>
        private static AuditLogFilters filters = new AuditLogFilters();
        /// <summary>
        /// This stays null until the table first asks for a page through FetchAuditLogs. It is then
        /// replaced as a whole on each fetch.
        /// </summary>
        private PagedCollection<AuditLogViewModel>? auditLogs = null;
        private List<TableColumnHeaderModel> tableColumnHeaders;
        /// <summary>
        /// While this is true, BuildRenderTree draws only the subheader and a spinner.
        /// </summary>
        private bool isInitializing = false;
        /// <summary>
        /// While a page request is in flight, this disables every filter input and both buttons, so
        /// the filters cannot change mid-request.
        /// </summary>
        private bool isFetching = false;
        private HashSet<string>? permissions;
        private UserRole userRole;
        /// <summary>
        /// Created over the filters object in OnInitialized. It gives the InputSelect and InputText
        /// components the context their Value/ValueChanged/ValueExpression bindings need.
        /// </summary>
        private EditContext editContext;

        /// <summary>
        /// Sequence numbers are fixed literals per call site, so Blazor's diff can match the same
        /// element across renders. Inside loops the same numbers repeat for each item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Subheader>(0);
            builder.AddComponentParameter(1, "Title", localizer["AuditLogs"].Value);
            builder.AddComponentParameter(2, "BreadCrumb", (RenderFragment)(breadCrumbBuilder =>
            {
                breadCrumbBuilder.OpenElement(3, "ul");
                breadCrumbBuilder.AddAttribute(4, "class", "breadcrumb breadcrumb-custom fw-bold fs-7 my-1");
                breadCrumbBuilder.OpenElement(5, "li");
                breadCrumbBuilder.AddAttribute(6, "class", "breadcrumb-item text-muted");
                breadCrumbBuilder.AddContent(7, localizer["Administration"].Value);
                breadCrumbBuilder.CloseElement();
                breadCrumbBuilder.AddMarkupContent(8, "\n            ");
                breadCrumbBuilder.OpenElement(9, "li");
                breadCrumbBuilder.AddAttribute(10, "class", "breadcrumb-item text-dark");
                breadCrumbBuilder.AddContent(11, localizer["AuditLogs"].Value);
                breadCrumbBuilder.CloseElement();
                breadCrumbBuilder.CloseElement();
            }));
            builder.CloseComponent();

            // The form and table are not built until OnInitializedAsync has settled the role, the
            // column headers and the operation list; the early return skips them.
            if (isInitializing)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "grid-center");
                builder.OpenComponent<LoadingSpinner>(14);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "d-flex");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "id", "kt_app_content_container");
            builder.AddAttribute(19, "class", "app-container container-xxl");

            builder.OpenComponent<EditForm>(20);
            builder.AddComponentParameter(21, "EditContext", editContext);
            builder.AddComponentParameter(22, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenElement(23, "div");
                formBuilder.AddAttribute(24, "class", "card mb-7");
                formBuilder.OpenElement(25, "div");
                formBuilder.AddAttribute(26, "class", "card-body");
                formBuilder.OpenElement(27, "div");
                formBuilder.AddAttribute(28, "class", "row g-6 mb-6");

                formBuilder.OpenElement(29, "div");
                formBuilder.AddAttribute(30, "class", "col-md-3");
                formBuilder.OpenElement(31, "label");
                formBuilder.AddAttribute(32, "class", "fs-7 form-label fw-bolder text-dark");
                formBuilder.AddContent(33, localizer["DateRange"].Value);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(34, "\n                                ");
                formBuilder.OpenElement(35, "div");
                formBuilder.AddAttribute(36, "class", "input-group input-group-sm");
                formBuilder.OpenElement(37, "input");
                // This input has no Blazor binding. Its date range reaches the filters only
                // through the static SetRange method, which JavaScript can invoke.
                formBuilder.AddAttribute(38, "disabled", isFetching);
                formBuilder.AddAttribute(39, "class", "form-control");
                formBuilder.AddAttribute(40, "placeholder", localizer["PickDateRange"].Value);
                formBuilder.AddAttribute(41, "id", "kt_daterangepicker_4");
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(42, "\n                                    ");
                formBuilder.AddMarkupContent(43, "<span class=\"input-group-text\"><span class=\"svg-icon svg-icon-muted icon-size-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 21\"><path opacity=\"0.3\" d=\"M19 3.40002C18.4 3.40002 18 3.80002 18 4.40002V8.40002H14V4.40002C14 3.80002 13.6 3.40002 13 3.40002C12.4 3.40002 12 3.80002 12 4.40002V8.40002H8V4.40002C8 3.80002 7.6 3.40002 7 3.40002C6.4 3.40002 6 3.80002 6 4.40002V8.40002H2V4.40002C2 3.80002 1.6 3.40002 1 3.40002C0.4 3.40002 0 3.80002 0 4.40002V19.4C0 20 0.4 20.4 1 20.4H19C19.6 20.4 20 20 20 19.4V4.40002C20 3.80002 19.6 3.40002 19 3.40002ZM18 10.4V13.4H14V10.4H18ZM12 10.4V13.4H8V10.4H12ZM12 15.4V18.4H8V15.4H12ZM6 10.4V13.4H2V10.4H6ZM2 15.4H6V18.4H2V15.4ZM14 18.4V15.4H18V18.4H14Z\" fill=\"currentColor\"></path>\n                                                <path d=\"M19 0.400024H1C0.4 0.400024 0 0.800024 0 1.40002V4.40002C0 5.00002 0.4 5.40002 1 5.40002H19C19.6 5.40002 20 5.00002 20 4.40002V1.40002C20 0.800024 19.6 0.400024 19 0.400024Z\" fill=\"currentColor\"></path></svg></span></span>");
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(44, "\n                            ");

                formBuilder.OpenElement(45, "div");
                formBuilder.AddAttribute(46, "class", "col-md-6");
                formBuilder.AddAttribute(47, "id", "kt_select2_multiple");
                formBuilder.OpenElement(48, "label");
                formBuilder.AddAttribute(49, "class", "fs-7 form-label fw-bolder text-dark");
                formBuilder.AddContent(50, localizer["Operation"].Value);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(51, "\n                                ");
                // This multi-select is not bound either. Selected operations reach
                // filters.FilteredOperations only through AddSelectedValue and
                // RemoveSelectedValue.
                formBuilder.OpenElement(52, "select");
                formBuilder.AddAttribute(53, "disabled", isFetching);
                formBuilder.AddAttribute(54, "class", "form-select form-select-sm");
                formBuilder.AddAttribute(55, "data-control", "select2");
                formBuilder.AddAttribute(56, "multiple", "multiple");
                formBuilder.AddAttribute(57, "data-close-on-select", "false");
                formBuilder.AddAttribute(58, "data-placeholder", localizer["SelectAnOption"].Value);
                formBuilder.AddAttribute(59, "data-allow-clear", "true");
                // Each option's value is the raw operation name, which is what ends up in the
                // filters. Only the visible text goes through SplitPascalCaseString.
                foreach (string operation in operations)
                {
                    formBuilder.OpenElement(60, "option");
                    formBuilder.AddAttribute(61, "value", operation);
                    formBuilder.AddContent(62, operation.SplitPascalCaseString());
                    formBuilder.CloseElement();
                }
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(63, "\n                            ");

                formBuilder.OpenElement(64, "div");
                formBuilder.AddAttribute(65, "class", "col-md-3");
                formBuilder.OpenElement(66, "label");
                formBuilder.AddAttribute(67, "class", "fs-7 form-label fw-bolder text-dark");
                formBuilder.AddContent(68, localizer["Status"].Value);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(69, "\n                                ");
                formBuilder.OpenComponent<InputSelect<AuditLogStatus>>(70);
                formBuilder.AddComponentParameter(71, "disabled", isFetching);
                formBuilder.AddComponentParameter(72, "class", "form-select form-select-sm");
                formBuilder.AddComponentParameter(73, "Value", filters.Status);
                formBuilder.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<AuditLogStatus>(this, value => { filters.Status = value; }));
                // The expression tells the EditContext which field of filters this input edits.
                // ValueChanged writes the chosen status straight into the shared filters object.
                formBuilder.AddComponentParameter(75, "ValueExpression", (Expression<Func<AuditLogStatus>>)(() => filters.Status));
                formBuilder.AddComponentParameter(76, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    optionsBuilder.OpenElement(77, "option");
                    // An option with an empty value is listed first under the localized "All"
                    // text, ahead of every AuditLogStatus value.
                    optionsBuilder.AddAttribute(78, "value");
                    optionsBuilder.AddAttribute(79, "class", "text-muted");
                    optionsBuilder.AddContent(80, localizer["All"].Value);
                    optionsBuilder.CloseElement();
                    foreach (AuditLogStatus status in AuditLogStatus.List())
                    {
                        optionsBuilder.OpenElement(81, "option");
                        optionsBuilder.AddAttribute(82, "value", (object)status);
                        optionsBuilder.AddContent(83, localizer[status.Name].Value);
                        optionsBuilder.CloseElement();
                    }
                }));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(84, "\n                        ");

                formBuilder.OpenElement(85, "div");
                formBuilder.AddAttribute(86, "class", "row g-6");
                // The Reseller filter is built only for CSP users. This matches the header removal
                // in OnInitializedAsync and the reseller cell in RowTemplate.
                if (userRole.Equals(UserRole.CSP))
                {
                    formBuilder.OpenElement(87, "div");
                    formBuilder.AddAttribute(88, "class", "col-md-5");
                    formBuilder.OpenElement(89, "label");
                    formBuilder.AddAttribute(90, "class", "fs-7 form-label fw-bolder text-dark");
                    formBuilder.AddContent(91, localizer["Reseller"].Value);
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(92, "\n                                    ");
                    formBuilder.OpenComponent<InputText>(93);
                    formBuilder.AddComponentParameter(94, "disabled", isFetching);
                    formBuilder.AddComponentParameter(95, "class", "form-control form-control-sm");
                    formBuilder.AddComponentParameter(96, "Value", filters.Reseller);
                    formBuilder.AddComponentParameter(97, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { filters.Reseller = value; }));
                    formBuilder.AddComponentParameter(98, "ValueExpression", (Expression<Func<string>>)(() => filters.Reseller));
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                }
                formBuilder.OpenElement(99, "div");
                formBuilder.AddAttribute(100, "class", "col-md-5");
                formBuilder.OpenElement(101, "label");
                formBuilder.AddAttribute(102, "class", "fs-7 form-label fw-bolder text-dark");
                formBuilder.AddContent(103, localizer["Customer"].Value);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(104, "\n                                ");
                formBuilder.OpenComponent<InputText>(105);
                formBuilder.AddComponentParameter(106, "disabled", isFetching);
                formBuilder.AddComponentParameter(107, "class", "form-control form-control-sm");
                formBuilder.AddComponentParameter(108, "Value", filters.Customer);
                formBuilder.AddComponentParameter(109, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { filters.Customer = value; }));
                formBuilder.AddComponentParameter(110, "ValueExpression", (Expression<Func<string>>)(() => filters.Customer));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(111, "\n                            ");

                formBuilder.OpenElement(112, "div");
                // The Source column is hidden with d-none, and its input is bound to nothing in
                // the filters.
                formBuilder.AddAttribute(113, "class", "col-md-2 d-none");
                formBuilder.OpenElement(114, "label");
                formBuilder.AddAttribute(115, "class", "fs-7 form-label fw-bolder text-dark");
                formBuilder.AddContent(116, localizer["Source"].Value);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(117, "\n                                ");
                formBuilder.OpenElement(118, "input");
                formBuilder.AddAttribute(119, "disabled", isFetching);
                formBuilder.AddAttribute(120, "type", "text");
                formBuilder.AddAttribute(121, "class", "form-control form-control-sm");
                formBuilder.AddAttribute(122, "value");
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(123, "\n                            ");

                formBuilder.OpenElement(124, "div");
                formBuilder.AddAttribute(125, "class", "col d-flex align-items-end justify-content-end");
                formBuilder.OpenElement(126, "button");
                formBuilder.AddAttribute(127, "disabled", isFetching);
                // Apply only triggers a reload. Every filter value is already in the shared
                // filters object by the time it is clicked.
                formBuilder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilters));
                formBuilder.AddAttribute(129, "type", "submit");
                formBuilder.AddAttribute(130, "class", "btn btn-sm btn-primary me-3");
                formBuilder.AddContent(131, localizer["Apply"].Value);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(132, "\n                                ");
                formBuilder.OpenElement(133, "button");
                formBuilder.AddAttribute(134, "disabled", isFetching);
                formBuilder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
                formBuilder.AddAttribute(136, "type", "submit");
                formBuilder.AddAttribute(137, "class", "btn btn-sm btn-light");
                formBuilder.AddContent(138, localizer["Reset"].Value);
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(139, "\n\n            ");

            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "card mb-9");
            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "card-body pt-0");
            builder.OpenComponent<Table<AuditLogViewModel>>(144);
            builder.AddComponentParameter(145, "Items", auditLogs);
            // The table calls FetchAuditLogs with its requested page number and size. It shows
            // whatever auditLogs holds after that call.
            builder.AddComponentParameter(146, "OnFetchItems", EventCallback.Factory.Create<TableRequestArgs>(this, FetchAuditLogs));
            builder.AddComponentParameter(147, "ColumnHeaders", tableColumnHeaders);
            builder.AddComponentParameter(148, "HeaderClass", "text-start text-gray-400 fw-bolder fs-7 text-uppercase gs-0");
            builder.AddComponentParameter(149, "RowClass", "fs-6 fw-medium text-gray-600");
            // Only rows for which IsExpandableRow returns true get the ExpandedRowTemplate below.
            builder.AddComponentParameter(150, "IsExpandable", new Func<AuditLogViewModel, bool>(IsExpandableRow));
            builder.AddComponentParameter(151, "RowTemplate", (RenderFragment<AuditLogViewModel>)(auditLog => rowBuilder =>
            {
                rowBuilder.OpenElement(152, "td");
                // Shows the day without a leading zero, the abbreviated month name of the current
                // culture, a four-digit year and 24-hour time. The value has already been
                // converted to local time in FetchAuditLogs.
                rowBuilder.AddContent(153, auditLog.Timestamp.ToString("d MMM yyyy HH:mm:ss", CultureInfo.CurrentCulture));
                rowBuilder.CloseElement();
                // The reseller cell appears only for CSP users, so each row has as many cells as
                // there are headers left after OnInitializedAsync.
                if (userRole.Equals(UserRole.CSP))
                {
                    rowBuilder.OpenElement(154, "td");
                    rowBuilder.AddContent(155, auditLog.Reseller);
                    rowBuilder.CloseElement();
                }
                rowBuilder.OpenElement(156, "td");
                rowBuilder.AddContent(157, auditLog.Customer);
                rowBuilder.CloseElement();
                rowBuilder.AddMarkupContent(158, "\n                            ");
                rowBuilder.OpenElement(159, "td");
                rowBuilder.OpenElement(160, "span");
                rowBuilder.AddAttribute(161, "class", "badge badge-light fw-bolder m-1");
                rowBuilder.AddContent(162, auditLog.Operation.SplitPascalCaseString());
                rowBuilder.CloseElement();
                rowBuilder.CloseElement();
                rowBuilder.AddMarkupContent(163, "\n                            ");
                rowBuilder.OpenElement(164, "td");
                rowBuilder.OpenElement(165, "span");
                // The badge's CSS class is looked up by status in
                // MappersToCss.AuditLogStatusMapper. The text is the localized status name.
                rowBuilder.AddAttribute(166, "class", "badge " + MappersToCss.AuditLogStatusMapper[auditLog.Status]);
                rowBuilder.AddContent(167, localizer[auditLog.Status.Name].Value);
                rowBuilder.CloseElement();
                rowBuilder.CloseElement();
                rowBuilder.AddMarkupContent(168, "\n                            ");
                rowBuilder.OpenElement(169, "td");
                rowBuilder.AddContent(170, auditLog.User);
                rowBuilder.CloseElement();
                rowBuilder.AddMarkupContent(171, "\n                            ");
                rowBuilder.OpenElement(172, "td");
                rowBuilder.AddContent(173, localizer[auditLog.Origin.Name].Value);
                rowBuilder.CloseElement();
            }));
            // An expanded row shows the Changes component for the same audit log.
            builder.AddComponentParameter(174, "ExpandedRowTemplate", (RenderFragment<AuditLogViewModel>)(auditLog => detailsBuilder =>
            {
                detailsBuilder.OpenComponent<Changes>(175);
                detailsBuilder.AddComponentParameter(176, "AuditLog", auditLog);
                detailsBuilder.CloseComponent();
            }));
            // Captures the Table instance so ApplyFilters and ResetFilters can call FetchItems on
            // it. The reference is set only once the table has been rendered.
            builder.AddComponentReferenceCapture(177, component => tableComponent = (Table<AuditLogViewModel>)component);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        /// <summary>
        /// Runs before OnInitializedAsync. It builds all seven headers, including Reseller, because
        /// the role is not known yet. Only the Timestamp and Status headers pass a property name as
        /// their second argument; the others pass string.Empty.
        /// </summary>
        protected override void OnInitialized()
        {
            editContext = new(filters);

            tableColumnHeaders =
            [
                TableColumnHeaderModel.CreateNew(localizer["Timestamp"], nameof(AuditLogViewModel.Timestamp), "min-w-150px"),
                TableColumnHeaderModel.CreateNew(localizer["Reseller"], string.Empty, "min-w-150px"),
                TableColumnHeaderModel.CreateNew(localizer["Customer"], string.Empty, "min-w-150px"),
                TableColumnHeaderModel.CreateNew(localizer["Operation"], string.Empty, "min-w-200px"),
                TableColumnHeaderModel.CreateNew(localizer["Status"], nameof(AuditLogViewModel.Status), "min-w-50px"),
                TableColumnHeaderModel.CreateNew(localizer["user"], string.Empty, "min-w-200px"),
                TableColumnHeaderModel.CreateNew(localizer["Origin"], string.Empty, "min-w-50px"),
            ];
        }
        /// <summary>
        /// Filled once in OnInitializedAsync and read by the operation select.
        /// </summary>
        private IList<string>? operations = null;
        protected override async Task OnInitializedAsync()
        {
            // This is set before the first await, so the first render, which happens while
            // OnInitializedAsync is awaiting, already shows the spinner.
            isInitializing = true;
            userRole = UserRole.FromName(await claimsTokenService.GetUserRole()!);
            if (!userRole.Equals(UserRole.CSP))
            {
                // The header is found by comparing its display text with the localized "Reseller"
                // text. This only works while OnInitialized builds that header from the same
                // localizer key.
                TableColumnHeaderModel? resellerColumnHeader = tableColumnHeaders.FirstOrDefault(x => x.ColumnDisplayName.Equals(localizer["Reseller"]));
                tableColumnHeaders.Remove(resellerColumnHeader!);
            }

            permissions = await claimsTokenService.GetPermissions();
            // NavigateTo does not end this method, so the operations request below still runs
            // after the redirect is requested.
            if (!permissions.Contains("AuditLogs.View")) { navigationManager.NavigateTo("/Forbidden", false, false); }
            operations = await auditLogsService.GetAuditLogsOperations(ComponentCancellationToken);

            isInitializing = false;
        }
        /// <summary>
        /// A null request is ignored. Otherwise the page is fetched with the shared filters, and
        /// each timestamp is converted to local time one by one, awaiting the service each time.
        /// isFetching is cleared only after all conversions, so the inputs stay disabled until the
        /// rows are final.
        /// </summary>
        private async Task FetchAuditLogs(TableRequestArgs tableRequestArgs)
        {
            if (tableRequestArgs == null)
                return;
            isFetching = true;
            auditLogs = await auditLogsService!.GetAuditLogs(tableRequestArgs!.PageNumber, tableRequestArgs.PageSize, filters, ComponentCancellationToken);
            foreach (var auditLog in auditLogs.Items)
                auditLog.Timestamp = await dateTimeService!.ToLocalTime(auditLog.Timestamp);
            isFetching = false;
        }
        private async Task ApplyFilters()
        {
            // Fetching page 1 restarts paging under the new filters rather than keeping the page
            // number used under the old ones.
            await tableComponent.FetchItems(1);
        }
        private bool IsExpandableRow(AuditLogViewModel auditLog)
        {
            // Only Failed and Succeded (the enum's own spelling) rows can be expanded; rows with
            // any other status cannot.
            return auditLog.Status.Equals(AuditLogStatus.Failed) || auditLog.Status.Equals(AuditLogStatus.Succeded);
        }
        private async Task ResetFilters()
        {
            // The filters are replaced before the reload so that page 1 is fetched without the old
            // criteria. The two script calls reset the date picker and reinitialise the operation
            // select. The select's callbacks are named AddSelectedValue and RemoveSelectedValue,
            // so renaming either method means changing these strings too.
            filters = new AuditLogFilters();

            await jsRuntime.InvokeVoidAsync("ResetDateRange");
            await jsRuntime.InvokeVoidAsync("initSelect2", "AddSelectedValue", "RemoveSelectedValue");

            await tableComponent.FetchItems(1);
        }
        /// <summary>
        /// Being static and [JSInvokable], this writes into the shared filters, not into a
        /// component instance. It returns an already completed task.
        /// </summary>
        [JSInvokable]
        public static Task SetRange(DateTime startDate, DateTime endDate)
        {
            filters.DateRangeFilter.StartTime = startDate;
            filters.DateRangeFilter.EndTime = endDate;
            return Task.FromResult(0);
        }
        [JSInvokable]
        public static Task AddSelectedValue(string operation)
        {
            // Called from script when an operation is selected; RemoveSelectedValue undoes it when
            // the operation is deselected.
            filters.FilteredOperations.Add(operation);
            return Task.FromResult(0);
        }
        [JSInvokable]
        public static Task RemoveSelectedValue(string operation)
        {
            filters.FilteredOperations.Remove(operation);
            return Task.FromResult(0);
        }
        public override void Dispose()
        {
            // Call the base class Dispose method
            base.Dispose();
            // Replacing the shared filters on dispose means the next visit to the page starts with
            // no criteria.
            filters = new AuditLogFilters();
        }
    }
}
