using Microsoft.AspNetCore.Components;

namespace BaseRazorClassLibrary.Partials;

/// <summary>
/// The parameters of a named count tile.
/// </summary>
public abstract class CountTileBase : ComponentBase
{
    [Parameter]
    public int? Count { get; set; }

    [Parameter]
    public string CssClasses { get; set; }
}
