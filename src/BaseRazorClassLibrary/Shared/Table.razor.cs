/*
 * Renders a paged, sortable table whose data comes from its parent: the table raises a fetch
 * callback with a TableRequestArgs, the parent answers by setting a new collection parameter, and
 * OnParametersSet notices the new reference, resets expanded rows and stores any continuation
 * token for the next page. Each setting accepts several parameter names, and the first non-null
 * one wins; for callbacks, the first with a delegate wins. The first render triggers the load of
 * page 1, and later loads come from paging, page size changes and sorting. When the collection
 * holds more items than one page, paging happens in memory; with DoClientSideSort, sorting does
 * too, without calling back.
 */
using System.Reflection;
using BaseRazorClassLibrary.Models;
using Microsoft.AspNetCore.Components;

namespace BaseRazorClassLibrary.Shared;

/// <summary>
/// A paged, sortable table. It asks its page for data through the fetch callback (a <see cref="TableRequestArgs"/>
/// with page, size, sort and continuation token), shows a spinner while the page loads and then the rows that the
/// page hands back in its items parameter, each through the row template.
/// The pages name the same parameter differently, so each one has its aliases.
/// </summary>
public partial class Table<T>
{
    // The page of items to show.
    [Parameter] public PagedCollection<T> Items { get; set; }
    [Parameter] public PagedCollection<T> PagedCollection { get; set; }
    [Parameter] public PagedCollection<T> TableSource { get; set; }
    [Parameter] public PagedCollection<T> Data { get; set; }
    [Parameter] public PagedCollection<T> CollectionToDisplay { get; set; }

    // Loads a page: the page sets the items parameter.
    [Parameter] public EventCallback<TableRequestArgs> FetchItemsEventCallback { get; set; }
    [Parameter] public EventCallback<TableRequestArgs> OnFetchItems { get; set; }
    [Parameter] public EventCallback<TableRequestArgs> OnFetchData { get; set; }
    [Parameter] public EventCallback<TableRequestArgs> FetchItemsEvent { get; set; }
    [Parameter] public EventCallback<TableRequestArgs> FetchTableItemsCallback { get; set; }
    [Parameter] public EventCallback<TableRequestArgs> PerformServerRequest { get; set; }
    [Parameter] public EventCallback<TableRequestArgs> TableRequestCallback { get; set; }
    [Parameter] public EventCallback<TableRequestArgs> OnRequest { get; set; }
    [Parameter] public EventCallback<TableRequestArgs> RequestData { get; set; }

    // The columns.
    [Parameter] public List<TableColumnHeaderModel> TableColumnHeaders { get; set; }
    [Parameter] public List<TableColumnHeaderModel> ColumnHeaders { get; set; }
    [Parameter] public List<TableColumnHeaderModel> TableHeaders { get; set; }

    // Classes of the header row.
    [Parameter] public string TableHeaderCssClasses { get; set; }
    [Parameter] public string HeaderRowClass { get; set; }
    [Parameter] public string HeaderCssClasses { get; set; }
    [Parameter] public string HeaderClass { get; set; }
    [Parameter] public string HeaderRowCssClasses { get; set; }
    [Parameter] public string HeaderRowClasses { get; set; }
    [Parameter] public string TableRowColumnCss { get; set; }
    [Parameter] public string RowCssClass { get; set; }
    [Parameter] public string HeaderColumnCssClass { get; set; }

    // Classes of the body.
    [Parameter] public string BodyCssClasses { get; set; }
    [Parameter] public string BodyClass { get; set; }
    [Parameter] public string RowClass { get; set; }

    // The cells of one row.
    [Parameter] public RenderFragment<T> RowTemplate { get; set; }
    [Parameter] public RenderFragment<T> TableRowTemplate { get; set; }
    [Parameter] public RenderFragment<T> ColumnFragment { get; set; }
    [Parameter] public RenderFragment<T> ChildContent { get; set; }

    // What an expanded row shows, and which rows expand (all, when not given).
    [Parameter] public RenderFragment<T> ExpandedRowTemplate { get; set; }
    [Parameter] public RenderFragment<T> ExpandableComponentFragment { get; set; }
    [Parameter] public Func<T, bool> IsExpandableRow { get; set; }
    [Parameter] public Func<T, bool> IsExpandable { get; set; }

