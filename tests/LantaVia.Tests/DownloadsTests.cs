/*
 * Tests course downloads end to end against the stub server. Videos download as hash-checked
 * chunks behind a pause, resume and cancel popup, are played in a child process, deleted, and fall
 * back across mirrors with retries. Study-material PDFs are downloaded, watermarked, opened and
 * deleted. Each test signs in, opens the course with OpenCourse and taps row buttons located by
 * RowOf, which finds the list row whose element shows a given text. Server hooks (BeforeChunk,
 * Gate, Chunks, Pdfs, Uploads) are changed to stall or corrupt responses, mostly put back in
 * finally blocks. Results are checked on disk under DataDir, in the downloaded-files table and on
 * screen.
 */
using CommunityToolkit.Maui.Views;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Factory;
using LantaVia.Popups;
using LantaVia.Host;
using LantaVia.Storage;
using LantaVia.Storage.OnlyDbModels;
using LantaVia.StubServer;
using LantaVia.Utils;
using LantaVia.ViewModels;
using LantaVia.Views.CorePages;
using LantaVia.Views.CorePages.CourseDetails;
using Microsoft.Extensions.Logging;

namespace LantaVia.Tests;

/// <summary>
/// Jobs 25-31 in course c101's top folder: the video "Course Orientation" (i205, two chunks) and the
/// study material "Syllabus.pdf" (sm-305, three pages).
/// </summary>
public class DownloadsTests : AppTest
{
    /// <summary>
    /// The folder the video's chunks land in, per phone, course and item.
    /// </summary>
    string Chunks => Path.Combine(DataDir, "LorveRixExtracted", Phone, "c101", "i205");
    /// <summary>
    /// The watermarked copy the app writes and then opens; tests use its existence as the sign that
    /// the PDF download finished.
    /// </summary>
    string ProcessedPdf => Path.Combine(DataDir, "LorveRix", "StudyMaterialProcessed", Phone, "c101", "sm-305.pdf");
    CourseDetailsViewModel Vm => (CourseDetailsViewModel)Page.BindingContext;

    /// <summary>
    /// Searches every screen section and returns the row of the first node with that text; First
    /// throws InvalidOperationException when none matches.
    /// </summary>
    int RowOf(string text) => App.Screen().SelectMany(s => s.Nodes).First(n => HeadlessApp.TextOf(n.Element) == text).Row;

    bool Has(string text) => App.Screen().SelectMany(s => s.Nodes).Any(n => HeadlessApp.TextOf(n.Element) == text);

    /// <summary>
    /// True when target is in the row showing rowText. A missing row text (from First) and a
    /// missing target both surface as InvalidOperationException and read as false.
    /// </summary>
    bool Shown(string target, string rowText)
    {
        try { App.Find(target, RowOf(rowText)); return true; }
        catch (InvalidOperationException) { return false; }
    }

    /// <summary>
    /// Null when the download popup and its status label are closed.
    /// </summary>
    string? Status()
    {
        try { return HeadlessApp.TextOf(App.Find("downloadStatusLabel")); }
        catch (InvalidOperationException) { return null; }
    }

    async Task OpenCourse(bool signIn = true)
    {
        // Passing false skips sign-in after a Restart, where the stored session takes the app
        // straight to the course list.
        if (signIn) await SignIn();
        await UntilPage<Courses>();
        await Until(() => Has("General Studies Foundation 2026"));
        Tap("General Studies Foundation 2026");
        await UntilPage<CourseDetails>();
        // The course page shows before its items load, so the test waits for the PDF row.
        await Until(() => Has("Syllabus.pdf"));
    }

    async Task DownloadVideo(string title = "Course Orientation")
    {
        Tap("downloadButton", RowOf(title));
        await Until(() => Shown("downloadedLabel", title));
        // Waits for background work to settle so the next tap or check sees the final state.
        await Quiet();
    }

    async Task DownloadPdf()
    {
        Tap("Download", RowOf("Syllabus.pdf"));
        // Waits for both the Open button and the processed file.
        await Until(() => Shown("Open", "Syllabus.pdf") && File.Exists(ProcessedPdf));
        await Quiet();
    }

    /// <summary>
    /// Static and given the app, so it reads the downloaded-files table through that app's own
    /// DatabaseFactory.
    /// </summary>
    static async Task<List<DownloadedFileModel>> Rows(HeadlessApp app) =>
        await (await app.Services.GetRequiredService<DatabaseFactory>().GetDatabaseInstance()).DownloadedFilesListAsync();

