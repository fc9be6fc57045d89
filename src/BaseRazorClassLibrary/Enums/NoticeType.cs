namespace BaseRazorClassLibrary.Enums;

/// <summary>The kind of a <see cref="BaseRazorClassLibrary.Shared.Notice"/>, which gives its colour.</summary>
public enum NoticeType
{
    Info,
    Primary,
    Warning,
    Danger
}
