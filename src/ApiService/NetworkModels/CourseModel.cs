/*
 * Holds one course as read from JSON, with each field mapped to a snake_case key by JsonProperty.
 * The ObservableProperty attribute has the MVVM toolkit generate a change-notifying property for
 * each field, so views can bind to it. Feature switches, limits and counts are nullable, so a key
 * missing from the JSON leaves them null rather than false or zero.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System.Collections.Generic;
using LantaVia.Converters;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class CourseModel : ObservableObject
    {
        [JsonProperty("id")]
        [ObservableProperty]
        public string id;

        [JsonProperty("title")]
        [ObservableProperty]
        public string title;

        [JsonProperty("course_content")]
        [ObservableProperty]
        public bool? course_content;

        [JsonProperty("live_class")]
        [ObservableProperty]
        public bool? live_class;

        [JsonProperty("subjective_test")]
        [ObservableProperty]
        public bool? subjective_test;

        [JsonProperty("mcq_test")]
        [ObservableProperty]
        public bool? mcq_test;

        /// <summary>
        /// Tab keys in display order, held separately from tab_list; nothing in this class ties the
        /// two lists together.
        /// </summary>
        [JsonProperty("course_tab_order")]
        [ObservableProperty]
        public List<string> course_tab_order;

        [JsonProperty("mains_practice")]
        [ObservableProperty]
        public bool? mains_practice;

        [JsonProperty("tagline")]
        [ObservableProperty]
        public string tagline;

        [JsonProperty("details")]
        [ObservableProperty]
        public string details;

        [JsonProperty("pricing_model")]
        [ObservableProperty]
        public string pricing_model;

        /// <summary>
        /// A null limit means the JSON gave no value, which differs from an explicit zero.
        /// </summary>
        [JsonProperty("mains_practice_max_no_of_question")]
        [ObservableProperty]
        public int? mains_practice_max_no_of_question;

        [JsonProperty("mains_practice_max_submission_per_day")]
        [ObservableProperty]
        public int? mains_practice_max_submission_per_day;

        [JsonProperty("tab_list")]
        [ObservableProperty]
        public List<TabModel> tab_list;

        /// <summary>
        /// A double, so fractional limits such as 2.5 megabytes keep their value when parsed.
        /// </summary>
        [JsonProperty("mains_practice_answer_file_size_limit_in_mb")]
        [ObservableProperty]
        public double? mains_practice_answer_file_size_limit_in_mb;

        [JsonProperty("mains_practice_answer_file_page_count_limit")]
        [ObservableProperty]
        public int? mains_practice_answer_file_page_count_limit;

        [JsonProperty("subject_list")]
        [ObservableProperty]
        public List<SubjectList> subject_list;

        [JsonProperty("submission_list")]
        [ObservableProperty]
        public List<SubmissionList> submission_list;
    }
}