    [Fact]
    public async Task Job25_a_video_downloads_its_checked_chunks_and_stays_downloaded_after_a_restart()
    {
        await OpenCourse();
        await DownloadVideo();
        // The chunk file names on disk, sorted, must match the server's chunk list in order, so
        // every chunk was kept.
        Assert.Equal(Server.Chunks["vid-205"].Select(c => Path.GetFileName(c.Path)), Directory.GetFiles(Chunks).Select(Path.GetFileName).Order());
        Assert.Contains(await Rows(App), r => r.Id == "i205");

        // After a restart the row must still read as downloaded, so that state comes from storage,
        // not memory.
        Restart();
        await OpenCourse(signIn: false);
        Assert.True(Shown("downloadedLabel", "Course Orientation"));
    }

    [Fact]
    public async Task Job26_the_popup_pauses_resumes_and_cancels_and_cancel_removes_the_partial_files()
    {
        var held = new TaskCompletionSource();
        // Until held completes, the request for chunk001 stalls. The download stays Running with
        // only the first chunk on disk, as the Single check below confirms.
        Server.BeforeChunk = p => p.EndsWith("chunk001.bin") ? held.Task : Task.CompletedTask;
        try
        {
            await OpenCourse();
            Tap("downloadButton", RowOf("Course Orientation"));
            await Until(() => Status() == "Running");
            Tap("pauseButton");
            // Pause and resume are checked right after the tap, so the status label changes
            // without waiting.
            Assert.Equal("Paused", Status());
            Tap("resumeButton");
            Assert.Equal("Running", Status());
            Assert.Single(Directory.GetFiles(Chunks));

            Tap("cancelButton");
            // Cancelling removes the whole chunk folder and returns the row to its download
            // button.
            await Until(() => !Directory.Exists(Chunks) && Shown("downloadButton", "Course Orientation"));
            Assert.Null(Status());
        }
        finally
        {
            Server.BeforeChunk = null;
            // Completes the stalled request so the server does not hang on it after the test.
            held.TrySetResult();
        }
    }

    [Fact]
    public async Task Job27_play_hands_the_video_to_the_player_through_its_pipe()
    {
        await OpenCourse();
        await DownloadVideo();
        try
        {
            Tap("playButton", RowOf("Course Orientation"));
            await Until(PlayerLauncher.IsPlayerRunning);
            // The player is started with this video id stored as the one now playing.
            Assert.Equal("i205", await App.Services.GetRequiredService<ISmallDataStorage>().getCurrentPlayingVideoId());
        }
        finally { GenericUtils.CloseChildProcesses(); }
    }

    [Fact]
    public async Task A_quick_second_tap_on_download_starts_no_second_download_or_popup()
    {
        await OpenCourse();
        var popups = new List<Popup>();
        void Record(Popup p) { if (p is DownloadingPopup) popups.Add(p); }
        PopupHost.Shown += Record;
        try
        {
            var row = RowOf("Course Orientation");
            // Both taps happen while the server is held, so the second comes before the first
            // download has begun.
            Server.Gate.Wait(); // a slow server: the first tap is still waiting when the second comes
            Tap("downloadButton", row);
            Tap("downloadButton", row);
            Server.Gate.Release();
            await Until(() => Shown("downloadedLabel", "Course Orientation"));
            await Quiet();
        }
        finally { PopupHost.Shown -= Record; }
        // Only one DownloadingPopup was ever shown, and none is left open.
        Assert.Single(popups);
        Assert.Empty(PopupHost.Open);
    }

    [Fact]
    public async Task Job28_deleting_a_video_removes_its_chunks_and_its_row()
    {
        await OpenCourse();
        await DownloadVideo();
        // A video extracted into a folder named after its zip goes with it.
        Directory.CreateDirectory(Chunks + ".zip");
        File.WriteAllText(Path.Combine(Chunks + ".zip", "video.mp4"), "frames");
        // Confirms the delete prompt the button raises.
        App.Dialogs.AlertAnswers.Enqueue(true);
        Tap("deleteButton", RowOf("Course Orientation"));
        await Until(() => !Directory.Exists(Chunks) && Shown("downloadButton", "Course Orientation"));
        await Quiet();
        Assert.DoesNotContain(await Rows(App), r => r.Id == "i205");
        Assert.False(Directory.Exists(Chunks + ".zip"));
    }

