/*
 * Handles taps on a course page's lecture and study-material entries, plus the step that runs
 * after a study-material download finishes. A lecture tap is throttled and needs connectivity. It
 * then either launches the player straight away, when PlayerLauncher reports the video folder
 * exists, or first extracts the downloaded zip with FileExtractor. The shared extractingPopup
 * field is replaced for each launch and closed when the launch ends or fails. A study-material tap
 * watermarks the PDF through PdfLauncher, then opens it in a window or in the viewer, depending on
 * the student's print permission.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Extenstions;
using LantaVia.Storage;
using LantaVia.Utils;

namespace LantaVia.Views.CorePages.CourseDetails;

public partial class CourseDetails : ContentPage
    {
        /// <summary>
        /// Tap handler for a lecture. As an async void event handler, any exception that escapes
        /// would go unobserved, so the whole body is wrapped; a failure closes the extracting popup
        /// and is logged.
        /// </summary>
        public async void ProcessForVideoLaunch(object sender, EventArgs e)
        {
            try
            {
                // Tap throttle: a tap within two seconds of the last recorded one is ignored, but
                // its time is still recorded, so a steady stream of taps keeps extending the
                // window. With taps at 100, 101 and 103 seconds, only the first runs: 101 − 100 =
                // 1 and 103 − 101 = 2, both within the limit.
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                if (now - clickedLastPlayer <= 2)
                {
                    clickedLastPlayer = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    return;
                }
                clickedLastPlayer = now;
                if (!await Connectivity.Current.IsInternetReachableQuickCascadingAsync(true))
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
                    });
                    return;
                }
                // The tap's parameter must be a CourseFolderItem; any other parameter ends the
                // handler silently. If e is not TappedEventArgs, the cast throws and the catch
                // below logs it.
                if (((TappedEventArgs)e).Parameter is not CourseFolderItem item)
                {
                    return;
                }
                var token = await storage.GetToken();
                var phoneNumber = await storage.getPhoneNumber();
                // This existence check puts "default" in place of a missing phone number, so it
                // looks in a different folder from the zip path built further down.
                if (PlayerLauncher.DoThisPathExist(item.Id, item.Course_id, phoneNumber ?? "default"))
                {
                    extractingPopup = new();
                    var userInfo = await db.GetUserInfoAsync();
                    PlayerLauncher playerLauncher = new PlayerLauncher(storage, logger, viewModel, uniqueIdHelper);
                    await storage.storeCurrentPlayingVideoId(item.Id);
                    // The popup stays up while LaunchPlayerWithVideo is awaited and closes once it
                    // returns.
                    this.ShowPopup(extractingPopup);
                    await playerLauncher.LaunchPlayerWithVideo(item.Data.Id, item.Id, token ?? "", item.Course_id, userInfo?.personal_info?.mobile ?? "");
                    extractingPopup?.Close();
                    DeleteZipFileAfterExtraction(userInfo?.personal_info?.mobile ?? "", item.Course_id, item.Id);
                }
                else
                {
                    var userInfo = await db.GetUserInfoAsync();
                    if (userInfo?.personal_info != null)
                    {
                        extractingPopup = new();
                        this.ShowPopup(extractingPopup);
                        // Archive location is AppData/LorveRix/<phone>/<courseId>/<itemId>.zip.
                        // Unlike the existence check above, a null phone number becomes an empty
                        // segment here, not "default".
                        var zipPath = Path.Combine(FileSystem.Current.AppDataDirectory, "LorveRix", phoneNumber ?? "", item.Course_id, item.Id + ".zip");
                        // The player launch and the archive cleanup run only when extraction
                        // reports success. Otherwise the student is asked to send logs.
                        if (await FileExtractor.ExtractFile(zipPath, item.Course_id, logger))
                        {
                            await storage.storeCurrentPlayingVideoId(item.Id);
                            PlayerLauncher playerLauncher = new PlayerLauncher(storage, logger, viewModel, uniqueIdHelper);
                            await playerLauncher.LaunchPlayerWithVideo(item.Data.Id, item.Id, token ?? "", item.Course_id, userInfo?.personal_info?.mobile ?? "");
                            DeleteZipFileAfterExtraction(userInfo?.personal_info?.mobile ?? "", item.Course_id, item.Id);
                        }
                        else
                        {
                            await Shell.Current.DisplayAlert("Warning", "Extraction Failed! Please send logs to team.", "cancel");
                        }
                        // The popup is closed on both the success and failure branches, and by the
                        // catch when an exception skips ahead to it.
                        extractingPopup?.Close();
                    }
                    else
                    {
                        // Reached when the database has no personal info, which the player launch
                        // needs for the mobile number.
                        await Shell.Current.DisplayAlert("Warning", "Player launch failed !", "cancel");
                    }
                }
            }
            catch (Exception ex)
            {
                extractingPopup?.Close();
                logger.LogWarning(ex, "Error: while opening video");
            }
        }

        /// <summary>
        /// Study-material tap. The connectivity and parameter checks run before the try, so only
        /// the steps after them are caught below.
        /// </summary>
        public async void ProcessForPdfLaunch(object sender, EventArgs e){
            if (!await Connectivity.Current.IsInternetReachableQuickCascadingAsync(true))
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
                });
                return;
            }
            var downloadableItem = ((TappedEventArgs)(e)).Parameter;
            // The parameter must be a Tuple whose Item1 is a course id and whose Item2 is the
            // DownloadableFile; anything else ends the handler.
            if (downloadableItem is not Tuple<string, DownloadableFile> param)
            {
                return;
            }
            DownloadableFile file = param.Item2;
            await storage.getPhoneNumber();
            var courseId = param.Item1;
            try
            {
                // Without personal info no PdfLauncher can be built, so the tap does nothing.
                var mineData = viewModel.UserPersonalInfo;
                if (mineData is null)
                {
                    return;
                }
                PdfLauncher pdfLauncher = new PdfLauncher(storage, logger, viewModel, mineData);
                await storage.storeCurrentOpenStudyMaterialId(file.Id);
                viewModel.CurrentProcessingItem = viewModel.GetStudyMaterialParentItem(file);
                // The course id for watermarking and file paths comes from the first
                // CourseDetailsList entry, while the tuple's course id becomes
                // CurrentProcessingItemId. An empty list makes First throw, which the catch
                // handles.
                var courseDetailRes = viewModel.CourseDetailsList.First();
                var courseid = courseDetailRes.Course_id;
                viewModel.CurrentProcessingItemId = courseId;
                extractingPopup = new();
                this.ShowPopup(extractingPopup);
                var wmData = viewModel.CurrentProcessingItem?.Data.Wm_Data;
                // Watermarking runs behind the popup and must finish before either opening path,
                // because both read the processed file.
                await pdfLauncher.processFileForWatermark(file.Id, courseid, wmData);
                extractingPopup?.Close();
                // When printing is allowed, the processed file at
                // BASE_STUDY_MATERIAL_PROCESSED_PATH/<mobile or "default">/<courseid>/<fileId>.pdf
                // opens in a PDF window. Otherwise LaunchViewerWithPdf opens it.
                if (viewModel.UserPersonalInfo?.allow_sm_print ?? false)
                {
                    var pdfPath = Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PROCESSED_PATH, viewModel?.UserPersonalInfo?.mobile ?? "default", courseid ,  file.Id + ".pdf");
                    pdfLauncher.OpenPdfWindow(pdfPath);
                }
                else
                {
                    await pdfLauncher.LaunchViewerWithPdf(file.Id, file.Filename, courseid);
                }
                // The opened file id is reported only after one of the two opening paths completes
                // without throwing.
                viewModel?.sendOpenPdf(file.Id);
            }
            catch (Exception ex)
            {
                // The popup is closed, then errors are reported, shown to the student and logged.
                extractingPopup?.Close();
                await viewModel.sendErrorEvents("error on OpenPdf:CourseDetails.xaml.cs", ex?.StackTrace?.ToString() ?? "No stack trace generated", ex.Message);
                await Shell.Current.DisplayAlert("Alert", "some issue while launching pdf", "Cancel");
                logger.LogCritical(ex, ":issue while opening pdf");
            }
        }

        /// <summary>
        /// Runs when a download completes. A finished study material is watermarked right away into
        /// the processed folder, so opening it later only launches the viewer; a finished video is
        /// left alone. Failures are only logged.
        /// </summary>
        public async void procesPdf(string fileId)
        {
            try
            {
                var mineData = viewModel.UserPersonalInfo;
                // Only study-material downloads are processed, and only when personal info is
                // loaded, since PdfLauncher needs it.
                if (!viewModel.DownloadingItemType.Contains("STUDY_MATERIAL") || mineData is null)
                {
                    return;
                }
                // The course id prefers the item currently being processed and falls back to the
                // first course entry.
                var courseid = viewModel.CurrentProcessingItem?.Course_id ?? viewModel.CourseDetailsList.First().Course_id;
                PdfLauncher pdfLauncher = new PdfLauncher(storage, logger, viewModel, mineData);
                // The watermarking runs through Task.Run and is awaited, so its exceptions still
                // reach the catch below.
                await Task.Run(() => pdfLauncher.processFileForWatermark(fileId, courseid, viewModel.CurrentProcessingItem?.Data.Wm_Data));
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, ":issue while processing downloaded pdf");
            }
        }
    }
