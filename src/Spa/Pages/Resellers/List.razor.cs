/*
 * Shows a paged, searchable list of resellers for users in the csp role, with the markup built by
 * hand in BuildRenderTree. OnInitialized first sets the default sort and column headers.
 * OnInitializedAsync then loads the user's permissions and role, sends users without Reseller.View
 * to /Forbidden, and loads provider instances into a dictionary keyed by Id. The Table component
 * receives FetchResellers as its fetch callback, and that method queries the resellers service
 * with the current searchValue and searchField. SearchResellers and ChangeSearchField update those
 * fields and ask the captured table to fetch again, while rows expand only for resellers linked
 * successfully to a known Microsoft or Generic provider instance.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Spa.Services;
using Spa.ViewModels.Providers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Shared.Layouts;

namespace Spa.Pages.Resellers;

[Authorize(Roles = "csp")]
[Layout(typeof(PrivateLayout))]
[Route("/Resellers")]
public class List : ComponentWithCancellationToken
{
    [Inject] private IClaimsTokenService claimsTokenService { get; set; }

    [Inject] private IProvidersService providersService { get; set; }

    [Inject] private NavigationManager navigationManager { get; set; }
    [Inject] private IStringLocalizer<BaseRazorClassLibrary.Shared.ResourceFiles.Resources> localizer { get; set; }

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree, so it stays null until the table first
    /// renders, which happens only after isInitializing turns false.
    /// </summary>
    private Table<ResellerViewModel> tableComponent;
    [Inject] private IResellersService resellersService { get; set; }
    /// <summary>
    /// Set by FetchResellers and passed to the table as Items; it is null until the first fetch
    /// completes.
    /// </summary>
    private PagedCollection<ResellerViewModel> resellers;
    /// <summary>
    /// Null until the first search, so the first call to SearchResellers always triggers a fetch.
    /// </summary>
    private string searchValue;
    /// <summary>
    /// Starts as Company.Name, matching the first option in the search-by select; it is sent to the
    /// service as the field that searchValue applies to.
    /// </summary>
    private string searchField = "Company.Name";
    /// <summary>
    /// While true, only the subheader renders, so the row and toolbar code never reads permissions
    /// or role before OnInitializedAsync has loaded them.
    /// </summary>
    private bool isInitializing = true;
    private SortFilter defaultSortFilter;
    private List<TableColumnHeaderModel> tableColumnHeaders;
    /// <summary>
    /// Keyed by provider instance Id and empty until OnInitializedAsync loads it, so before that no
    /// row counts as expandable.
    /// </summary>
    private Dictionary<Guid, ProviderInstanceViewModel> providerInstances = new();
    private string role;
    private HashSet<string> permissions;

    /// <summary>
    /// Sequence numbers are fixed literals, which lets the diffing match elements across renders;
    /// the subheader renders on every pass and the card only once initialization is done.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Subheader>(0);
        builder.AddComponentParameter(1, "Title", localizer["ResellersList"].Value);
        builder.AddComponentParameter(2, "BreadCrumb", (RenderFragment)RenderBreadCrumb);
        builder.CloseComponent();

        if (isInitializing)
        {
            return;
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "id", "kt_app_content");
        builder.AddAttribute(5, "class", "app-content flex-column-fluid");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "id", "kt_app_content_container");
        builder.AddAttribute(8, "class", "app-container container-xxl");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "card");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "card-header border-0 pt-6");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "card-title mw-100 col-12 w-sm-unset");
        builder.OpenComponent<SearchBox>(15);
        builder.AddComponentParameter(16, "SearchPlaceholder", localizer["SearchBy"].Value);
        builder.AddComponentParameter(17, "SearchEventCallback", EventCallback.Factory.Create<string>(this, SearchResellers));
        builder.AddComponentParameter(18, "InputCssClasses", "form-control w-200px ps-2");
        builder.AddComponentParameter(19, "SearchByElement", (RenderFragment)RenderSearchByElement);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(20, "\n");

        builder.OpenElement(21, "div");
        // HideComponent adds d-none when the user lacks Reseller.Create, so both buttons remain in
        // the markup but are hidden by CSS.
        builder.AddAttribute(22, "class", "card-toolbar col-12 w-sm-unset mw-100 " + HideComponent("Reseller.Create"));
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "d-flex flex-column justify-content-end flex-sm-row col-12 w-sm-unset justify-content-end gap-3 gap-sm-6");

        builder.OpenElement(25, "a");
        builder.AddAttribute(26, "href", "/Resellers/RequestIndirectResellerRelationship");
        builder.AddAttribute(27, "class", "btn btn-light-primary");
        builder.AddContent(28, localizer["RequestIndirectResellerRelationship"].Value);
        builder.CloseElement();

        builder.AddMarkupContent(29, "\n");

        builder.OpenElement(30, "a");
        builder.AddAttribute(31, "href", "/Resellers/Create");
        builder.AddAttribute(32, "class", "btn btn-primary");
        builder.AddMarkupContent(33, "<i class=\"ki-duotone ki-plus fs-2\"></i>\n");
        builder.AddContent(34, localizer["CreateReseller"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(35, "\n");

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "card-body pt-0");
        builder.OpenComponent<Table<ResellerViewModel>>(38);
        builder.AddComponentParameter(39, "Items", resellers);
        builder.AddComponentParameter(40, "DefaultSortFilter", defaultSortFilter);
        // The table calls back with page number, page size and sort filter, and FetchResellers
        // adds the search state kept on this component.
        builder.AddComponentParameter(41, "FetchItemsEventCallback", EventCallback.Factory.Create<TableRequestArgs>(this, FetchResellers));
        builder.AddComponentParameter(42, "TableColumnHeaders", tableColumnHeaders);
        builder.AddComponentParameter(43, "HeaderRowCssClasses", "text-start text-gray-400 fw-bolder fs-7 text-uppercase gs-0");
        // Both this predicate and the expanded template use GetDetailableProviderResellers, so a
        // row expands only when it has details to show.
        builder.AddComponentParameter(44, "IsExpandableRow", new Func<ResellerViewModel, bool>(IsExpandableRow));
        builder.AddComponentParameter(45, "RowTemplate", (RenderFragment<ResellerViewModel>)RenderResellerRow);
        builder.AddComponentParameter(46, "ExpandedRowTemplate", (RenderFragment<ResellerViewModel>)RenderResellerDetails);
        // Captures the table instance so that search changes can call FetchItems on it directly.
        builder.AddComponentReferenceCapture(47, component => tableComponent = (Table<ResellerViewModel>)component);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderBreadCrumb(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "breadcrumb breadcrumb-custom text-muted fs-7 fw-bold");
        builder.OpenElement(2, "li");
        builder.AddAttribute(3, "class", "breadcrumb-item text-dark");
        builder.AddContent(4, localizer["Resellers"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the search-by dropdown; each option value is the exact string stored in searchField
    /// and passed to the service.
    /// </summary>
    private void RenderSearchByElement(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", "form-select w-175px");
        builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeSearchField));
        // Binds the select to the current searchField so the selection survives re-renders.
        builder.AddAttribute(3, "value", searchField);

        builder.OpenElement(4, "option");
        builder.AddAttribute(5, "value", "Company.Name");
        builder.AddContent(6, localizer["CompanyName"].Value);
        builder.CloseElement();

        builder.AddMarkupContent(7, "\n");

        builder.OpenElement(8, "option");
        builder.AddAttribute(9, "value", "InternalIdentifier");
        builder.AddContent(10, localizer["InternalIdentifier"].Value);
        builder.CloseElement();

        builder.AddMarkupContent(11, "\n");

        builder.OpenElement(12, "option");
        builder.AddAttribute(13, "value", "MpnId");
        builder.AddContent(14, localizer["MpnId"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds one table row per reseller: a link to the reseller with its name and internal
    /// identifier, its custom domain, and an Actions dropdown menu.
    /// </summary>
    private RenderFragment RenderResellerRow(ResellerViewModel reseller) => builder =>
    {
        builder.OpenElement(0, "td");
        builder.OpenComponent<NavLink>(1);
        builder.AddComponentParameter(2, "href", $"/Resellers/{reseller.Id}");
        builder.AddComponentParameter(3, "Match", NavLinkMatch.All);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(linkBuilder =>
        {
            linkBuilder.OpenElement(0, "div");
            linkBuilder.AddAttribute(1, "class", "d-flex flex-column");
            linkBuilder.OpenElement(2, "div");
            linkBuilder.AddAttribute(3, "class", "text-gray-800 text-hover-primary");
            linkBuilder.AddContent(4, reseller.CompanyName);
            linkBuilder.CloseElement();
            linkBuilder.AddMarkupContent(5, "\n");
            linkBuilder.OpenElement(6, "div");
            linkBuilder.AddAttribute(7, "class", "fw-normal fs-7 text-muted");
            linkBuilder.AddContent(8, reseller.InternalIdentifier);
            linkBuilder.CloseElement();
            linkBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(5, "\n");

        builder.OpenElement(6, "td");
        builder.AddAttribute(7, "class", "text-gray-600");
        // The null-conditional leaves the cell empty when the reseller has no custom domain.
        builder.AddContent(8, reseller.CustomDomain?.CustomDomain);
        builder.CloseElement();

        builder.AddMarkupContent(9, "\n");

        builder.OpenElement(10, "td");
        builder.AddAttribute(11, "class", "text-end");

        builder.OpenElement(12, "a");
        builder.AddAttribute(13, "id", "kt_reseller_list_menu");
        builder.AddAttribute(14, "class", "btn btn-sm btn-light btn-active-light-primary");
        builder.AddAttribute(15, "data-kt-menu-trigger", "click");
        builder.AddAttribute(16, "data-kt-menu-placement", "bottom-end");
        builder.AddContent(17, localizer["Actions"].Value);
        builder.AddMarkupContent(18, "\n");
        builder.AddMarkupContent(19, "<span class=\"svg-icon svg-icon-5 m-0\"><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M11.4343 12.7344L7.25 8.55005C6.83579 8.13583 6.16421 8.13584 5.75 8.55005C5.33579 8.96426 5.33579 9.63583 5.75 10.05L11.2929 15.5929C11.6834 15.9835 12.3166 15.9835 12.7071 15.5929L18.25 10.05C18.6642 9.63584 18.6642 8.96426 18.25 8.55005C17.8358 8.13584 17.1642 8.13584 16.75 8.55005L12.5657 12.7344C12.2533 13.0468 11.7467 13.0468 11.4343 12.7344Z\" fill=\"currentColor\"></path></svg></span>");
        builder.CloseElement();

        builder.AddMarkupContent(20, "\n");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "menu menu-sub menu-sub-dropdown menu-column menu-rounded menu-gray-600 menu-state-bg-light-primary fw-bold fs-7 w-175px py-4");
        builder.AddAttribute(23, "data-kt-menu", "true");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "menu-item px-3");
        builder.OpenElement(26, "a");
        builder.AddAttribute(27, "href", $"/Resellers/{reseller.Id}/Customers");
        builder.AddAttribute(28, "class", "menu-link px-3");
        builder.AddContent(29, localizer["Customers"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(30, "\n");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "menu-item px-3");
        builder.OpenElement(33, "a");
        builder.AddAttribute(34, "href", $"/Resellers/{reseller.Id}/Users");
        builder.AddAttribute(35, "class", "menu-link px-3");
        builder.AddContent(36, localizer["Users"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // The Generated Reports link needs both Offer.View and Reporting.View and a role equal to
        // the CSP role name; failing any one of them omits it.
        if (permissions.Contains("Offer.View") && permissions.Contains("Reporting.View") && role.Equals(UserRole.CSP.Name))
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "menu-item px-3");
            builder.OpenElement(39, "a");
            builder.AddAttribute(40, "href", $"/Resellers/{reseller.Id}/GeneratedReports");
            builder.AddAttribute(41, "class", "menu-link px-3");
            builder.AddContent(42, localizer["GeneratedReports"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Builds the expanded area under a row, one provider block for each entry that
    /// GetDetailableProviderResellers returns.
    /// </summary>
    private RenderFragment RenderResellerDetails(ResellerViewModel reseller) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "px-8");

        List<(ProviderReseller, ProviderInstanceViewModel)> detailableProviderResellers = GetDetailableProviderResellers(reseller);

        for (int index = 0; index < detailableProviderResellers.Count; index++)
        {
            (ProviderReseller providerReseller, ProviderInstanceViewModel providerInstance) = detailableProviderResellers[index];

            // Microsoft blocks receive the provider reseller record and provider data, while
            // Generic blocks below receive only the provider and its alias.
            if (providerInstance.Provider.Name == "Microsoft")
            {
                builder.OpenComponent<global::Microsoft.RazorClassLibrary.Partials.Resellers.ProviderResellerTableDetails>(2);
                builder.AddComponentParameter(3, "ProviderReseller", providerReseller);
                builder.AddComponentParameter(4, "Provider", providerInstance.Provider);
                builder.AddComponentParameter(5, "ProviderInstanceAlias", providerInstance.Alias);
                builder.AddComponentParameter(6, "ProviderInstanceData", providerInstance.ProviderData);
                builder.CloseComponent();
            }
            else if (providerInstance.Provider.Name.Equals("Generic"))
            {
                builder.OpenComponent<global::Generic.RazorClassLibrary.Partials.Resellers.ProviderResellerTableDetails>(7);
                builder.AddComponentParameter(8, "Provider", providerInstance.Provider);
                builder.AddComponentParameter(9, "ProviderInstanceAlias", providerInstance.Alias);
                builder.CloseComponent();
            }

            // Adds separators only between entries, so three entries produce two separators and a
            // single entry produces none.
            if (index < detailableProviderResellers.Count - 1)
            {
                builder.AddMarkupContent(10, "<div class=\"separator separator-dashed my-4\"></div>");
            }
        }

        builder.CloseElement();
    };

    /// <summary>
    /// Runs after OnInitialized, so the headers and default sort are already in place when the
    /// table first renders.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        permissions = await claimsTokenService.GetPermissions();
        role = await claimsTokenService.GetUserRole();

        // NavigateTo does not stop this method; initialization continues and the provider
        // instances still load.
        if (!permissions.Contains("Reseller.View"))
        {
            navigationManager.NavigateTo("/Forbidden", false, false);
        }

        // Cleared before the provider instances load, so the table can render with an empty
        // providerInstances and show no expandable rows until the call to StateHasChanged below.
        isInitializing = false;

        IEnumerable<ProviderInstanceViewModel> providers =
            await providersService.GetAllProviderInstances(ComponentCancellationToken);

        // ToDictionary throws ArgumentException if two instances share an Id, so Ids must be
        // unique.
        providerInstances = providers.ToDictionary(pi => pi.Id);

        // Re-renders so that rows can become expandable now that providerInstances is filled.
        StateHasChanged();
    }

    /// <summary>
    /// A reseller is expandable when at least one of its provider links passes the filter in
    /// GetDetailableProviderResellers.
    /// </summary>
    private bool IsExpandableRow(ResellerViewModel reseller)
    {
        return GetDetailableProviderResellers(reseller).Count > 0;
    }

    /// <summary>
    /// Keeps provider links with Success status whose instance is in providerInstances, pairs each
    /// link with that instance, and then keeps only Microsoft or Generic providers. For example,
    /// links to a known Microsoft instance, a failed link and a link to an unloaded instance yield
    /// one pair.
    /// </summary>
    private List<(ProviderReseller, ProviderInstanceViewModel)> GetDetailableProviderResellers(ResellerViewModel reseller)
    {
        // Checking ContainsKey first means GetValueOrDefault always finds an instance, so the
        // Provider lookup in the next filter has a value to work on.
        return reseller.ProviderResellers
            .Where(p => p.Status.Equals(EntityStatus.Success) && providerInstances.ContainsKey(p.ProviderInstanceId))
            .Select(p => (p, providerInstances.GetValueOrDefault(p.ProviderInstanceId)))
            .Where(tuple => tuple.Item2.Provider.Name == "Microsoft" || tuple.Item2.Provider.Name.Equals("Generic"))
            .ToList();
    }

    /// <summary>
    /// Runs synchronously before the first render, so the table receives its default sort and
    /// headers from the start.
    /// </summary>
    protected override void OnInitialized()
    {
        defaultSortFilter = SortFilter.CreateNew("Company.Name");
        
        // The first header takes the value searchField has at this moment, Company.Name; later
        // changes to searchField don't change this column's key.
        tableColumnHeaders = new List<TableColumnHeaderModel>
        {
            TableColumnHeaderModel.CreateNew(localizer["CompanyName"], searchField, "min-w-125px"),
            TableColumnHeaderModel.CreateNew(localizer["PortalUrl"], "CustomDomain", "min-w-125px"),
            TableColumnHeaderModel.CreateNew(localizer["Actions"], string.Empty, "text-end min-w-70px ")
        };
    }

    /// <summary>
    /// Fetches only when the text differs from the last search, so submitting the same text twice
    /// in a row causes a single fetch.
    /// </summary>
    public async Task SearchResellers(string searchValue)
    {
        if (this.searchValue == null || !this.searchValue.Equals(searchValue))
        {
            this.searchValue = searchValue;

            await tableComponent.FetchItems();
        }
    }
    
    /// <summary>
    /// Changing the field always fetches again, even when the search text hasn't changed or is
    /// empty.
    /// </summary>
    private async Task ChangeSearchField(ChangeEventArgs e)
    {
        // The pattern ignores events that are null or that carry no value.
        if (e is { Value: not null })
        {
            searchField = e.Value.ToString();

            await tableComponent.FetchItems();
        }
    }

    /// <summary>
    /// Combines the table's paging and sort with this component's search state; with null arguments
    /// no request is made and resellers stays unchanged.
    /// </summary>
    private async Task FetchResellers(TableRequestArgs tableRequestArgs)
    {
        if (tableRequestArgs is not null)
        {
            PagedCollection<ResellerViewModel> ResellersResponse =
                await resellersService.GetResellers(tableRequestArgs.PageNumber, tableRequestArgs.PageSize, searchValue,
                searchField, tableRequestArgs.SortFilter, ComponentCancellationToken);

            resellers = ResellersResponse;
        }
    }

    /// <summary>
    /// Returns an empty class when the user holds the given permission and d-none otherwise, so
    /// callers can append the result to a class list.
    /// </summary>
    private string HideComponent(string permission)
    {
        if (claimsTokenService.IsAuthorized(permissions, [permission]))
        {
            return string.Empty;
        }

        return "d-none";
    }
}
