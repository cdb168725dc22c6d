/*
 * Loads dashboard content for the home page and saves the user's personal info to the local
 * database. The constructor starts database setup without awaiting it, and GetUserInfo awaits that
 * stored task before writing. GetDashboardData sets IsPageLoading around the API call and replaces
 * each of the three collections with a fresh one for every list present in the response. When a
 * list is missing, the earlier collection stays.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Extenstions;
using LantaVia.Storage;
using LantaVia.Storage.Db;
using LantaVia.Factory;

namespace LantaVia.ViewModels
{
    public partial class HomePageViewModel : ObservableObject
    {
        [ObservableProperty] public DashboardModal dashboardDataModel;
        /// <summary>
        /// The collections start empty, so bindings have a non-null source before the first load.
        /// </summary>
        [ObservableProperty] public ObservableCollection<Announcements> announcements = [];
        [ObservableProperty] public ObservableCollection<Your_Courses> yourCourses = [];
        [ObservableProperty] public ObservableCollection<Popular_Courses> popularCourses = [];
        [ObservableProperty] public bool isPageLoading;

        private readonly HomePageApiService homePageService;
        private readonly LoginAndAuthService authService;
        /// <summary>
        /// This stays null until setupDatabase finishes; GetUserInfo awaits dbSetup before using
        /// it.
        /// </summary>
        private IDataAccessLayer db;
        private readonly Task dbSetup;

        public HomePageViewModel(HomePageApiService homePageService,
            LoginAndAuthService authService,
            ISmallDataStorage storage,
            DatabaseFactory factory)
        {
            this.homePageService = homePageService;
            this.authService = authService;
            // The setup is kept so GetUserInfo waits for db before it saves.
            dbSetup = setupDatabase(factory);
        }

        /// <summary>
        /// Exceptions thrown here reach whoever awaits the returned task (GetUserInfo).
        /// </summary>
        public async Task setupDatabase(DatabaseFactory factory)
        {
            db = await factory.GetDatabaseInstance(null, null);
        }

        public async Task GetDashboardData()
        {
            // IsPageLoading is reset on every outcome; only an unmasked error shows an alert.
            IsPageLoading = true;
            var dashboardData = await homePageService.GetDashboardData();
            if (dashboardData.Status == Status.Success && dashboardData.Data != null)
            {
                DashboardDataModel = dashboardData.Data;
                // Each list is handled on its own: a response with announcements but null
                // Popular_courses replaces Announcements and leaves the previous PopularCourses
                // shown.
                if (dashboardData.Data != null && dashboardData.Data.Dashboard_data.Announcements != null)
                {
                    Announcements =
                        new ObservableCollection<Announcements>(dashboardData.Data.Dashboard_data.Announcements);
                    OnPropertyChanged(nameof(Announcements));
                }
                if (dashboardData.Data != null && dashboardData.Data.Dashboard_data.Your_courses != null)
                {
                    YourCourses =
                        new ObservableCollection<Your_Courses>(dashboardData.Data.Dashboard_data.Your_courses);
                    OnPropertyChanged(nameof(YourCourses));
                }
                if (dashboardData.Data != null && dashboardData.Data.Dashboard_data.Popular_courses != null)
                {
                    PopularCourses =
                        new ObservableCollection<Popular_Courses>(dashboardData.Data.Dashboard_data.Popular_courses);
                    OnPropertyChanged(nameof(PopularCourses));
                }
                IsPageLoading = false;
            }
            else if (dashboardData.Status == Status.Error && !dashboardData.Message.ShouldMaskError())
            {
                await Shell.Current.DisplayAlert("Error", dashboardData.Message, "OK");
                IsPageLoading = false;
            }
            else
            {
                IsPageLoading = false;
            }
        }

        public async Task GetUserInfo()
        {
            // The network request runs while database setup may still be in progress. Setup is
            // awaited only when there is data to save, so a setup exception surfaces here only in
            // that case.
            var personalDataRes = await authService.GetPersonalInfo();
            var userInfo = personalDataRes.Data;
            if (userInfo != null && personalDataRes.Status == Status.Success)
            {
                await dbSetup;
                await db.SavePersonalInfoAsync(userInfo);
            }
        }
    }
}
