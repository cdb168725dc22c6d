/*
 * UI tests that sign in to the app against the server, drive the Courses and CourseDetails pages
 * by tapping and typing, and assert on the text that App.Show() renders. OpenCourse builds on
 * OpenCourses, and OpenFolder can be chained inside an open course. Most steps wait with Until or
 * Quiet before asserting, so no server reply is still pending. Tests that change server data put
 * it back in a finally block.
 */
using CommunityToolkit.Maui.Views;
using LantaVia.ApiService.NetworkModels;
using LantaVia.CustomViews;
using LantaVia.ViewModels;
using LantaVia.Views.CorePages;
using CourseDetailsPage = LantaVia.Views.CorePages.CourseDetails.CourseDetails;

namespace LantaVia.Tests;

public class CoursesTests : AppTest
{
    /// <summary>
    /// Waits for all three course rows, because later steps tap rows by index.
    /// </summary>
    async Task OpenCourses()
    {
        await SignIn();
        await UntilPage<Courses>();
        await Until(() => App.Show().Contains("courseList 3 rows"));
    }

    /// <summary>
    /// Tap with an empty name and a row index opens that row of the course list. The wait also
    /// needs the "Nothing in this folder" placeholder to be gone, so the items have arrived before
    /// Quiet.
    /// </summary>
    async Task OpenCourse(int row, string title)
    {
        await OpenCourses();
        Tap("", row);
        await UntilPage<CourseDetailsPage>();
        await Until(() => App.Show().Contains($"courseNameLabel '{title}'") && !App.Show().Contains("Nothing in this folder"));
        await Quiet();
    }

    /// <summary>
    /// The folder counts as open once its name shows as a tappable "[tap]" entry.
    /// </summary>
    async Task OpenFolder(string name)
    {
        Tap(name);
        await Until(() => App.Show().Contains($"'{name}' [tap]"));
        await Quiet();
    }

    [Fact]
    public async Task Courses_and_current_live_classes_are_listed_and_the_search_narrows_both()
    {
        await OpenCourses();
        var shown = App.Show();
        Assert.Contains("courseTitle 'General Studies Foundation 2026'", shown);
        Assert.Contains("'Buy Now' | 'Enrol to unlock'", shown);
        Assert.Contains("liveClassList 3 rows", shown);
        Assert.DoesNotContain("History Revision", shown); // ended, so not beside the course list

        // "csat" leaves one course and one live class, "zzz" leaves no course, and clearing the
        // search brings back 3 and 3.
        Type("searchBarEntry", "csat");
        Assert.Contains("courseList 1 rows", App.Show());
        Assert.Contains("liveClassList 1 rows", App.Show());
        Assert.Contains("courseTitle 'CSAT Crash Course'", App.Show());
        Type("searchBarEntry", "zzz");
        Assert.Contains("courseList 0 rows", App.Show());
        Type("searchBarEntry", "");
        Assert.Contains("courseList 3 rows", App.Show());
        Assert.Contains("liveClassList 3 rows", App.Show());
    }

    [Fact]
    public async Task A_course_sent_without_a_title_leaves_the_search_and_comes_back_after_it()
    {
        // The title is cloned before removal so the finally block can put it back even when an
        // assertion fails.
        var course = Server.Courses["c103"];
        var title = course["title"]!.DeepClone();
        course.Remove("title");
        try
        {
            await OpenCourses();
            Type("searchBarEntry", "csat");
            Assert.Contains("courseList 1 rows", App.Show());
            Type("searchBarEntry", "");
            Assert.Contains("courseList 3 rows", App.Show());
        }
        finally { course["title"] = title; }
    }

    [Fact]
    public async Task Tapping_a_course_opens_its_details()
    {
        await OpenCourse(2, "CSAT Crash Course");
        Assert.Equal("//Course/CourseDetails", App.Shell.CurrentState.Location.OriginalString);
        Assert.Contains("'Quantitative Aptitude' | '3 items'", App.Show());
    }

