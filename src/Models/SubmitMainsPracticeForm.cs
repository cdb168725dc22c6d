/*
 * Observable form carrying a subject id, a file id and a question count, each kept as a string.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.Models
{
    public partial class SubmitMainsPracticeForm : ObservableObject
    {
        [ObservableProperty]
        public partial string Subject_id { get; set; }

        [ObservableProperty]
        public partial string File_id { get; set; }

        [ObservableProperty]
        public partial string No_of_questions { get; set; }
    }
}
