namespace BaseRazorClassLibrary.Models;

/// <summary>What a table asks its page to load: the page, its size, the sort and (for lists paged by token) where to continue.</summary>
public class TableRequestArgs
{
    public int PageNumber { get; set; }

    public int PageSize { get; set; }

    public SortFilter SortFilter { get; set; }

    /// <summary>The continuation token that leads to the requested page, if the list is paged by token.</summary>
    public string ContinuationToken { get; set; }

    /// <summary>"Next" or "Previous": the direction of the move from the page shown before.</summary>
    public string SeekOperation { get; set; }
}
