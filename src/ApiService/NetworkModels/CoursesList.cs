/*
 * Pairs a course collection with a live class collection; both start null and are replaced through
 * generated notifying properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class CoursesList: ObservableObject
    {
        [ObservableProperty]
        public ObservableCollection<CoursesModel> course_list;
        [ObservableProperty]
        public ObservableCollection<LiveClass> live_class_list;
    }
}