    // Paging.
    [Parameter] public List<int> PageSizeOptions { get; set; }
    [Parameter] public List<int> DefaultPageSizeOptions { get; set; }
    [Parameter] public int? PageSize { get; set; }
    [Parameter] public int? DefaultPageSize { get; set; }
    [Parameter] public int? DefaultTableSize { get; set; }
    /// <summary>
    /// The number of page links in the pager window; PageWindow treats values below 1 as 1.
    /// </summary>
    [Parameter] public int VisiblePages { get; set; } = 5;
    [Parameter] public bool ShowPagination { get; set; } = true;

    // Sorting.
    [Parameter] public SortFilter DefaultSortFilter { get; set; }
    [Parameter] public SortFilter SortFilter { get; set; }
    /// <summary>Sorts the loaded items here instead of leaving the sort to the fetch callback.</summary>
    [Parameter] public bool DoClientSideSort { get; set; }

    // Look.
    [Parameter] public string EmptyStateMessage { get; set; }
    [Parameter] public bool IsTableEmpty { get; set; }
    [Parameter] public bool HideHeaders { get; set; }
    [Parameter] public bool IsResponsive { get; set; }

    /// <summary>
    /// Used only when no page size parameter and no size option list is given.
    /// </summary>
    private const int FallbackPageSize = 10;

    /// <summary>
    /// Blocks paging and sorting while a load is pending; it stays true until the newest load
    /// finishes.
    /// </summary>
    protected bool isLoading;
    /// <summary>
    /// Counts loads so that only the latest one clears isLoading; an older load finishing late
    /// leaves the spinner to the newer one.
    /// </summary>
    private int loadVersion;
    protected int currentPage = 1;
    private int pageSize;
    private SortFilter currentSort;
    /// <summary>
    /// Maps a page number to the token received with the page before it, sent back when that page
    /// is requested, so moving forward or back to a reached page reuses it.
    /// </summary>
    private readonly Dictionary<int, string> continuationTokens = new();
    /// <summary>
    /// Indexes of expanded rows within the shown page; cleared whenever the shown items change,
    /// since the indexes would then point at other items.
    /// </summary>
    private readonly HashSet<int> expandedRows = new();
    /// <summary>
    /// The collection last seen in OnParametersSet, compared by reference to spot a new page from
    /// the parent.
    /// </summary>
    private PagedCollection<T> shownCollection;

    /// <summary>True while the table waits for its page to load.</summary>
    public bool IsLoading => isLoading;

    /// <summary>The page, size and sort of the last load.</summary>
    public TableRequestArgs TableRequestArgs { get; private set; }

    /// <summary>
    /// Items takes precedence over the other aliases; for example, if both Items and Data are set,
    /// Data is ignored.
    /// </summary>
    protected PagedCollection<T> Collection => Items ?? PagedCollection ?? TableSource ?? Data ?? CollectionToDisplay;

    /// <summary>
    /// If no alias has a delegate, FirstOrDefault yields the default callback, whose HasDelegate is
    /// false, and FetchItems then only toggles the spinner.
    /// </summary>
    private EventCallback<TableRequestArgs> FetchCallback => new[]
    {
        FetchItemsEventCallback, OnFetchItems, OnFetchData, FetchItemsEvent, FetchTableItemsCallback,
        PerformServerRequest, TableRequestCallback, OnRequest, RequestData
    }.FirstOrDefault(callback => callback.HasDelegate);

    private List<TableColumnHeaderModel> Columns => TableColumnHeaders ?? ColumnHeaders ?? TableHeaders ?? [];

    private string HeaderCss => TableHeaderCssClasses ?? HeaderRowClass ?? HeaderCssClasses ?? HeaderClass
        ?? HeaderRowCssClasses ?? HeaderRowClasses ?? TableRowColumnCss ?? RowCssClass ?? HeaderColumnCssClass;

    private string BodyCss => BodyCssClasses ?? BodyClass;

    protected RenderFragment<T> Row => RowTemplate ?? TableRowTemplate ?? ColumnFragment ?? ChildContent;

    private RenderFragment<T> ExpandedRow => ExpandedRowTemplate ?? ExpandableComponentFragment;

    /// <summary>
    /// Without a predicate, every row can expand.
    /// </summary>
    private Func<T, bool> CanExpand => IsExpandableRow ?? IsExpandable ?? (_ => true);

    private List<int> SizeOptions => PageSizeOptions ?? DefaultPageSizeOptions;

