namespace BaseRazorClassLibrary.Models;

/// <summary>
/// One page of a list, as the API returns it: the page's items and where the page sits in the whole list.
/// </summary>
public class PagedCollection<T>
{
    public IEnumerable<T> Items { get; set; } = [];

    public PaginationParameters PaginationParameters { get; set; }

    public int TotalPages { get; set; }

    public int TotalCount { get; set; }

    /// <summary>The token that continues the list after this page, for lists paged by continuation token.</summary>
    public string ContinuationToken { get; set; }

    public bool HasNextPage => !string.IsNullOrEmpty(ContinuationToken)
        || (PaginationParameters is not null && PaginationParameters.PageNumber < TotalPages);

    /// <summary>Puts a whole list in one collection (the table pages it on the client).</summary>
    public static PagedCollection<T> ToPageCollection(IEnumerable<T> items)
    {
        var list = items?.ToList() ?? [];
        return new PagedCollection<T>
        {
            Items = list,
            PaginationParameters = new PaginationParameters { PageNumber = 1, PageSize = list.Count },
            TotalPages = 1,
            TotalCount = list.Count
        };
    }
}
