/*
 * Observable record of one study-material activity: the activity type, the course, item, material
 * and file ids, a download size and a time. All are held as strings, so this model checks no
 * number or date format.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.Models;

public partial class StudyMaterialLogModel : ObservableObject
{
    [ObservableProperty]
    public partial string Activity_type { get; set; }

    [ObservableProperty]
    public partial string Course_id { get; set; }

    [ObservableProperty]
    public partial string Course_item_id { get; set; }

    [ObservableProperty]
    public partial string Study_material_id { get; set; }

    [ObservableProperty]
    public partial string Study_material_file_id { get; set; }

    [ObservableProperty]
    public partial string Download_size { get; set; }

    [ObservableProperty]
    public partial string Activity_datetime { get; set; }
}