    protected override void OnInitialized()
    {
        // Order of precedence, e.g. PageSize and DefaultPageSize null with DefaultTableSize 25
        // gives 25.
        pageSize = PageSize ?? DefaultPageSize ?? DefaultTableSize ?? SizeOptions?.FirstOrDefault() ?? FallbackPageSize;
        currentSort = DefaultSortFilter ?? SortFilter;
    }

    /// <summary>
    /// The first load waits for the first render, so the table is drawn with its spinner before the
    /// parent is asked for data.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await FetchItems(1);
        }
    }

    /// <summary>
    /// Loads a page through the fetch callback (page 1 unless told) and shows it.
    /// </summary>
    public async Task FetchItems(int pageNumber = 1)
    {
        // Taking a new version before any await lets a later call supersede this one.
        var version = ++loadVersion;
        // The direction is judged against the page before the change: from page 2, asking for 3
        // gives Next, 1 gives Previous and 2 gives null.
        var seekOperation = pageNumber > currentPage ? "Next" : pageNumber < currentPage ? "Previous" : null;
        // Page numbers below 1 become 1.
        currentPage = Math.Max(pageNumber, 1);
        expandedRows.Clear();
        isLoading = true;
        // Render now so the spinner shows while the callback runs.
        await InvokeAsync(StateHasChanged);

        try
        {
            var callback = FetchCallback;
            if (callback.HasDelegate)
            {
                // The args are kept in TableRequestArgs before the callback runs; the token is the
                // one stored for this page, or null for a page not reached through a token.
                await callback.InvokeAsync(TableRequestArgs = new TableRequestArgs
                {
                    PageNumber = currentPage,
                    PageSize = pageSize,
                    SortFilter = currentSort,
                    ContinuationToken = continuationTokens.GetValueOrDefault(currentPage),
                    SeekOperation = seekOperation
                });
            }
        }
        finally
        {
            // Only the newest load ends the loading state; this block also runs when the callback
            // throws.
            if (version == loadVersion)
            {
                isLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    /// <summary>Forgets the continuation tokens of the pages seen so far (the list changed).</summary>
    public void ClearContinuationTokens()
    {
        // After this, pages past the first are requested without a token until new ones arrive.
        continuationTokens.Clear();
    }

    protected override void OnParametersSet()
    {
        var collection = Collection;
        // Only a new collection reference counts as a new page; the same object changed in place
        // keeps the expanded rows and stores no token.
        if (!ReferenceEquals(collection, shownCollection))
        {
            shownCollection = collection;
            expandedRows.Clear();
            if (collection is not null && !string.IsNullOrEmpty(collection.ContinuationToken))
            {
                // The token received with the current page leads to the next one, e.g. a token
                // received on page 3 is stored under 4.
                continuationTokens[currentPage + 1] = collection.ContinuationToken;
            }
        }
    }

    /// <summary>
    /// A fresh list on each read, so the sorted and paged views below never reorder the parent's
    /// collection.
    /// </summary>
    protected List<T> AllItems => Collection?.Items?.ToList() ?? [];

    /// <summary>A collection holding more items than a page is paged here.</summary>
    private bool PagedOnClient => AllItems.Count > pageSize;

    protected List<T> ShownItems
    {
        get
        {
            IEnumerable<T> items = AllItems;
            // Sorting needs both the flag and a property name; the sort key is read by reflection
            // along a dotted path.
            if (DoClientSideSort && !string.IsNullOrEmpty(currentSort?.PropertyName))
            {
                items = currentSort.AscendingOrder
                    ? items.OrderBy(item => ReadProperty(item, currentSort.PropertyName))
                    : items.OrderByDescending(item => ReadProperty(item, currentSort.PropertyName));
            }
            if (PagedOnClient)
            {
                // E.g. 23 items at page size 10 on page 3: skips 20 and takes the last 3.
                items = items.Skip((currentPage - 1) * pageSize).Take(pageSize);
            }
            return items.ToList();
        }
    }

    protected int TotalPages
    {
        get
        {
            if (PagedOnClient)
            {
                // E.g. 23 items at size 10 gives Ceiling(2.3) = 3 pages.
                return (int)Math.Ceiling(AllItems.Count / (double)pageSize);
            }
            var collection = Collection;
            if (collection is null)
            {
                return 0;
            }
            var totalPages = collection.TotalPages;
            // When the server gives a count but no page count, the pages are derived, e.g.
            // TotalCount 45 at size 20 gives 3.
            if (totalPages == 0 && collection.TotalCount > 0)
            {
                totalPages = (int)Math.Ceiling(collection.TotalCount / (double)pageSize);
            }
            // With a next page, the total is at least one past the current page, so the pager can
            // offer it even when the server reports no total.
            return collection.HasNextPage ? Math.Max(totalPages, currentPage + 1) : Math.Max(totalPages, currentPage);
        }
    }

    /// <summary>
    /// In memory the total is exact; otherwise the server's HasNextPage flag also allows moving on.
    /// </summary>
    protected bool HasNext => PagedOnClient ? currentPage < TotalPages : (Collection?.HasNextPage ?? false) || currentPage < TotalPages;

    protected IEnumerable<int> PageWindow
    {
        get
        {
            var total = TotalPages;
            var visible = Math.Max(VisiblePages, 1);
            // Centres the window on the current page, then shifts it back when it runs past the
            // last page: with 5 visible, page 9 of 10 gives first 7 and last 10, then first 6, so
            // pages 6 to 10.
            var first = Math.Max(1, currentPage - visible / 2);
            var last = Math.Min(total, first + visible - 1);
            first = Math.Max(1, last - visible + 1);
            // With a total of 0, last is 0, first is 1 and the window is empty.
            return last >= first ? Enumerable.Range(first, last - first + 1) : [];
        }
    }

    private int ColumnCount => Columns.Count + (ExpandedRow is not null ? 1 : 0);

    protected async Task GoToPage(int pageNumber)
    {
        // Ignores page numbers below 1, the current page and any click while loading.
        if (pageNumber < 1 || pageNumber == currentPage || isLoading)
        {
            return;
        }
        // Pages held in memory switch without calling back; only the page index and expanded rows
        // change.
        if (PagedOnClient)
        {
            currentPage = pageNumber;
            expandedRows.Clear();
            return;
        }
        await FetchItems(pageNumber);
    }

    private async Task ChangePageSize(ChangeEventArgs e)
    {
        // Non-numeric and non-positive values are ignored; a new size drops the stored tokens and
        // restarts at page 1.
        if (int.TryParse(e.Value?.ToString(), out var size) && size > 0)
        {
            pageSize = size;
            ClearContinuationTokens();
            await FetchItems(1);
        }
    }

    private async Task Sort(TableColumnHeaderModel column)
    {
        if (!column.IsSortable || string.IsNullOrEmpty(column.FieldName) || isLoading)
        {
            return;
        }
        // Clicking the sorted column flips its direction; any other column starts a new sort with
        // the direction CreateNew gives by default.
        currentSort = currentSort is not null && currentSort.PropertyName == column.FieldName
            ? Models.SortFilter.CreateNew(column.FieldName, !currentSort.AscendingOrder)
            : Models.SortFilter.CreateNew(column.FieldName);

        // An in-memory sort just returns to page 1; ShownItems reorders on the next render.
        if (DoClientSideSort)
        {
            currentPage = 1;
            expandedRows.Clear();
            return;
        }
        // A server sort changes which items every page holds, so the tokens are dropped before
        // page 1 is reloaded.
        ClearContinuationTokens();
        await FetchItems(1);
    }

    private void ToggleRow(int index)
    {
        // Remove returns false when the row was collapsed, so one call toggles both ways.
        if (!expandedRows.Remove(index))
        {
            expandedRows.Add(index);
        }
    }

    private string SortIndicator(TableColumnHeaderModel column)
    {
        if (currentSort is null || currentSort.PropertyName != column.FieldName)
        {
            return string.Empty;
        }
        // An up triangle for ascending and a down triangle for descending, each after a space.
        return currentSort.AscendingOrder ? " \u25B2" : " \u25BC";
    }

    private static object ReadProperty(T item, string path)
    {
        object value = item;
        // Walks a dotted path such as "Customer.Name", matching each name case-insensitively; a
        // missing property or a null along the way gives null.
        foreach (var name in path.Split('.'))
        {
            if (value is null)
            {
                return null;
            }
            var property = value.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            value = property?.GetValue(value);
        }
        // Comparable values sort as they are; any other value sorts by its text.
        return value as IComparable ?? value?.ToString();
    }
}
