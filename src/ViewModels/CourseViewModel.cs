/*
 * Fetches the course catalogue and live classes through the course API service, exposes them as
 * observable properties for a MAUI page, and filters them in place as the search text changes.
 * GetCoursesList sets PageLoadingStatus, stores the reply's data as CourseListItems and copies its
 * course and live class entries into separate original collections. The generated change hook for
 * CourseSearch then adds entries to or removes them from CourseListItems' two lists by comparing
 * them with those originals. GetUserInfo only asks the login service for personal data, and Report
 * passes anomaly data on to the user log service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.ViewModels.FunctionalityInterfaces;
using LantaVia.Extenstions;

namespace LantaVia.ViewModels
{
    public partial class CourseViewModel : ObservableObject, IAnomalyReporter
    {
        //Initialize the services and the view's page loading status. Setting page loading status to loading.
        private readonly CourseApiService _courseApi;
        private readonly UserLogApiService _userLogApiService;
        private readonly LoginAndAuthService _loginAndAuth;
        [ObservableProperty]
        public CoursesList courseListItems;
        [ObservableProperty]
        public List<LiveClass> liveClassListItems;
        [ObservableProperty]
        public ObservableCollection<LiveClass> liveClassOriginalList;
        [ObservableProperty]
        public ObservableCollection<CoursesModel> courseListOriginal; //This is what holds the original list that the courseListItems are drawn from. This was implemented so that we can do a search bar. The main container is cleared out each time the search bar is updated so to solve this this original copy is used as a way to be able to retrieve the whole original list to match the search result to.
        /// <summary>
        /// Holds a Status enum name as text, such as "Loading", "Success" or "Error"; the
        /// constructor starts it at "Loading".
        /// </summary>
        [ObservableProperty]
        public string pageLoadingStatus;
        [ObservableProperty]
        public string courseSearch;
        //Constructor with required dependencies for executing the required function without accessing http client directly from this model.
        public CourseViewModel(CourseApiService service, UserLogApiService loggerService, LoginAndAuthService loginService)
        {
            _courseApi = service;
            _userLogApiService = loggerService;
            _loginAndAuth = loginService;
            // Fields are set directly, so no change notifications fire during construction, and
            // the search hook finds empty originals rather than null ones before the first load.
            courseListItems = new CoursesList();
            liveClassListItems = [];
            liveClassOriginalList = [];
            courseListOriginal = [];
            pageLoadingStatus = Status.Loading.ToString();
            courseSearch = "";
            
        }
        public async Task GetUserInfo()
        {
            try
            {
                // Any exception from the personal info call is swallowed, so callers cannot tell
                // whether it succeeded.
                await _loginAndAuth.GetPersonalInfo();
            }
            catch (Exception exception)
            {
                //Do NOT do anything here if an error occurs.
            }

            
        }
        public async Task GetCoursesList()
        {
            // Reset to loading on every call, reloads included, so the page shows progress until
            // one of the three branches below sets Success or Error.
            PageLoadingStatus = Status.Loading.ToString();
            Resource<CoursesList> coursesList = await _courseApi.GetCoursesList();
            if (coursesList.Status == Status.Success && coursesList.Data != null)
            {
                if (CourseListItems != null && CourseListItems.Course_list != null) //Clear if we aren't loading the page for the first time
                {
                    CourseListItems.Course_list.Clear();
                    // Refills the list of the object currently on screen with the new courses
                    // before the whole object is replaced below.
                    coursesList?.Data.Course_list.ToList().ForEach(course =>
                    {
                        CourseListItems.Course_list.Add(course);
                    });
                }
                if (coursesList != null)
                {
                    // From here CourseListItems is the reply's own object, so the search hook
                    // later edits the reply's Course_list and Live_class_list directly, while the
                    // originals keep separate collections of the same entries.
                    CourseListItems = coursesList?.Data ?? new();
                    // The original collections are new collections holding the same course
                    // objects, so removing an entry from the displayed list leaves it in the
                    // original and lets a later search put it back.
                    ObservableCollection<CoursesModel> tempOriginalCollection = [];
                    foreach (CoursesModel course in coursesList?.Data.Course_list ?? [])
                    {
                        tempOriginalCollection.Add(course);
                    }
                    CourseListOriginal = tempOriginalCollection;
                    ObservableCollection<LiveClass> tempLiveClassCollection = [];
                    foreach (LiveClass liveClass in coursesList?.Data.Live_class_list ?? [])
                    {
                        tempLiveClassCollection.Add(liveClass);
                    }
                    LiveClassOriginalList = tempLiveClassCollection;
                }
                // A search still in the box is applied again to the reloaded lists.
                if (!string.IsNullOrWhiteSpace(CourseSearch))
                    OnCourseSearchChanged(CourseSearch, CourseSearch);
                PageLoadingStatus = Status.Success.ToString();

                //Let our view know that our live class list is updated.
                OnPropertyChanged(nameof(CourseListItems));
                // nameof yields only the last identifier, so these two raise change notifications
                // named "Course_list" and "Live_class_list" on this view model.
                OnPropertyChanged(nameof(courseListItems.Course_list));
                OnPropertyChanged(nameof(courseListItems.Live_class_list));
                OnPropertyChanged(nameof(LiveClassOriginalList));
            }
            else if (coursesList.Status == Status.Error && !coursesList.Message.ShouldMaskError())
            {
                // Only errors whose message ShouldMaskError does not mask reach this alert; the
                // status becomes Error once the user closes it.
                await Shell.Current.DisplayAlert("Error", coursesList.Message, "OK");
                PageLoadingStatus = Status.Error.ToString();
            }
            else
            {
                // A masked error (its own page is shown instead) or a reply without data.
                PageLoadingStatus = Status.Error.ToString();
            }
        }
        //courses search logic
        partial void OnCourseSearchChanged(string? oldValue, string? newValue)
        {
            // Blank or whitespace-only text takes the else branch and restores the full lists.
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                bool hasMatch = false;
                bool hasMatchLiveClass = false;

                foreach (var course in CourseListOriginal)
                {
                    // Matching is a case-insensitive substring test on Title, made by lowering
                    // both strings; entries with a null or empty title never match. Example: with
                    // titles "Math" and "Art", the text "MA" keeps "Math" and removes "Art".
                    if (!string.IsNullOrEmpty(course.Title) &&
                        course.Title.ToLower().Contains(newValue.ToLower()))
                    {
                        hasMatch = true;

                        
                        // The Contains check stops an entry from being added twice when the text
                        // changes by a letter and the course still matches.
                        if (!CourseListItems.Course_list.Contains(course))
                        {
                            CourseListItems.Course_list.Add(course);
                        }
                    }
                    else
                    {
                        
                        if (CourseListItems.Course_list.Contains(course))
                        {
                            CourseListItems.Course_list.Remove(course);
                        }
                    }
                }
                foreach (var course in LiveClassOriginalList)
                {
                    if (!string.IsNullOrEmpty(course.Title) &&
                        course.Title.ToLower().Contains(newValue.ToLower()))
                    {
                        hasMatchLiveClass = true;


                        if (!CourseListItems.Live_class_list.Contains(course))
                        {
                            CourseListItems.Live_class_list.Add(course);
                        }
                    }
                    else
                    {

                        if (CourseListItems.Live_class_list.Contains(course))
                        {
                            CourseListItems.Live_class_list.Remove(course);
                        }
                    }
                }

                // When no original matched, the list is cleared outright, which also drops entries
                // that were not in the originals.
                if (!hasMatch && CourseListItems.Course_list != null)
                {
                    CourseListItems.Course_list.Clear();
                }

                if (!hasMatchLiveClass && CourseListItems.Live_class_list != null)
                {
                    CourseListItems.Live_class_list.Clear();
                }
            }
            else
            {
                // First puts back every original entry that an earlier search removed.
                foreach (var course in CourseListOriginal)
                {
                    if (!CourseListItems.Course_list.Contains(course))
                    {
                        CourseListItems.Course_list.Add(course);
                    }
                }
                // Then removes entries absent from the originals, walking backwards so RemoveAt
                // does not shift entries not yet checked.
                for (int i = CourseListItems.Course_list.Count - 1; i >= 0; i--)
                {
                    if (!CourseListOriginal.Contains(CourseListItems.Course_list[i]))
                    {
                        CourseListItems.Course_list.RemoveAt(i);
                    }
                }
                // The same two steps for live classes, checked against LiveClassOriginalList.
                foreach (var course1 in LiveClassOriginalList)
                {
                    if (!CourseListItems.Live_class_list.Contains(course1))
                    {
                        CourseListItems.Live_class_list.Add(course1);
                    }
                }
                for (int i = CourseListItems.Live_class_list.Count - 1; i >= 0; i--)
                {
                    if (!LiveClassOriginalList.Contains(CourseListItems.Live_class_list[i]))
                    {
                        CourseListItems.Live_class_list.RemoveAt(i);
                    }
                }

            }

        }
        /// <summary>
        /// Implements IAnomalyReporter by handing the data straight to the user log service.
        /// </summary>
        public void Report(AnomalyRequest data)
        {
            _userLogApiService.AnomalyReporter(data);
        }
    }
}
