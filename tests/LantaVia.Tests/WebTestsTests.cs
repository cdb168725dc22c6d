/*
 * Tests the course screens that hand work to a web view or to the server. CourseTest signs in,
 * opens a course, reads the URL set as the web view's Source, and fetches that URL with the app's
 * external token to show the server accepts it. The subclasses cover the web test tabs and pages,
 * mains practice uploads and video access requests. The server's state is static and outlives each
 * app, so every test that seeds or creates records removes them again in a finally block.
 */
using System.Net.Http.Headers;
using System.Text;
using CommunityToolkit.Maui.Views;
using LantaVia.Host;
using LantaVia.Utils;
using LantaVia.ViewModels;
using LantaVia.StubServer;
using LantaVia.Views.CorePages;
using CourseDetailsPage = LantaVia.Views.CorePages.CourseDetails.CourseDetails;

namespace LantaVia.Tests;

/// <summary>
/// Signs in and opens a course the way a student does; the web view loads nothing here, so its
/// Source, and the token the app keeps for it, are what the tests check.
/// </summary>
public abstract class CourseTest : AppTest, IDisposable
{
    protected const string Course = "c101";

    /// <summary>Popups outlive the app here (the stand-in keeps them in a static list), so a test closes the ones it left open.</summary>
    void IDisposable.Dispose()
    {
        // Each popup still open is closed on the catching context before the base Dispose quiets
        // the app, disposes it and deletes its data folder.
        foreach (var popup in PopupHost.Open)
            CatchingContext.Run(() => popup.Close());
        Dispose();
    }

    /// <summary>
    /// Waits for the course title to appear, taps it, then treats a Button labelled Course Content
    /// as the sign that the details page has loaded.
    /// </summary>
    protected async Task OpenCourse(string title = "General Studies Foundation 2026")
    {
        await SignIn();
        await UntilPage<Courses>();
        await Until(() => Shown(title) != null);
        Tap(title);
        await UntilPage<CourseDetailsPage>();
        await Until(() => Shown("Course Content") is Button);
        await Quiet();
    }

    /// <summary>
    /// Turns the InvalidOperationException that App.Find throws for a missing element into null, so
    /// Shown can be polled inside Until and used in Null assertions.
    /// </summary>
    protected Element? Shown(string target, int row = 0)
    {
        try { return App.Find(target, row); }
        catch (InvalidOperationException) { return null; }
    }

    protected async Task<string> WebViewSource()
    {
        string url = "";
        // The assignment inside the condition captures the URL. The loop ends only once the Source
        // is a UrlWebViewSource with a non-empty URL.
        await Until(() => Shown("webview") is WebView { Source: UrlWebViewSource s } && (url = s.Url) != "");
        return url;
    }

    /// <summary>The page at url as the web view asks for it, with the bearer token the Windows handler adds.</summary>
    protected static async Task<string> Fetch(string url, string? token)
    {
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await http.GetStringAsync(url);
    }

    protected static string Pdf(int pages, int padding = 0)
    {
        var path = Path.Combine(Path.GetTempPath(), $"answer-{Guid.NewGuid():N}.pdf");
        // Writes a PDF header followed by one page dictionary per page and optional space padding.
        // For example, Pdf(25) holds 25 page markers, and Pdf(1, 6 * 1024 * 1024) is over 6 MB.
        File.WriteAllText(path, "%PDF-1.4\n" + string.Concat(Enumerable.Repeat("<< /Type /Page >>\n", pages)) + new string(' ', padding), Encoding.ASCII);
        return path;
    }
}

public class WebTestsTests : CourseTest
{
    IUserInfoContainer Info => App.Services.GetRequiredService<IUserInfoContainer>();

