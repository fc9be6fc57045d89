namespace BaseRazorClassLibrary.Enums;

/// <summary>The icon a confirmation dialog shows above its message.</summary>
public enum IconType
{
    Default,
    None,
    Warning,
    Question,
    Solid,
    Export
}
