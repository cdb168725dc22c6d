/*
 * Lists the user's courses and routes taps and live-class attendance from them. Each visit loads
 * the profile and then the course list through the view model, which is the binding context. A
 * course tap goes to the store for a locked course that has a button link, and to the course
 * details page otherwise. Attending a live class reads the stored token and the cached profile,
 * then hands them to a new LiveClassLauncher. Launch errors are logged rather than shown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Orientation = Microsoft.Maui.Controls.StackOrientation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;
using Application = Microsoft.Maui.Controls.Application;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
using StackLayout = Microsoft.Maui.Controls.StackLayout;
using TapGestureRecognizer = Microsoft.Maui.Controls.TapGestureRecognizer;
using LantaVia.ApiService.NetworkModels;

namespace LantaVia.Views.CorePages;

public partial class Courses : ContentPage
{
    /// <summary>
    /// Injected once and shared with the XAML bindings; the other dependencies are only used to
    /// start live classes.
    /// </summary>
    private readonly CourseViewModel viewModel;
    private readonly ISmallDataStorage storage;
    private readonly UniqueIdHelper uniqueIdHelper;
    private readonly IUserInfoContainer infoContainer;
    private readonly ServerLogger serverLogger;
    private readonly ILogger<Courses> logger;

    public Courses(CourseViewModel viewModel, ISmallDataStorage storage, UniqueIdHelper uniqueIdHelper,
        IUserInfoContainer infoContainer, ServerLogger serverLogger, ILogger<Courses> logger)
    {
        InitializeComponent();
        this.viewModel = viewModel;
        // XAML bindings resolve against the injected view model, so the page and the view model
        // must share one instance.
        BindingContext = viewModel;
        this.storage = storage;
        this.uniqueIdHelper = uniqueIdHelper;
        this.infoContainer = infoContainer;
        this.serverLogger = serverLogger;
        this.logger = logger;
    }

    /// <summary>
    /// The profile is fetched first, so the user-info container is filled before a live class can
    /// be launched from this page; the course list is reloaded on every visit.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await viewModel.GetUserInfo();
        await viewModel.GetCoursesList();
    }

    /// <summary>
    /// Tap handler whose parameter carries a course id; any parameter that is not a string is
    /// ignored.
    /// </summary>
    private async void touge(object sender, TappedEventArgs e)
    {
        string id = e.Parameter as string;
        if (id != null)
        {
            // The search text is cleared before leaving the page, whichever route is taken.
            viewModel.CourseSearch = "";
            // Takes the first loaded course with a matching id, or null if none matches, and a
            // null course falls through to the details route.
            var course = viewModel?.CourseListItems.Course_list.Where((CoursesModel x) => x.Id == id).FirstOrDefault();
            // Only a locked course with a button link goes to the store. A locked course without a
            // link still opens its details page.
            if(course is not null && course.Is_locked == true && course.Btn != null && course.Btn.Link != null)
            {
                searchBarEntry.Unfocus();
                await Shell.Current.GoToAsync("//Store", new Dictionary<string, object>
                 {
                     ["load_url"] = course.Btn.Link,
                 });
            }
            else
            {
                searchBarEntry.Unfocus();
                await Shell.Current.GoToAsync("CourseDetails", animate: false, new Dictionary<string, object>
                 {
                     { "ItemId", id },
                 });
            }
            
        }
    }

    /// <summary>
    /// Forwards the template's attend event. Errors are caught inside LaunchLiveClass, since this
    /// async void handler cannot return them.
    /// </summary>
    private async void LiveClassJoinHorizontalTemplate_AttendClicked(object? sender, LiveClass liveClass)
    {
        await LaunchLiveClass(liveClass);
    }

    private async Task LaunchLiveClass(LiveClass item)
    {
        try
        {
            // The stored flag decides which hardware id lookup runs before the launcher is built
            // with the same helper.
            if(await storage.doesMoterboardIdWork())
            {
                uniqueIdHelper.GetMotherboardSerialNumber();
            }
            else
            {
                uniqueIdHelper.GetProcessorId();
            }
            string token = await storage.GetToken();
            // Without a token, or later without profile data, nothing is launched and nothing is
            // shown to the user.
            if(token != null)
            {
                var userInfo = infoContainer.getUserInfo();
                if(userInfo != null && userInfo.personal_info != null)
                {
	                LiveClassLauncher launcher = new LiveClassLauncher(serverLogger, logger, storage, uniqueIdHelper);
	                var itemId = item.Id;
	                var accessToken = token;
	                string organizationId = "ORGANIZATION_ID_PLACEHOLDER";
	                // A missing user id or mobile number is sent as an empty string instead of
	                // null.
	                var userId = userInfo?.personal_info?.id;
	                if(userId == null) {
	                    userId = "";
	                }
	                var mobile = userInfo?.personal_info?.mobile;
	                if(mobile == null) {
	                    mobile = "";
	                }
	                // The name falls back to the profile's sid as text and then to an empty
	                // string. For example, a null name with sid 42 sends "42".
	                var name = userInfo?.personal_info?.name;
	                if(name == null) {
	                    if (userInfo == null)
	                    {
	                        name = null;
	                    }
	                    else
	                    {
	                        var personalInfo = userInfo.personal_info;
	                        if (personalInfo == null)
	                        {
	                            name = null;
	                        }
	                        else
	                        {
	                            name = personalInfo.sid.ToString();
	                        }
	                    }
	                    if(name == null) {
	                        name = "";
	                    }
	                }
	                await launcher.LaunchLiveClass(itemId, accessToken, organizationId, userId, mobile, name);
                }
            }
        }
        catch (Exception ex)
        {
            // Every failure in the lookup, token read or launch ends here and is only logged, so
            // the page stays as it was.
            logger.LogError(ex, "Error while launching live classes: Courses.cs");
        }
    }
}
