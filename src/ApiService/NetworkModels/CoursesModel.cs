/*
 * Observable course record whose fields become change-notifying properties. Two courses are equal
 * when both Title and Id match. Hashing uses Id alone, so equal courses share a hash.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class CoursesModel : ObservableObject
    {
        [ObservableProperty]
        public string id = "";

        [ObservableProperty]
        public string title;

        [ObservableProperty]
        public string image_url;

        [ObservableProperty]
        public string details;

        [ObservableProperty]
        public string pricing_model;

        [ObservableProperty]
        public string start_date_time;

        [ObservableProperty]
        public string enrolled_on;

        [ObservableProperty]
        public string expires_on;

        [ObservableProperty]
        public string expiry_date_time;

        [ObservableProperty]
        public string created_on;

        [ObservableProperty]
        public double percentage_completed;

        [ObservableProperty]
        public string tagline;

        [ObservableProperty]
        public bool? is_locked = false;

        /// <summary>
        /// Starts as an empty instance, so it is non-null unless something overwrites it.
        /// </summary>
        [ObservableProperty]
        public LockedCourseDetails? btn = new();

        public override bool Equals(object obj)
        {
            // obj must be a CoursesModel or null. A null obj ends up comparing Id with null, which
            // returns false. For example, Titles null and "" with the same Id "7" are equal.
            var course = (CoursesModel)obj;
            // A missing Title counts as empty; two courses match only when both Title and Id
            // agree.
            if ((this.Title ?? "").Equals(course?.Title ?? ""))
            {
                return this.Id.Equals(course?.Id);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Id defaults to "", so this only throws if Id is later set to null.
            return this.Id.GetHashCode();
        }
    }
}