    [Fact]
    public async Task Mains_test_page_course_tab_and_practice_tab_open_the_mains_address_with_an_accepted_token()
    {
        await OpenCourse();
        Tap("Mains Test");
        // Both course tabs use the mains address with course_id=c101, while the MainsTest page
        // below uses the same address without the course id.
        Assert.Equal($"{Server.BaseUrl}web/mains-test-series/?course_id={Course}", await WebViewSource());
        Tap("Mains Practice");
        Assert.Equal($"{Server.BaseUrl}web/mains-test-series/?course_id={Course}", await WebViewSource());

        await GoTo("//MainsTest");
        await UntilPage<MainsTest>();
        var url = await WebViewSource();
        Assert.Equal($"{Server.BaseUrl}web/mains-test-series/", url);
        // The reply names the seeded student only when the server accepts the external token the
        // app keeps for the web view.
        Assert.Contains("signed in as Asha Verma", await Fetch(url, Info.getExternalToken()));
    }

    [Fact]
    public async Task Prelims_tab_and_page_open_the_prelims_address_with_an_accepted_token()
    {
        await OpenCourse();
        Tap("Prelims Test");
        Assert.Equal($"{Server.BaseUrl}web/prelims-test-series/", await WebViewSource());

        await GoTo("//PrelimsTest");
        await UntilPage<PrelimsTest>();
        var url = await WebViewSource();
        Assert.Equal($"{Server.BaseUrl}web/prelims-test-series/", url);
        Assert.Contains("signed in as Asha Verma", await Fetch(url, Info.getExternalToken()));
    }

    [Fact]
    public async Task Mcq_tab_lists_the_course_tests_and_one_opens_at_its_test_address()
    {
        await OpenCourse();
        Tap("MCQ Tests");
        await Until(() => Shown("History Full Test") != null);
        Assert.NotNull(Shown("Current Affairs Quiz"));
        // Finds the row holding the label for Polity Sectional Test 1 and taps the View Details
        // button in that same row.
        Tap("View Details", App.Screen().SelectMany(s => s.Nodes).First(n => n.Element is Label { Text: "Polity Sectional Test 1" }).Row);
        await UntilPage<McqTestPage>();
        var url = await WebViewSource();
        Assert.Equal($"{Server.BaseUrl}mcq-test/polity-sectional-1/ci-t1/", url);
        Assert.Contains("signed in as Asha Verma", await Fetch(url, Info.getExternalToken()));
    }

    [Fact]
    public async Task The_prelims_sidebar_item_shows_only_for_the_client_wrapper_mcq_integration()
    {
        // The seeded profile dictionary is changed in place, so the finally block removes the key
        // to restore the default for later tests.
        var info = Server.StudentByPhone(Phone)!.Info;
        bool PrelimsShown() => App.Services.GetRequiredService<NavigationViewModel>().RoutesList.First(r => r.Title.Contains("Prelims Test")).IsVisible;
        try
        {
            await SignIn();
            await UntilPage<Courses>();
            Assert.True(PrelimsShown());

            // The new integration type takes effect after a restart and a return to //Home, at
            // which point the Prelims Test route hides.
            info["mcq_test_integration_type"] = "ON_LORVERIX";
            Restart();
            await UntilPage<Courses>();
            await GoTo("//Home");
            await Until(() => !PrelimsShown());
        }
        finally { info.Remove("mcq_test_integration_type"); }
    }
}

public class WebTestsMainsPracticeTests : CourseTest
{
    /// <summary>
    /// Read again on every use, because the current page and its binding context change as the test
    /// navigates.
    /// </summary>
    CourseDetailsViewModel Vm => (CourseDetailsViewModel)Page.BindingContext;
    string StudentId => Server.StudentByPhone(Phone)!.Id;

    async Task OpenPractice()
    {
        await OpenCourse();
        Tap("Mains Practice");
        // A non-empty label shows that the practice tab has loaded the day's counts from the
        // server.
        await Until(() => Shown("remainingSubmissionsLabel") is Label { Text.Length: > 0 });
    }

    /// <summary>Drops the answer sheets and submissions the test made, so the day's counts are as seeded.</summary>
    void ForgetSheets(DateTime since)
    {
        // Removes only the records this student created since the test began. The file ids are
        // copied to a list before the dictionary is changed.
        Server.Submissions.RemoveAll(x => x.StudentId == StudentId && x.Created >= since);
        foreach (var id in Server.AnswerFiles.Values.Where(f => f.StudentId == StudentId && f.Created >= since).Select(f => f.Id).ToList())
            Server.AnswerFiles.Remove(id);
    }

