/*
 * Holds a course, its item list and a breadcrumb trail; the toolkit generates a notifying public
 * property from each marked field, such as Folder_name from folder_name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
 
namespace LantaVia.ApiService.NetworkModels
{
    public partial class Breadcrumb : ObservableObject
    {
        [ObservableProperty]
        private string id;
        [ObservableProperty]
        private string folder_name;
        [ObservableProperty]
        private string item_type;
        
    }
    public partial class CourseDetailsModel : ObservableObject
    {
        [ObservableProperty]
        public Course course;
       
        [ObservableProperty]
        public CourseItem course_item;
        [ObservableProperty]
        public List<Breadcrumb> breadcrumb_list;
    }
}
