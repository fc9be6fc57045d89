/*
 * One table header column, built through two CreateNew overloads that differ in whether a field
 * name is given.
 */
namespace BaseRazorClassLibrary.Models;

/// <summary>One column of a table's header.</summary>
public class TableColumnHeaderModel
{
    public string ColumnDisplayName { get; set; }

    /// <summary>The property the column sorts by.</summary>
    public string FieldName { get; set; }

    public string WidthCss { get; set; }

    public bool IsSortable { get; set; }

    public bool IncludeInfoIcon { get; set; }

    public string InfoText { get; set; }

    /// <summary>
    /// Builds a column with no field to sort by.
    /// </summary>
    public static TableColumnHeaderModel CreateNew(string name, string widthCss)
    {
        // Forwards an empty field name and leaves every optional argument at its default: not
        // sortable, no info icon and empty info text.
        return CreateNew(name, string.Empty, widthCss);
    }

    /// <summary>
    /// Only the name, field name and width are required. isSortable and includeInfoIcon default to
    /// false, and infoText defaults to an empty string rather than null.
    /// </summary>
    public static TableColumnHeaderModel CreateNew(string name, string fieldName, string widthCss,
        bool isSortable = false, bool includeInfoIcon = false, string infoText = "")
    {
        return new TableColumnHeaderModel
        {
            ColumnDisplayName = name,
            FieldName = fieldName,
            WidthCss = widthCss,
            IsSortable = isSortable,
            IncludeInfoIcon = includeInfoIcon,
            InfoText = infoText
        };
    }
}
