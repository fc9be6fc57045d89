/*
 * Shows a paged table of outdated Azure subscription consumptions for one provider instance, with
 * the markup built by hand in RenderTreeBuilder. OnInitializedAsync reads the user's role, context
 * id and permissions, and loads the provider instances, keeping only those whose provider name is
 * Microsoft. It picks a default instance, builds the column headers and then clears
 * isInitializing, which switches the page from the spinner to the toolbar, notice and table. The
 * table then calls FetchSubscriptions with page arguments whenever it needs rows. Choosing another
 * instance in the select resets the captured table and reloads page 1. A null resellerId marks a
 * non-reseller user, which adds a Reseller column to both the headers and the rows.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Spa.Pages.RiskCenter.Partials;
using Spa.Services;
using Spa.ViewModels.Providers;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Blazored.LocalStorage;

namespace Spa.Pages.RiskCenter;

[Layout(typeof(PrivateLayout))]
public class Azure : ComponentWithCancellationToken
{
    [Inject]
    private IProvidersService providersService { get; set; }

    [Inject]
    private IResellersService resellersService { get; set; }

    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; }
    [Inject]
    private NavigationManager navigationManager { get; set; }
    /// <summary>
    /// Stays true until OnInitializedAsync reaches its end; if the reseller lookup fails and
    /// returns early, the spinner is never replaced.
    /// </summary>
    private bool isInitializing { get; set; } = true;

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }
    /// <summary>
    /// Starts as an empty list so the toolbar loop never meets null; initialization replaces it
    /// with the filtered list.
    /// </summary>
    private List<ProviderInstanceViewModel>? providerInstances { get; set; } = [];
    [Inject]
    private ISubscriptionsService subscriptionsService { get; set; }

    private string role { get; set; }
    private bool isFetching { get; set; }

    /// <summary>
    /// Set only for the Reseller role, to the user's context id. It scopes the fetch query and,
    /// when null, adds the Reseller column.
    /// </summary>
    private Guid? resellerId { get; set; }
    private bool hasPermissionToExport { get; set; }

    /// <summary>
    /// Filled by AddComponentReferenceCapture when the table renders, so it is only usable after
    /// initialization has finished.
    /// </summary>
    private Table<OutdatedSubscriptionConsumptionViewModel> tableComponent { get; set; }
    private List<TableColumnHeaderModel> tableColumnHeaders { get; set; }

    private SortFilter defaultSortFilter { get; set; }

    private PagedCollection<OutdatedSubscriptionConsumptionViewModel>? subscriptions { get; set; } = null;

    /// <summary>
    /// Stays Guid.Empty when no provider instance is loaded.
    /// </summary>
    private Guid selectedProviderInstanceId {  get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literal constants, so Blazor's diff matches the same frames on
        // every render.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-header border-0 pt-5 mb-2");
        RenderTitle(builder);
        // The toolbar needs providerInstances and the export permission, both loaded during
        // initialization, so it is held back until then.
        if (!isInitializing)
        {
            RenderToolbar(builder);
        }
        builder.CloseElement();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card-body pt-0");
        if (!isInitializing)
        {
            RenderNotice(builder);
            RenderTable(builder);
        }
        else
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex justify-content-center p-10");
            builder.OpenComponent<LoadingSpinner>(8);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card-title flex-column");

        builder.OpenElement(2, "h3");
        builder.AddAttribute(3, "class", "mb-1");
        builder.AddContent(4, (string)localizer["OutdatedAzureSubscriptionConsumptions"]);
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "fs-6 fw-normal text-gray-500");
        builder.AddContent(7, (string)localizer["OutdatedAzureSubscriptionConsumptionsDescription"]);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card-toolbar");
        builder.OpenElement(2, "ul");
        builder.AddAttribute(3, "class", "nav nav-pills mb-2 mb-sm-0");
        builder.OpenElement(4, "li");
        builder.AddAttribute(5, "class", "nav-item m-0 me-4");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-sm-auto col-12");
        builder.OpenElement(8, "select");
        builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeProviderInstance));
        // Binding value to the selected id keeps the dropdown showing the current choice after
        // each re-render.
        builder.AddAttribute(10, "value", selectedProviderInstanceId);
        builder.AddAttribute(11, "class", "form-select form-select-sm");
        foreach (ProviderInstanceViewModel instance in providerInstances)
        {
            builder.OpenElement(12, "option");
            builder.AddAttribute(13, "value", instance.Id);
            // An instance with alias Main from provider Microsoft is shown as "Main (Microsoft)".
            builder.AddContent(14, $"{instance.Alias} ({instance.Provider.Name})");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The export modal is only created when the user holds both permissions checked during
        // initialization.
        if (hasPermissionToExport)
        {
            builder.OpenComponent<ExportOutdatedAzureConsumptionModal>(15);
            builder.AddComponentParameter(16, "CanExportOutdatedSubscriptionsDetails", hasPermissionToExport);
            builder.AddComponentParameter(17, "ProviderInstanceId", selectedProviderInstanceId);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderNotice(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Notice>(0);
        builder.AddComponentParameter(1, "Type", NoticeType.Warning);
        builder.AddComponentParameter(2, "AdditionalClasses", "mb-6 mt-2");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(noticeBuilder =>
        {
            // MarkupString renders the localized text as raw HTML, so this resource may contain
            // markup.
            noticeBuilder.AddContent(0, new MarkupString(localizer["OutdatedAzureSubscriptionConsumptionsNotice"].Value));
        }));
        builder.CloseComponent();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        // The table calls this template once per item; each call yields a fragment that writes
        // that subscription's cells.
        RenderFragment<OutdatedSubscriptionConsumptionViewModel> rowTemplate = subscription => rowBuilder => RenderSubscriptionRow(rowBuilder, subscription);

        builder.OpenComponent<Table<OutdatedSubscriptionConsumptionViewModel>>(0);
        builder.AddComponentParameter(1, "Items", subscriptions);
        builder.AddComponentParameter(2, "DefaultSortFilter", defaultSortFilter);
        // The table calls FetchSubscriptions with page number and size when it needs items.
        builder.AddComponentParameter(3, "OnFetchItems", EventCallback.Factory.Create<TableRequestArgs>(this, FetchSubscriptions));
        builder.AddComponentParameter(4, "ColumnHeaders", tableColumnHeaders);
        builder.AddComponentParameter(5, "HeaderRowClass", "text-start text-gray-600 fw-medium fs-7 gs-0");
        builder.AddComponentParameter(6, "PageSizeOptions", new List<int> { 5, 10, 25, 50 });
        builder.AddComponentParameter(7, "DefaultPageSize", 25);
        builder.AddComponentParameter(8, "RowTemplate", rowTemplate);
        builder.AddComponentReferenceCapture(9, component => tableComponent = (Table<OutdatedSubscriptionConsumptionViewModel>)component);
        builder.CloseComponent();
    }

    private void RenderSubscriptionRow(RenderTreeBuilder builder, OutdatedSubscriptionConsumptionViewModel subscription)
    {
        builder.OpenElement(0, "td");
        // The format gives an abbreviated month, a two-digit day and a four-digit year. A null
        // LastUpdate shows the localized Never text instead.
        builder.AddContent(1, subscription.LastUpdate.HasValue ? subscription.LastUpdate.Value.ToString("MMM dd, yyyy") : (string)localizer["Never"]);
        builder.CloseElement();

        builder.OpenElement(2, "td");
        builder.OpenElement(3, "a");
        builder.AddAttribute(4, "class", "text-gray-800 text-hover-primary");
        builder.AddAttribute(5, "href", GetSubscriptionDetailsUrl(subscription));
        builder.AddContent(6, subscription.SubscriptionName);
        builder.CloseElement();
        builder.CloseElement();

        // This cell must appear exactly when the Reseller header is inserted in
        // OnInitializedAsync, or the cells would shift under the wrong headers.
        if (resellerId == null)
        {
            builder.OpenElement(7, "td");
            builder.AddAttribute(8, "class", "text-gray-600");
            if (!string.IsNullOrEmpty(subscription.ResellerName))
            {
                builder.OpenElement(9, "a");
                builder.AddAttribute(10, "class", "text-gray-600 text-hover-primary");
                builder.AddAttribute(11, "href", GetResellerUrl(subscription));
                builder.AddContent(12, subscription.ResellerName);
                builder.CloseElement();
            }
            else
            {
                // When a row has no reseller name, a dash is shown instead of an empty link.
                builder.AddMarkupContent(13, "<span>-</span>");
            }
            builder.CloseElement();
        }

        builder.OpenElement(14, "td");
        builder.OpenElement(15, "a");
        builder.AddAttribute(16, "class", "text-gray-600 text-hover-primary");
        builder.AddAttribute(17, "href", GetCustomerUrl(subscription));
        builder.AddContent(18, subscription.CustomerName);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        role = await claimsTokenService.GetUserRole();

        var userContextId = await claimsTokenService.GetUserContextId();

        IEnumerable<Guid> providerResellerIds = null;

        // Only resellers get a resellerId; every other role keeps it null and providerResellerIds
        // null.
        if (role.Equals(UserRole.Reseller.Name))
        {
            resellerId = userContextId;

            var reseller = await resellersService.GetResellerById(resellerId.Value, ComponentCancellationToken);
            if (reseller is null)
            {
                // Returning here leaves isInitializing true, so nothing else is set up for a
                // missing reseller.
                navigationManager.NavigateTo($"/PageNotFound", false);
                return;
            }

            // These ids limit the provider instances loaded below to the ones linked to this
            // reseller.
            providerResellerIds = reseller.GetSuccessProviderResellerProvidersInstancesIds();
        }
        

        // A null result from the service becomes an empty list, so the later code never sees null.
        providerInstances = (await providersService.GetProviderInstancesByContext(UserRole.FromName(role), providerResellerIds, ComponentCancellationToken))?.ToList() ?? new List<ProviderInstanceViewModel>();

        if (providerInstances != null && providerInstances.Count > 0)
        {
            // Only Microsoft instances are kept, using a case-insensitive match on the provider
            // name.
            providerInstances.RemoveAll(p => !p.GetProviderName().Equals("Microsoft", StringComparison.OrdinalIgnoreCase));
        }

        // After the filter, every remaining instance is Microsoft, so the first one becomes the
        // default.
        SetDefaultProviderInstanceId(providerInstances, "Microsoft");

        var permissions = await claimsTokenService.GetPermissions();
        // Both permissions are required; a null permissions list leaves export disabled.
        hasPermissionToExport = permissions != null && permissions.Contains("Subscription.View") && permissions.Contains("Reporting.View");

        defaultSortFilter = SortFilter.CreateNew("LastUpdate");
        tableColumnHeaders = new List<TableColumnHeaderModel>
        {
            TableColumnHeaderModel.CreateNew(localizer["LastUpdate"], "LastUpdate", "min-w-100px"),
            TableColumnHeaderModel.CreateNew(localizer["Subscription"], "SubscriptionName", "min-w-200px"),
            TableColumnHeaderModel.CreateNew(localizer["Customer"], "CustomerName", "min-w-200px")
        };

        if (resellerId == null)
        {
            // Inserting at index 2 gives the order LastUpdate, Subscription, Reseller, Customer.
            // This matches the cell order in RenderSubscriptionRow.
            tableColumnHeaders.Insert(2, TableColumnHeaderModel.CreateNew(localizer["Reseller"], "ResellerName", "min-w-200px"));
        }
        
        isInitializing = false;
    }

    //If a default provider name is given and it exists, select it as default
    private void SetDefaultProviderInstanceId(List<ProviderInstanceViewModel> providerInstances, string defaultProviderName)
    {
        // With no instances, selectedProviderInstanceId keeps its previous value, Guid.Empty on
        // first load.
        if(providerInstances == null || providerInstances.Count == 0)
        {
            return;
        }

        // The first instance is the fallback when no instance matches defaultProviderName.
        selectedProviderInstanceId = providerInstances[0].Id;
        foreach (ProviderInstanceViewModel p in providerInstances)
        {
            if (p.GetProviderName().Equals(defaultProviderName, StringComparison.OrdinalIgnoreCase))
            {
                selectedProviderInstanceId = p.Id;
                return;
            }
        }
    }

    private async Task FetchSubscriptions(TableRequestArgs? tableRequestArgs)
    {
        // Null arguments are ignored, leaving the current page of subscriptions unchanged.
        if (tableRequestArgs is not null)
        {
            isFetching = true;
            // resellerId is passed so a reseller's query is scoped to them; null requests all
            // resellers.
            subscriptions = await subscriptionsService.GetOutdatedSubscriptionConsumptions(selectedProviderInstanceId, tableRequestArgs.PageNumber, tableRequestArgs.PageSize, resellerId, ComponentCancellationToken);
            isFetching = false;
        }
    }

    private string GetSubscriptionDetailsUrl(OutdatedSubscriptionConsumptionViewModel subscription)
    {
        // A child subscription links to its parent's details page; one without a parent links to
        // its own.
        var subscriptionId = subscription.ParentSubscriptionId ?? subscription.Id;

        // Subscriptions with a reseller are reached through the reseller's customer route; others
        // use the direct customer route.
        if (subscription.ResellerId is not null)
        {
            return $"/Resellers/{subscription.ResellerId}/Customers/{subscription.CustomerId}/Subscriptions/{subscriptionId}/Subscription";
        }
        else
        {
            return $"/Customers/{subscription.CustomerId}/Subscriptions/{subscriptionId}/Subscription";
        }
    }

    private string GetResellerUrl(OutdatedSubscriptionConsumptionViewModel subscription)
    {
        if (subscription.ResellerId is not null)
        {
            return $"/Resellers/{subscription.ResellerId.Value}";
        }

        // Only called when ResellerName is non-empty. A row with a name but no ResellerId gets an
        // empty href.
        return string.Empty;
    }

    private string GetCustomerUrl(OutdatedSubscriptionConsumptionViewModel subscription)
    {
        if (subscription.ResellerId is not null)
        {
            // The customer link follows the same reseller-or-direct rule as
            // GetSubscriptionDetailsUrl.
            return $"/Resellers/{subscription.ResellerId.Value}/Customers/{subscription.CustomerId}";
        }
        else
        {
            return $"/Customers/{subscription.CustomerId}";
        }
    }

    private async Task ChangeProviderInstance(ChangeEventArgs e)
    {
        if(e is not null && e.Value is not null)
        {
            // Option values are instance Guids, so Parse succeeds for them; any other value would
            // throw FormatException.
            selectedProviderInstanceId = Guid.Parse(e.Value.ToString());

            // The table's continuation tokens are cleared before loading page 1, so paging starts
            // over for the newly selected instance.
            tableComponent.ClearContinuationTokens();
            await tableComponent.FetchItems(1);
        }
    }
}