    [Fact]
    public async Task A_picked_PDF_is_uploaded_and_submitted_and_the_tab_shows_one_submission_fewer()
    {
        var since = DateTime.UtcNow;
        try
        {
            await OpenPractice();
            Assert.NotNull(Shown("Submissions remaining today: 2"));
            Tap("Submit Answer Copy");
            // The file is queued before Select PDF is tapped, so the picker returns it without any
            // dialog.
            App.FilePicks.Queue.Enqueue(Pdf(3));
            Tap("Select PDF");
            await Until(() => Vm.MainsPracticeFileUploadStatus == "Success");
            Type("picker", "GS Paper II");
            Type("NumberOfQuestionsInThisAttempt", "2");
            Tap("Submit");
            await Until(() => LastAlert().Contains("Mains practice copy submitted successfully"));
            // The seeded count of 2 drops to 1 once the server has stored the submission.
            await Until(() => Shown("Submissions remaining today: 1") != null);
            Assert.NotNull(Shown("Questions remaining: 8"));
            var sent = Assert.Single(Server.Submissions, x => x.StudentId == StudentId && x.Created >= since);
            // The subject chosen as GS Paper II reaches the server as the id gs2, together with
            // the question count typed.
            Assert.Equal(("gs2", 2), (sent.SubjectId, sent.Questions));

            // The submitted sheet is gone from the form: no empty uploaded-file row comes back.
            Tap("Submit Answer Copy");
            await Until(() => Shown("Select PDF") != null);
            Assert.Null(Shown("Delete"));
        }
        finally { ForgetSheets(since); }
    }

    [Fact]
    public async Task Viewing_an_uploaded_sheet_opens_its_file_in_the_browser()
    {
        // Dated the day before, so ForgetSheets, which removes only records from the test's start
        // onwards, would keep it. The finally block removes it directly.
        var sheet = new Submission { Id = "sub-view", StudentId = StudentId, CourseId = Course, SubjectId = "essay", SubjectName = "Essay", FileId = "view-file", Questions = 1, Created = DateTime.UtcNow.AddDays(-1) };
        Server.Submissions.Add(sheet);
        try
        {
            await OpenPractice();
            Tap("View Uploaded Answer Sheet");
            // App.Opened.Uris records the URIs handed to the browser, here the sheet's PDF under
            // files/answers.
            await Until(() => App.Opened.Uris.Contains($"{Server.BaseUrl}files/answers/view-file.pdf"));
        }
        finally { Server.Submissions.Remove(sheet); }
    }

    [Fact]
    public async Task The_popup_refuses_no_file_an_oversized_file_no_subject_no_count_too_many_questions_and_too_many_pages()
    {
        var since = DateTime.UtcNow;
        try
        {
            await OpenPractice();
            Tap("Submit Answer Copy");
            Tap("Submit");
            await Until(() => LastAlert().Contains("Please select a file"));
            // Padding of 6 MB pushes the file past the 5 MB limit, so the upload is refused before
            // the status changes.
            App.FilePicks.Queue.Enqueue(Pdf(1, 6 * 1024 * 1024));
            Tap("Select PDF");
            await Until(() => LastAlert().Contains("Maxinum file size limit is 5 MB"));

            // 25 pages is within the size limit and uploads, but it fails the 20-page check that
            // runs after every other field passes.
            App.FilePicks.Queue.Enqueue(Pdf(25));
            Tap("Select PDF");
            await Until(() => Vm.MainsPracticeFileUploadStatus == "Success");
            Tap("Submit");
            await Until(() => LastAlert().Contains("Please select a subject"));
            Type("picker", "Essay");
            Tap("Submit");
            await Until(() => LastAlert().Contains("Please enter the number of questions answered"));
            Type("NumberOfQuestionsInThisAttempt", "3");
            Tap("Submit");
            // Three questions are refused while two attempts remain. The next entry of one passes
            // this check.
            await Until(() => LastAlert().Contains("only 2 attempts are remaining"));
            Type("NumberOfQuestionsInThisAttempt", "1");
            Tap("Submit");
            await Until(() => LastAlert().Contains("The answer sheet must have at most 20 pages."));

            // The refused sheet is deleted (the confirmation is answered Yes).
            var fileId = Vm.MainsPracticeUploadedFileResponse!.File_id;
            Tap("Delete");
            await Until(() => Vm.MainsPracticeFileUploadStatus == "None");
            // Deleting a sheet removes its file from the server, and no submission was created at
            // any step of this test.
            Assert.False(Server.AnswerFiles.ContainsKey(fileId));
            Assert.DoesNotContain(Server.Submissions, x => x.StudentId == StudentId && x.Created >= since);
        }
        finally { ForgetSheets(since); }
    }
}

