/*
 * Picks the view template for each course tab from the tab's content-type string. Any tab whose
 * type is not recognised gets DefaultCase, so a new backend type still renders.
 */
using LantaVia.ApiService.NetworkModels;

namespace LantaVia.Views.CorePages.CourseDetails
{
    public class CourseTabItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CourseDetails { get; set; }
        public DataTemplate LiveClass { get; set; }
        public DataTemplate MainsTest { get; set; }
        public DataTemplate PrelimsTest { get; set; }
        public DataTemplate DefaultCase { get; set; }
        public DataTemplate McqTest { get; set; }
        public DataTemplate MainsTestPractice { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if(item is TabModel tab)
            {
                // Matching is exact and case-sensitive. For example, "LIVE_CLASS" gives LiveClass,
                // but "live_class" falls through to DefaultCase.
                return tab.Tab_content_type switch
                {
                    "SUBJECTIVE_TEST" => MainsTest,
                    "OBJECTIVE_TEST" => PrelimsTest,
                    "LIVE_CLASS" => LiveClass,
                    "COURSE_CONTENT" => CourseDetails,
                    "MAINS_PRACTICE" => MainsTestPractice,
                    "MCQ_TEST" => McqTest,
                    _ => DefaultCase,
                };
            }
            // Items that are not a TabModel get no template, even though the return type is
            // non-nullable.
            return null!;
        }
    }
}
