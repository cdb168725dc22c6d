using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.Models;

public partial class UploadZipPresignedResponse : ObservableObject
{
    /// <summary>
    /// Url holds the address returned for uploading a zip file.
    /// </summary>
    [ObservableProperty]
    public partial string Url { get; set; }

    /// <summary>
    /// For a visit log's zip: the names of the two key files packed with the logs, and the address
    /// the zip is put to.
    /// </summary>
    [ObservableProperty]
    public partial string? ClientPrimaryKeyFileName { get; set; }

    [ObservableProperty]
    public partial string? ClientSecondaryKeyFileName { get; set; }

    [ObservableProperty]
    public partial string? ClientPreSignedZipFileUrl { get; set; }
}
