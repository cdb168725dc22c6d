/*
 * Mains practice data the views bind to: each [ObservableProperty] field gets a generated public
 * property that raises change notifications, so bound views update when it is set.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    /// <summary>
    /// A course's mains practice: its limits and subjects, and what remains for today.
    /// </summary>
    public partial class MainsTestPracticeModel : ObservableObject
    {
        [ObservableProperty]
        public CourseModel course;
        /// <summary>
        /// Nullable, so a missing count is different from zero remaining; check for null before
        /// comparing.
        /// </summary>
        [ObservableProperty]
        public int? mains_practice_remaining_no_of_question;
        [ObservableProperty]
        public int? mains_practice_remaining_submission_per_day;
    }

    public partial class SubjectList : ObservableObject
    {
        [ObservableProperty]
        public string id;
        [ObservableProperty]
        public string name;

        /// <summary>
        /// Returns the generated Name property, so a picker or list bound to SubjectList objects
        /// shows each subject's name.
        /// </summary>
        public override string ToString() => Name;
    }

    /// <summary>
    /// An answer sheet uploaded for mains practice.
    /// </summary>
    public partial class SubmissionList : ObservableObject
    {
        [ObservableProperty]
        public string id;
        [ObservableProperty]
        public string subject_name;
        [ObservableProperty]
        public string file_url;
        [ObservableProperty]
        public string created_on;
    }

    public partial class McqTestList : ObservableObject
    {
        /// <summary>
        /// Starts empty, so a new model has a list to bind to before any tests arrive.
        /// </summary>
        [ObservableProperty]
        public List<McqTestItem> mcq_test_list = new();
    }
}
