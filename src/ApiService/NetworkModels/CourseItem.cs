/*
 * Wraps a list of folder entries as one observable property, initially null.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class CourseItem : ObservableObject
    {
        [ObservableProperty]
        public List<CourseFolderItem> item_list;
    }
}
