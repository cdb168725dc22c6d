using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.Models;

public partial class UploadZipPresignedResponse : ObservableObject
{
    /// <summary>
    /// Url holds the address returned for uploading a zip file.
    /// </summary>
    [ObservableProperty]
    public partial string Url { get; set; }
}
