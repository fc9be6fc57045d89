namespace Generic.RazorClassLibrary.Enums;

/// <summary>
/// Whether the Generic offer form creates a new offer or edits an existing one.
/// </summary>
public enum GenericOfferFormMode
{
    Create,
    Edit
}
