using BaseRazorClassLibrary.Enums;

namespace BaseRazorClassLibrary.Shared.Extensions;

/// <summary>How the dialogs and notices show their kind.</summary>
public static class DialogIconExtensions
{
    /// <summary>The Bootstrap colour name of a notice type.</summary>
    public static string ToColorName(this NoticeType type) => type switch
    {
        NoticeType.Primary => "primary",
        NoticeType.Warning => "warning",
        NoticeType.Danger => "danger",
        _ => "info"
    };

    /// <summary>The symbol and colour a confirmation dialog shows for an icon type (no symbol for None).</summary>
    public static (string Symbol, string Color) ToSymbol(this IconType type) => type switch
    {
        IconType.None => (null, null),
        IconType.Question => ("?", "primary"),
        IconType.Export => ("\u2197", "primary"),
        IconType.Solid => ("!", "primary"),
        _ => ("!", "warning")
    };
}
