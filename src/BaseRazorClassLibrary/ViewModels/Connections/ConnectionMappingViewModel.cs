using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.ViewModels.Connections;

/// <summary>
/// A portal entity's mapping to an entity of a connection (e.g. a customer to an Autotask company): the value the user
/// picks (<see cref="ValueToMap"/>, shown as <see cref="TextToDisplayIfMapped"/>) becomes the mapped value when saved.
/// </summary>
public abstract class ConnectionMappingViewModel
{
    /// <summary>The connection entity's id picked to map.</summary>
    [JsonIgnore]
    public string ValueToMap { get; set; }

    /// <summary>The text shown for the picked or mapped connection entity.</summary>
    [JsonIgnore]
    public string TextToDisplayIfMapped { get; set; }

    /// <summary>Whether the entity is mapped to a connection entity.</summary>
    [JsonIgnore]
    public bool IsMapped => !string.IsNullOrWhiteSpace(MappedValue);

    /// <summary>The mapped connection entity's id.</summary>
    protected abstract string MappedValue { get; set; }

    /// <summary>The mapped connection entity's name.</summary>
    protected abstract string MappedText { get; set; }

    /// <summary>Shows the mapped connection entity as the picked one.</summary>
    public void SetValueToMapWhenIsMapped()
    {
        ValueToMap = MappedValue;
        TextToDisplayIfMapped = MappedText;
    }

    /// <summary>Makes the picked connection entity the mapped one, before saving the mapping.</summary>
    public void SetMappedPropertyAndDisplayText()
    {
        MappedValue = ValueToMap;
        MappedText = TextToDisplayIfMapped;
    }

    /// <summary>Undoes <see cref="SetMappedPropertyAndDisplayText"/> when the mapping could not be saved.</summary>
    public void ResetMappedPropertyAndDisplayText()
    {
        MappedValue = null;
        MappedText = null;
    }
}
