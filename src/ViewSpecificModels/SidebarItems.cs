/*
 * Bindable sidebar entry whose fields become change-notifying properties through the toolkit's
 * generator, so the view restyles an entry when its selection, colours, images or visibility
 * change. Static colours supply the palette.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ViewSpecificModels;
public partial class SidebarItems : ObservableObject
{
    /// <summary>
    /// These are static and not readonly, so reassigning one affects every item that reads it
    /// later.
    /// </summary>
    public static Color DARK = Color.FromArgb("044FC0");
    public static Color LIGHT = Color.FromArgb("#E8EAF0");
    public static Color NORMAL = Colors.Black;

    [ObservableProperty]
    public string title;
    [ObservableProperty]
    public Color selectedColor = Colors.Black;
    [ObservableProperty]
    public Color backgroundColor = Colors.Transparent;
    [ObservableProperty]
    public Color indicatorColor = Colors.Transparent;
    [ObservableProperty]
    public string imageName;
    [ObservableProperty]
    public string selectedImage;
    [ObservableProperty]
    public string unselectedImage;
    [ObservableProperty]
    public string route;
    [ObservableProperty]
    public bool isSelected;
    /// <summary>
    /// Entries start visible until this is set to false.
    /// </summary>
    [ObservableProperty]
    public bool isVisible = true;
   
}