    [Fact]
    public async Task A_locked_course_opens_the_Store_at_its_link()
    {
        await OpenCourses();
        // Row 3 is the locked course, whose Store link carries the id c103.
        Tap("", 3);
        await UntilPage<Store>();
        Assert.Contains($"source {Server.BaseUrl}web/store/c103/", App.Show());
    }

    [Fact]
    public async Task In_a_course_the_tabs_folders_search_size_and_folder_log_work()
    {
        await OpenCourse(1, "General Studies Foundation 2026");
        var shown = App.Show();
        Assert.Contains("tabHeaders 6 rows", shown);
        Assert.Matches(@"freeDiskLabel '\d+\.\d\d GB free'", shown);
        Assert.Contains("courseSizeLabel 'Course size: 0 MB'", shown);

        // Only log entries added after this count are searched, so earlier FOLDER_OPEN entries
        // cannot satisfy the wait.
        var logs = Server.ActivityLogs.Count;
        await OpenFolder("Polity");
        Assert.Contains("breadcrumbBar 2 rows", App.Show());
        Assert.Contains("'Constitution Basics' | '2 items'", App.Show());
        await Until(() => Server.ActivityLogs.Skip(logs).Any(l => l["activity_type"]?.ToString() == "FOLDER_OPEN" && l["course_item_id"]?.ToString() == "f1"));

        Type("searchEntry", "practice");
        Assert.Contains("'Polity Practice Questions'", App.Show());
        Assert.DoesNotContain("Constitution Basics", App.Show());
        Type("searchEntry", "");
        Tap("refreshButton");
        await Task.Delay(600); // the refresh waits half a second before it asks the server
        await Quiet();
        Assert.Contains("'Constitution Basics' | '2 items'", App.Show());

        Tap("MCQ Tests");
        await Until(() => App.Show().Contains("Polity Sectional Test 1"));
        // MCQ Tests is the sixth of the six tab headers, index 5.
        Assert.Equal(5, Page.FindByName<Syncfusion.Maui.Toolkit.TabView.SfTabView>("MainTabView").SelectedIndex);
    }

    [Fact]
    public async Task Report_posts_the_anomaly_and_a_long_description_opens_in_a_TextPopup()
    {
        await OpenCourses();
        var reports = Server.AnomalyReports.Count;
        ((CourseViewModel)Page.BindingContext).Report(new AnomalyRequest { At = "tok", Event = "SCREEN_RECORDER", Data = "obs64.exe" });
        await Until(() => Server.AnomalyReports.Count > reports);
        Assert.Equal("SCREEN_RECORDER", Server.AnomalyReports.Last()["event"]?.ToString());

        // The long description is shown cut off after "the..." with a View More link.
        Assert.Contains("the...' | 'View More'", App.Show());
        Tap("View More");
        await Until(() => PopupHost.Open.OfType<TextPopup>().Any());
        Assert.Contains("what each chapter means for the prelims and mains papers.", App.Show());
        await App.Back();
    }

    [Fact]
    public async Task A_breadcrumb_cuts_the_path_and_names_so_Back_then_shows_the_right_trail_and_leaves_at_the_top()
    {
        await OpenCourse(1, "General Studies Foundation 2026");
        await OpenFolder("Polity");
        await OpenFolder("Constitution Basics");
        Assert.Contains("breadcrumbBar 3 rows", App.Show());

        // Tapping the middle breadcrumb cuts the trail from 3 rows to 2. The two Back taps then
        // step to the course top, where History shows, and then out to Courses.
        Tap("Polity");
        await Until(() => App.Show().Contains("breadcrumbBar 2 rows") && App.Show().Contains("'Constitution Basics' | '2 items'"));
        await Quiet();

        Tap("backButton");
        await Until(() => App.Show().Contains("'History' | '2 items'"));
        Assert.Contains("breadcrumbText 'Courses  /  General Studies Foundation 2026  /  '", App.Show());

        Tap("backButton");
        await UntilPage<Courses>();
    }
}