    [Fact]
    public async Task An_unreachable_mirror_is_passed_over_and_forgotten_for_the_next_download()
    {
        await OpenCourse();
        var mirrors = App.Services.GetRequiredService<IUserInfoContainer>();
        // The measured best mirror goes first: the unreachable one, then the server itself.
        mirrors.updateMirrorTestInfo(new MirrorTestInfo { BestUrl = "https://127.0.0.1:1/mirror/speedtest.bin" });
        await DownloadVideo();

        // From here the best mirror is the server itself, for the second download.
        mirrors.updateMirrorTestInfo(new MirrorTestInfo { BestUrl = $"https://{Server.Host}/mirror/speedtest.bin" });
        Tap("History");
        await Until(() => Shown("downloadButton", "Harappan Civilisation"));
        await Task.Delay(1000); // a second download tap within a second of the first is dropped
        await DownloadVideo("Harappan Civilisation");
        // The second video's folder holds three chunks, so it completed after the unreachable
        // mirror had been passed over.
        Assert.Equal(3, Directory.GetFiles(Path.Combine(DataDir, "LorveRixExtracted", Phone, "c101", "i203")).Length);
    }

    [Fact]
    public async Task A_chunk_that_times_out_on_the_last_mirror_is_retried_and_the_video_completes()
    {
        int served = 0;
        // Only the first request for chunk001 is delayed, by 16 s. Interlocked keeps the count
        // right when requests run at once, and later tries pass straight through.
        Server.BeforeChunk = p => p.EndsWith("chunk001.bin") && Interlocked.Increment(ref served) == 1 ? Task.Delay(16000) : Task.CompletedTask;
        try
        {
            await OpenCourse();
            // The unreachable mirror goes first, so the stalled server is the last one tried.
            App.Services.GetRequiredService<IUserInfoContainer>().updateMirrorTestInfo(new MirrorTestInfo { BestUrl = "https://127.0.0.1:1/mirror/speedtest.bin" });
            Tap("downloadButton", RowOf("Course Orientation"));
            // The wait is raised to 40 s to cover the delayed request and its retry.
            await Until(() => Shown("downloadedLabel", "Course Orientation"), 40000);
            Assert.Equal(2, Directory.GetFiles(Chunks).Length);
        }
        finally { Server.BeforeChunk = null; }
    }

    [Fact]
    public async Task A_chunk_whose_hash_does_not_match_is_not_kept_and_the_download_fails()
    {
        var chunks = Server.Chunks["vid-205"];
        var good = chunks[1];
        // The chunk's bytes are replaced by zeros of the same length but the hash is kept, so the
        // check fails.
        chunks[1] = (good.Path, new byte[good.Data.Length], good.Hash);
        try
        {
            await OpenCourse();
            Tap("downloadButton", RowOf("Course Orientation"));
            await Until(() => LastAlert().Contains("Download failed"), 20000);
            // The chunk that failed its hash is not left on disk.
            Assert.False(File.Exists(Path.Combine(Chunks, "chunk001.bin")));
            await Until(() => Shown("downloadButton", "Course Orientation"));
        }
        finally { chunks[1] = good; }
    }

    [Fact]
    public async Task Job29_a_study_material_downloads_into_the_student_folder_and_shows_downloaded()
    {
        await OpenCourse();
        await DownloadPdf();
        Assert.Contains(await Rows(App), r => r.Id == "sm-305");
    }

    [Fact]
    public async Task Job30_open_watermarks_the_pdf_and_hands_it_to_the_viewer()
    {
        await OpenCourse();
        await DownloadPdf();
        try
        {
            Tap("Open", RowOf("Syllabus.pdf"));
            // .Result blocks on the async check on each poll.
            await Until(() => PlayerLauncher.IsStudyMaterialOpen().Result);
            // The centre and footer marks embed the font they are drawn with.
            Assert.True(new FileInfo(ProcessedPdf).Length > Server.Pdfs["sm-305"].Length * 4);
            // The open PDF's id is stored as the one being viewed.
            Assert.Equal("sm-305", await App.Services.GetRequiredService<ISmallDataStorage>().getCurrentOpenStudyMaterialId());
        }
        finally { GenericUtils.CloseChildProcesses(); }
    }

    [Fact]
    public async Task A_study_material_that_cannot_be_read_shows_the_alert_and_closes_the_wait_popup()
    {
        var pdf = Server.Pdfs["sm-305"];
        // Same length, all zeros, so the file downloads but cannot be read as a PDF.
        Server.Pdfs["sm-305"] = new byte[pdf.Length];
        try
        {
            await OpenCourse();
            Tap("Download", RowOf("Syllabus.pdf"));
            // The download itself succeeds; the failure shows only on Open.
            await Until(() => Shown("Open", "Syllabus.pdf"));
            await Quiet();
            Tap("Open", RowOf("Syllabus.pdf"));
            await Until(() => LastAlert().Contains("some issue while launching pdf"));
            // After the failure alert no ExtractingPopup is left open.
            Assert.DoesNotContain(PopupHost.Open, p => p is ExtractingPopup);
        }
        finally { Server.Pdfs["sm-305"] = pdf; }
    }

