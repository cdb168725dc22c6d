/*
 * Popup for submitting a PDF practice answer copy for the course held in the shared view model.
 * The user picks a file, which is size-checked and uploaded through the view model; the uploaded
 * file can be deleted, and the copy is then submitted with the number of questions answered. The
 * view model is also the binding context, so upload and submission status shown in the popup come
 * from it. Every button handler does nothing while the submission status reads Uploading, and
 * needs internet reachability before doing any work. Submission requires an earlier upload whose
 * status reads Success.
 */
using CommunityToolkit.Maui.Views;
using FFImageLoading;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Extenstions;
using LantaVia.ViewModels;
using WindowsAPICodePack.Dialogs;

namespace LantaVia.Popups;

public partial class SubmitMainsTestPracticeCopyPopup : Popup
{
    CourseDetailsViewModel viewModel;
    /// <summary>
    /// Holds the most recent open-file dialog so it can be disposed before the next pick and when
    /// the popup closes.
    /// </summary>
    CommonOpenFileDialog dialog;

    public SubmitMainsTestPracticeCopyPopup(CourseDetailsViewModel viewModel)
    {
        InitializeComponent();
        this.viewModel = viewModel;
        BindingContext = viewModel;
    }

    private void CloseButtonClicked(object sender, EventArgs e)
    {
        // Disposes the file dialog left over from the last pick before the popup is dismissed.
        dialog.TryDispose();
        Close();
    }

    /// <summary>
    /// Async void and not awaited by its caller, so any exception must be handled here; failures
    /// are only written to the console.
    /// </summary>
    public async void PickPdf()
    {
        try
        {
            dialog = new CommonOpenFileDialog();
            dialog.Multiselect = false;
            dialog.IsFolderPicker = false;
            dialog.Filters.Add(new CommonFileDialogFilter("Video", "*.pdf"));

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                string selectedFile = dialog.FileName;

                FileInfo fileInfo = new FileInfo(selectedFile);

                // The extension check is exact and case-sensitive, so a name ending in ".PDF" is
                // rejected even though the dialog filter shows it.
                if (!fileInfo.Extension.Equals(".pdf"))
                {
                    await Shell.Current.DisplayAlert("Warning", "Only Pdf files are allowed!", "OK");
                    return;
                }

                // Converts bytes to megabytes using 1024 × 1024; for example, 5,242,880 bytes
                // gives 5.0.
                var fileSizeInMB = fileInfo.Length / 1048576.0;

                // A file exactly at the limit is accepted, because the limit only has to be
                // greater than or equal to the size.
                if (viewModel.PracticeModel.Course.Mains_practice_answer_file_size_limit_in_mb >= fileSizeInMB)
                {
                    await viewModel.UploadMainsPracticeFile(selectedFile);
                }
                else
                {
                    await Shell.Current.DisplayAlert("Warning", $"Maxinum file size limit is {viewModel.PracticeModel.Course.Mains_practice_answer_file_size_limit_in_mb} MB", "OK");
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
        }
    }

    private async void OnFileSelectClicked(object sender, EventArgs e)
    {
        // Status is compared as the enum's name string, so a pick cannot start while an upload is
        // in progress.
        if (viewModel.MainsFormSubmissionStatus == FormSubmissionStatus.Uploading.ToString())
        {
            return;
        }

        // Releases any earlier dialog before PickPdf creates a new one.
        dialog.TryDispose();

        if (await Connectivity.Current.IsInternetReachableQuickCascadingAsync(true))
        {
            PickPdf();
        }
        else
        {
            await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
        }
    }

    private async void OnFileDeleteClicked(object sender, EventArgs e)
    {
        if (viewModel.MainsFormSubmissionStatus == FormSubmissionStatus.Uploading.ToString())
        {
            return;
        }

        if (await Connectivity.Current.IsInternetReachableQuickCascadingAsync(true))
        {
            // Deletion only runs if the user chooses "Yes" in the confirmation prompt.
            if (await Shell.Current.DisplayAlert("Confirmation", "Sure? This will delete the file completely.", "Yes", "Cancel"))
            {
                await viewModel.DeleteUploadedMainsPracticeFile();
            }
        }
        else
        {
            await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
        }
    }

    private async void OnSubmitClicked(object sender, EventArgs e)
    {
        if (viewModel.MainsFormSubmissionStatus == FormSubmissionStatus.Uploading.ToString())
        {
            return;
        }

        if (await Connectivity.Current.IsInternetReachableQuickCascadingAsync(true))
        {
            try
            {
                // Requires that the last upload reported Success, so submitting without a finished
                // upload is refused.
                if (!viewModel.MainsPracticeFileUploadStatus.Equals(FileUploadStatus.Success.ToString()))
                {
                    await Shell.Current.DisplayAlert("Warning", "Please select a file", "OK");
                    return;
                }

                // Treats a missing subject, a missing Id, or the "None" placeholder Id as no
                // subject chosen.
                if (viewModel.SelectedCourseForMainsPractice == null || viewModel.SelectedCourseForMainsPractice?.Id == null ||
                    viewModel.SelectedCourseForMainsPractice.Id.Equals("None"))
                {
                    await Shell.Current.DisplayAlert("Warning", "Please select a subject", "OK");
                    return;
                }

                if (NumberOfQuestionsInThisAttempt.Text == null || NumberOfQuestionsInThisAttempt.Text.Length <= 0)
                {
                    await Shell.Current.DisplayAlert("Warning", "Please enter the number of questions answered in this submission", "OK");
                    return;
                }

                if (NumberOfQuestionsInThisAttempt.Text.Length > 0)
                {

                    // Text that is not a whole number throws here, and the catch below shows the
                    // exception message.
                    int attempts = int.Parse(NumberOfQuestionsInThisAttempt.Text);

                    // If PracticeModel is null, the lifted comparison is false and the
                    // remaining-per-day check is skipped; for example, entering 3 when 2 remain
                    // shows the warning.
                    if (attempts > viewModel.PracticeModel?.Mains_practice_remaining_submission_per_day)
                    {
                        await Shell.Current.DisplayAlert("Warning",
                            $"You are trying to attempt {attempts} questions, but only " +
                            $"{viewModel.PracticeModel?.Mains_practice_remaining_submission_per_day} attempts are remaining. " +
                            $"Please adjust your selection accordingly.", "OK");
                        return;
                    }


                    var response = await viewModel.SubmitMainsTestPracticeCopy(attempts);

                    if (response != null && response.Status == Status.Success)
                    {
                        // Reloads the practice details after a successful submission, so counts
                        // such as the remaining submissions are refreshed before the popup closes.
                        await viewModel.GetMainstestPracticeDetails(viewModel.CourseDetail.Id);

                        await Shell.Current.DisplayAlert("Warning", "Mains practice copy submitted successfully", "OK");

                        this.Close();
                    }

                    else
                    {
                        // A null response shows an alert with an empty message.
                        await Shell.Current.DisplayAlert("Error", response?.Message, "OK");
                    }

                }

            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }

        }
        else
        {
            await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
        }
    }
}
