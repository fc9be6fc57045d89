/*
 * Tracks a requested file from NotRequested through Queued and Processing to Available or Failed.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class FileStatus : Enumeration<FileStatus>
{
    /// <summary>
    /// NotRequested is the Id 0 value, the status before any request is made.
    /// </summary>
    public static readonly FileStatus NotRequested = new(0, nameof(NotRequested));
    public static readonly FileStatus Queued = new(1, nameof(Queued));
    public static readonly FileStatus Processing = new(2, nameof(Processing));
    public static readonly FileStatus Available = new(3, nameof(Available));
    public static readonly FileStatus Failed = new(4, nameof(Failed));

    private FileStatus(int id, string name) : base(id, name) { }
}