    [Fact]
    public async Task Job31_deleting_a_study_material_removes_the_file_and_shows_it_not_downloaded()
    {
        await OpenCourse();
        await DownloadPdf();
        App.Dialogs.AlertAnswers.Enqueue(true);
        Tap("Delete", RowOf("Syllabus.pdf"));
        await Until(() => !File.Exists(ProcessedPdf) && Shown("Download", "Syllabus.pdf"));
    }

    [Fact]
    public async Task A_paused_study_material_resumed_from_a_server_that_ignores_the_range_is_saved_whole()
    {
        await OpenCourse();
        // A 60-page PDF served from an upload slot, which the item's URL is pointed at next.
        Server.Uploads["notes"] = new Upload { Slot = "notes", Data = Blobs.Pdf("Long notes", 60), ContentType = "application/pdf" };
        var vm = Vm;
        vm.CourseDetailsList.Single(i => i.Id == "i305").Data.Files[0].File_url = $"https://{Server.Host}/uploads/notes";
        // Continuations run asynchronously so that completing this from the handler does not
        // resume the test on the thread the handler is about to block.
        var running = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var paused = new ManualResetEventSlim();
        // The first bytes are held until the student has paused.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.DownloadingStatus) && vm.DownloadingStatus == Downloader.DownloadStatus.Running && running.TrySetResult()) paused.Wait(5000); };
        Tap("Download", RowOf("Syllabus.pdf"));
        await running.Task;
        Tap("pauseButton");
        paused.Set();
        await Quiet();
        Tap("resumeButton");
        await Until(() => File.Exists(ProcessedPdf));
        // All 60 pages are present, so the resumed file was saved whole and not appended to the
        // partial bytes.
        Assert.Equal(60, PdfSharp.Pdf.IO.PdfReader.Open(ProcessedPdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount);
    }

    [Fact]
    public async Task A_study_material_comes_from_the_alternate_url_and_fails_visibly_when_none_answers()
    {
        await OpenCourse();
        var file = Vm.CourseDetailsList.Single(i => i.Id == "i305").Data.Files[0];
        var primary = file.File_url!;
        // Both the primary and the only alternate point at a port nothing answers on, so the
        // download must fail with an alert.
        file.File_url = "https://127.0.0.1:1/files/sm/sm-305.pdf";
        file.Alternate_file_url_list = ["https://127.0.0.1:1/files/sm/sm-305.pdf"];
        Tap("Download", RowOf("Syllabus.pdf"));
        await Until(() => LastAlert().Contains("Download failed") && Shown("Download", "Syllabus.pdf"));

        // The primary URL still fails, so this success can come only from the alternate.
        file.Alternate_file_url_list = [primary];
        await Task.Delay(1000); // a user reads the alert before tapping again
        await DownloadPdf();
    }

    [Fact]
    public async Task Pdfs_of_two_pages_or_fewer_are_left_without_watermarks()
    {
        await OpenCourse();
        var raw = Path.Combine(DataDir, "LorveRix", "StudyMaterial", Phone, "c101");
        Directory.CreateDirectory(raw);
        // Builds the launcher directly to run watermarking on PDFs the test writes into the raw
        // folder.
        var launcher = new PdfLauncher(App.Services.GetRequiredService<ISmallDataStorage>(), App.Services.GetRequiredService<ILogger<CourseDetails>>(), Vm, Vm.UserPersonalInfo);
        var wm = Vm.CourseDetailsList.Single(i => i.Id == "i305").Data.Wm_Data;
        // Two pages and four pages sit on either side of the cut-off under test.
        foreach (var (id, pages) in new[] { ("two", 2), ("four", 4) })
        {
            File.WriteAllBytes(Path.Combine(raw, id + ".pdf"), Blobs.Pdf(id, pages));
            await launcher.processFileForWatermark(id, "c101", wm);
        }
        var processed = Path.Combine(DataDir, "LorveRix", "StudyMaterialProcessed", Phone, "c101");
        // The two-page file is copied byte for byte, while the four-page one is changed by its
        // watermarks.
        Assert.Equal(Blobs.Pdf("two", 2), File.ReadAllBytes(Path.Combine(processed, "two.pdf")));
        Assert.NotEqual(Blobs.Pdf("four", 4), File.ReadAllBytes(Path.Combine(processed, "four.pdf")));
    }
}