public class WebTestsVideoAccessTests : CourseTest
{
    /// <summary>
    /// The video id the Polity folder shows as expired, and the key for the student's extension
    /// records on the server.
    /// </summary>
    const string Expired = "i202";
    Student Student => Server.StudentByPhone(Phone)!;

    async Task OpenRequest()
    {
        // Waits for the popup's title before returning, then for the requests it starts, so the
        // form's state is final before it is checked.
        await Until(() => Shown("Request Access") != null);
        Tap("Request Access");
        await Until(() => Shown("Request Video Access") != null);
        await Quiet();
    }

    async Task OpenExpiredFolder()
    {
        await OpenCourse();
        Tap("Polity");
        await OpenRequest();
    }

    void ForgetRequests()
    {
        // Clears both the request and the used-request count for this video, leaving the student
        // as seeded.
        Student.Extensions.Remove(Expired);
        Student.ExtensionsUsed.Remove(Expired);
    }

    [Fact]
    public async Task A_reason_sent_for_an_expired_video_reaches_the_server_and_its_status_replaces_the_form()
    {
        try
        {
            await OpenExpiredFolder();
            Assert.NotNull(Shown("Requests left: 2"));
            Type("reasonEntry", "I was unwell for two weeks");
            Tap("Submit Request");
            await Until(() => Shown("Your request is being reviewed.") != null);
            Assert.NotNull(Shown("REQUESTED"));
            Assert.Null(Shown("reasonEntry"));
            // The server stored the typed reason under the expired video with status REQUESTED.
            Assert.Equal(("REQUESTED", "I was unwell for two weeks"), (Student.Extensions[Expired].Status, Student.Extensions[Expired].Reason));
        }
        finally { ForgetRequests(); }
    }

    [Fact]
    public async Task The_form_refuses_an_empty_reason_and_hides_while_pending_approved_or_used_up()
    {
        try
        {
            await OpenExpiredFolder();
            Tap("Submit Request");
            await Until(() => LastAlert().Contains("A reason is required."));
            // An empty reason is caught in the app, so no request reaches the server.
            Assert.False(Student.Extensions.ContainsKey(Expired));

            // Closes the popup with X and opens it again, so the form state comes from a fresh
            // load of the server's records.
            async Task FormShownAfterReopening(bool shown)
            {
                Tap("X");
                await OpenRequest();
                Assert.Equal(shown, Shown("reasonEntry") != null);
            }

            // A request placed straight into the server's state: while one exists, reopening hides
            // the form.
            Student.Extensions[Expired] = new ExtensionRequest { Reason = "r", Title = "t", Created = DateTime.UtcNow, Updated = DateTime.UtcNow };
            await FormShownAfterReopening(false);
            Server.ApproveExtension(Phone, Expired);
            await FormShownAfterReopening(false);
            Assert.NotNull(Shown("APPROVED"));

            ForgetRequests();
            // The seeded allowance shows two requests left, so two used means none remain and the
            // popup shows the limit message instead of the form.
            Student.ExtensionsUsed[Expired] = 2;
            await FormShownAfterReopening(false);
            Assert.NotNull(Shown("Request limit reached"));
        }
        finally { ForgetRequests(); }
    }
}
