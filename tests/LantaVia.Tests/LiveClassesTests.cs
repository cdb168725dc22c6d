/*
 * Checks live classes. They are listed on the sidebar page and in a course's tab, attend hands the
 * class and the student to a separate live-class process through a named pipe, and ended classes
 * show as disabled. Tests read the rendered screen as text through App.Show() and match list rows,
 * buttons and labels. Launch tests find the child process by name and kill any that are left.
 */
using System.Diagnostics;
using System.IO.Pipes;
using LantaVia.Views.CorePages;
using CourseDetailsPage = LantaVia.Views.CorePages.CourseDetails.CourseDetails;

namespace LantaVia.Tests;

public class LiveClassesTests : AppTest
{
    /// <summary>
    /// The process name the launched live-class app runs under.
    /// </summary>
    const string LiveClassApp = "LantaViaLiveClass";

    async Task OpenCsatCourse()
    {
        await SignIn();
        await UntilPage<Courses>();
        // Tapping by row alone opens the course in row 2 of the three-row list.
        await Until(() => App.Show().Contains("courseList 3 rows"));
        Tap("", 2);
        await UntilPage<CourseDetailsPage>();
        // Waits for the folder row showing its two items, then for work to settle.
        await Until(() => App.Show().Contains("'Live Sessions' | '2 items'"));
        await Quiet();
    }

    /// <summary>
    /// The line the app hands the live-class app through the LiveClasses pipe: the pipe server
    /// hands it to every client that connects until it is stopped, so the test reads it as a
    /// second client.
    /// </summary>
    static string[] PipeFields()
    {
        // A server being replaced may drop a client that reached it just before it stopped.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                using var client = new NamedPipeClientStream(".", "LiveClasses", PipeDirection.InOut);
                // Gives up on a server that is not listening after 10 s.
                client.Connect(10_000);
                // The line is one record of fields joined by the "|#|#|" separator.
                return new StreamReader(client).ReadLine()!.Split("|#|#|");
            }
            catch (IOException) when (attempt < 5)
            {
                Thread.Sleep(200);
            }
        }
    }

    static Process[] Running() => Process.GetProcessesByName(LiveClassApp);

    [Fact]
    public async Task Live_classes_are_listed_on_the_sidebar_page_and_in_the_course_tab_with_their_times()
    {
        await SignIn();
        await UntilPage<Courses>();
        await GoTo("//LiveClasses");
        await UntilPage<LiveClasses>();
        await Until(() => App.Show().Contains("liveClassList 4 rows"));
        // The time is matched as a pattern, day month year then a start and end time with AM/PM.
        Assert.Matches(@"lblTitle 'History Revision' \| lblSubject 'History  \|  Kavya Sen' \| lblDateTime '\d+ \w+ \d{4} \d+:\d\d [AP]M - \d+:\d\d [AP]M'", App.Show());

        await GoTo("//Course");
        await UntilPage<Courses>();
        Tap("", 2);
        await UntilPage<CourseDetailsPage>();
        await Until(() => App.Show().Contains("'Live Sessions' | '2 items'"));
        await Quiet();
        // Switches the course page to its live classes tab.
        Tap("Live Classes");
        await Until(() => App.Show().Contains("lblTitle 'CSAT Quant Live'"));
    }

    [Fact]
    public async Task Attend_hands_the_class_and_the_student_to_the_live_class_app_and_a_second_join_replaces_it()
    {
        await SignIn();
        await UntilPage<Courses>();
        await GoTo("//LiveClasses");
        await UntilPage<LiveClasses>();
        await Until(() => App.Show().Contains("liveClassList 4 rows"));
        var token = await App.Services.GetRequiredService<Storage.ISmallDataStorage>().GetToken();
        try
        {
            Tap("attendButton", 2); // Polity Doubt Session
            await Until(() => Running().Length == 1);
            // Fields in order: class id, auth token, app key, student id, device id, phone and
            // name.
            Assert.Equal(["lc1", token, "YOUR_LIVE_CLASS_APP_KEY", "stu-1001", SeedLaptop, Phone, "Asha Verma"], PipeFields());
            var first = Running()[0].Id;

            await GoTo("//Course");
            await UntilPage<Courses>();
            await Until(() => App.Show().Contains("liveClassList 3 rows"));
            Tap("attendButton", 5); // CSAT Quant Live, beside the course list
            // A single process with a new id means the first launch was replaced, not joined by a
            // second one.
            await Until(() => Running() is [var p] && p.Id != first);
            Assert.Equal("lc4", PipeFields()[0]);
        }
        finally
        {
            // Kills launched processes even when an assertion fails.
            foreach (var p in Running()) p.Kill();
        }
    }

    [Fact]
    public async Task An_ended_class_in_a_course_folder_shows_as_ended_and_cannot_be_attended()
    {
        await OpenCsatCourse();
        Tap("Live Sessions");
        await Until(() => App.Show().Contains("lblTitle 'Data Interpretation Live'"));
        var rows = App.Show().Split('\n');
        Assert.Contains(rows, r => r.Contains("'Reasoning Live Recap'") && r.Contains("'This live class has ended'") && r.Contains("attendButton 'Attend' (disabled)"));
        // A class that has not ended shows no ended text and an enabled Attend button.
        Assert.Contains(rows, r => r.Contains("'Data Interpretation Live'") && !r.Contains("ended") && !r.Contains("(disabled)"));
    }
}
