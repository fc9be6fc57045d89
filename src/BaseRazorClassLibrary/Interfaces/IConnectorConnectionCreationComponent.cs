namespace BaseRazorClassLibrary.Interfaces;

/// <summary>
/// A connector's part of the connection creation form.
/// </summary>
public interface IConnectorConnectionCreationComponent
{
    /// <summary>
    /// Validates the connector's own fields and writes them into the connection being created.
    /// </summary>
    bool ValidatesCreationFormAndUpdatesModelSpecificData();
}
