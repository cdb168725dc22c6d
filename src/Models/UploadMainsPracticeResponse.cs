/*
 * Observable file id, URL, message, name and size; the toolkit generates properties from the
 * fields, and only fileName starts as a non-null string.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.Models;

public partial class UploadMainsPracticeResponse : ObservableObject
{
    [ObservableProperty]
    public string file_id;

    [ObservableProperty]
    public string file_url;

    [ObservableProperty]
    public string message;

    [ObservableProperty]
    public string fileName = "";

    [ObservableProperty]
    private double fileSize;
}
