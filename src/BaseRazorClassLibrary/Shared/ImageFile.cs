using Microsoft.AspNetCore.Components.Forms;

namespace BaseRazorClassLibrary.Shared;

/// <summary>An image chosen in the browser: the file to upload and a preview of it.</summary>
public class ImageFile
{
    public ImageFile()
    {
    }

    /// <param name="name">The name of the setting or field the image is for.</param>
    /// <param name="preview">The image as a data URL ("data:{type};base64,...") or without its "data:" prefix.</param>
    /// <param name="file">The file to upload.</param>
    /// <param name="contentType">The image's MIME type.</param>
    public ImageFile(string name, string preview, IBrowserFile file, string contentType)
    {
        Name = name;
        Base64Uri = preview is not null && preview.StartsWith("data:", StringComparison.Ordinal) ? preview["data:".Length..] : preview;
        File = file;
        ContentType = contentType;
    }

    public string Name { get; set; }

    /// <summary>The image as "{type};base64,{data}": put "data:" in front for an img src.</summary>
    public string Base64Uri { get; set; }

    public IBrowserFile File { get; set; }

    public string ContentType { get; set; }
}
