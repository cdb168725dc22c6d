/*
 * Shows one course inside a .NET MAUI Shell page: its folder tree, tabs, video and study-material
 * downloads and deletions, live classes and MCQ tests. Shell navigation sets ItemId. When the page
 * loads, it fetches the folder listing, mains-test practice details and live classes, then
 * registers for DownloadCompleteMessage. Those messages pause, resume, cancel or finish the
 * download the view model is running. Folder navigation uses the view model's CoursPath as a
 * stack: a folder tap pushes an id, and back removes the last one. Most handlers first check that
 * the internet is reachable, and after any change they recompute the total course size with
 * ComputeTotalCourseSize.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Downloader;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Networking;
using System.ComponentModel;
using LantaVia.ApiService;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.Popups;
using LantaVia.Storage;
using LantaVia.Storage.Db;
using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages.CourseDetails;


[QueryProperty(nameof(ItemId), nameof(ItemId))]
public partial class CourseDetails : ContentPage
{
    /// <summary>
    /// Item_type values of a row as its download moves on (see DownloaderStatusFactory).
    /// </summary>
    public enum FileTypes
    {
        VIDEO,
        VIDEO_DOWNLOADING,
        VIDEO_DOWNLOADED,
        STUDY_MATERIAL,
        STUDY_MATERIA_DOWNLOADED
    }

    /// <summary>
    /// Course id taken from the navigation query; Loaded uses it to fetch folder details,
    /// mains-test details and live classes.
    /// </summary>
    private string itemId = "";
    private IFileExtractor<bool> FileExtractor;
    private ISmallDataStorage storage;
    /// <summary>
    /// Assigned asynchronously by setupDatabase, so it can still be unset for a short time after
    /// the constructor returns.
    /// </summary>
    private IDataAccessLayer db;
    private IConnectivity connectivity;
    private readonly ServerLogger serverLogger;
    /// <summary>
    /// Set by Shell through the QueryProperty attribute on the class, using the query key "ItemId".
    /// </summary>
    public string ItemId
    {
        get => itemId;
        set
        {
            itemId = value;
            OnPropertyChanged(nameof(ItemId));
        }
    }

    private CourseDetailsViewModel viewModel;


    private ExtractingPopup extractingPopup;
    /// <summary>
    /// Kept in a field so the message handler, OnDisappearing and OnNavigatedFrom can close the
    /// popup that the download handler opened.
    /// </summary>
    private DownloadingPopup? downloadPopup;
    private RequestVideoAccessPopup? requestVideoAccessPopup;
    private SubmitMainsTestPracticeCopyPopup? submitMainsTestPopup;


    /// <summary>
    /// Switched by ViewModel_PropertyChanged while the view model reports IsPageLoading.
    /// </summary>
    private bool IsPopupShown = false;
    private readonly ILogger<CourseDetails> logger;
    private readonly IUserInfoContainer infoContiner;
    private long clickedLastPlayer;
    private UniqueIdHelper uniqueIdHelper;

    /// <summary>
    /// Unix time in milliseconds of the last download tap that was let through. It starts at 0, so
    /// the first tap always passes the debounce.
    /// </summary>
    private long lastClicked;


    public CourseDetails(IFileExtractor<bool> FileExtractor,
        CourseDetailsViewModel viewModel,
        ISmallDataStorage storage,
        DatabaseFactory factory,
        ILogger<CourseDetails> logger,
        IUserInfoContainer infoContiner,
        UniqueIdHelper uniqueIdHelper,
        ServerLogger serverLogger)
    {
        InitializeComponent();
        this.viewModel = viewModel;
        this.FileExtractor = FileExtractor;
        // The view model is the BindingContext, so the page's XAML bindings resolve against it.
        BindingContext = viewModel;
        this.storage = storage;
        connectivity = Connectivity.Current;
        this.logger = logger;
        this.infoContiner = infoContiner;
        this.uniqueIdHelper = uniqueIdHelper;
        this.serverLogger = serverLogger;
        // Not awaited: setupDatabase is async void, so construction finishes before
        // GetDatabaseInstance completes.
        setupDatabase(factory);
    }

    public async void setupDatabase(DatabaseFactory factory)
    {
        db = await factory.GetDatabaseInstance();
    }

    /// <summary>
    /// ConstrainedInternet warns at once. Any other state except Internet (for example None or
    /// Local) triggers a delayed recheck. Internet shows nothing.
    /// </summary>
    private void NetworkConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        if (e.NetworkAccess == NetworkAccess.ConstrainedInternet)
        {
            DisplayAlert("Warning", "Internet access is available but is limited.", "OK");
        }
        else if (e.NetworkAccess != NetworkAccess.Internet)
        {
            checkAndDisplayNetworkAlert();
        }
    }

    private async void checkAndDisplayNetworkAlert()
    {
        // Waits one second and checks again, so a drop that recovers within that second shows no
        // alert.
        await Task.Delay(1000);
        if (!await connectivity.IsInternetReachableQuickCascadingAsync(skipPing: true))
        {
            await DisplayAlert("Warning", "Check your Internet connection", "OK");
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Each subscription here is removed in OnDisappearing, so handlers do not pile up when the
        // page appears more than once.
        Loaded += CourseDetails_Loaded;
        viewModel.PropertyChanged += ViewModel_PropertyChanged;
        connectivity.ConnectivityChanged += NetworkConnectivityChanged;
        // Converts free bytes to gigabytes with two decimals: 5368709120 bytes / 1073741824 =
        // "5.00 GB free".
        freeDiskLabel.Text = $"{DriveHelper.getDriveSize() / (1024.0 * 1024 * 1024):F2} GB free";
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Closes any open download popup when the page goes out of view.
        downloadPopup?.Close();
        Loaded -= CourseDetails_Loaded;
        viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        connectivity.ConnectivityChanged -= NetworkConnectivityChanged;
    }

    /// <summary>
    /// While loading, each property change flips the flag. If it is false it becomes true, and on
    /// the next change it falls back to false. When not loading, it is always false.
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (viewModel.IsPageLoading && !IsPopupShown)
        {
            IsPopupShown = true;
        }
        else
        {
            IsPopupShown = false;
        }
    }

    private async void CourseDetails_Loaded(object? sender, EventArgs e)
    {
        // Order matters: the folder details push itemId onto the path before the other two lookups
        // use the same id.
        await GetCourseFolderDetails();
        await viewModel.GetMainstestPracticeDetails(itemId);
        await viewModel.getCourseSpecificLiveClasses(itemId);
        // WeakReferenceMessenger throws if the same recipient registers twice for a message type,
        // so a repeated Loaded returns here.
        if (WeakReferenceMessenger.Default.IsRegistered<DownloadCompleteMessage>(this)){
            return ;
        }
        WeakReferenceMessenger.Default.Register<DownloadCompleteMessage>(this, async (recipient, message) =>
        {
            // Messages are ignored until course rows exist, because courseId comes from the first
            // row.
            if (viewModel.CourseDetailsList != null && viewModel.CourseDetailsList.Count > 0)
            {
                string courseId = viewModel.CourseDetailsList.First().Course_id;

                string? phoneNumber = await storage.getPhoneNumber();

                // "pause", "resume" and "cancelled" act only while CurrentDownloadingItemId is
                // set. Any other text, or one of those three with no current download, reaches the
                // completion branch below.
                if (message.message.Equals("pause") && viewModel.CurrentDownloadingItemId != null)
                {
                    viewModel.PauseDownload();

                }
                else if (message.message.Equals("resume") && viewModel.CurrentDownloadingItemId != null)
                {
                    if(await connectivity.IsInternetReachableQuickCascadingAsync(skipPing: true))
                    {
                        viewModel.ResumeDownload();
                    }
                    else
                    {
                        // The alert is sent to the main thread because the messenger callback may
                        // run off the UI thread.
                        await MainThread.InvokeOnMainThreadAsync(async () => {
                            await DisplayAlert("Warning", "Check your Internet connection", "OK");
                        });
                    }

                }
                else if (message.message.Equals("cancelled") && viewModel.CurrentDownloadingItemId != null)
                {
                    await viewModel.CancelDownload(viewModel.CurrentDownloadingItemId ?? "");
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        downloadPopup?.Close();
                    });
                }
                else
                {
                    viewModel.MarkDownloadComplete();
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        downloadPopup?.Close();
                        // Passes the last CoursPath entry, the folder being shown, to
                        // OnBreadcrumbClick after the download finishes.
                        viewModel.OnBreadcrumbClick(viewModel.CoursPath.Last());
                        if(viewModel.CurrentDownloadingItemId != null)
                        {
                            procesPdf(viewModel.CurrentDownloadingItemId);
                        }
                    });

                    // The size total is computed on the thread pool. "default" stands in when
                    // storage has no phone number.
                    await Task.Run(() =>
                    {
                        viewModel.ComputeTotalCourseSize(courseId, phoneNumber ?? "default");
                        return true;
                    });
                }
            }
        });
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // && binds tighter than ||, so this reads (popup set && Running) || Paused. A paused
        // download is cancelled even when no popup exists.
        if(downloadPopup != null && viewModel.DownloadingStatus==DownloadStatus.Running || viewModel.DownloadingStatus ==DownloadStatus.Paused)
        {
            downloadPopup?.Close();
            await viewModel.CancelDownload(viewModel.CurrentDownloadingItemId ?? "");
        }
        // Unregistering stops download messages from reaching this page after navigation away. It
        // also lets a later Loaded register again.
        WeakReferenceMessenger.Default.Unregister<DownloadCompleteMessage>(this);
    }

    /// <summary>
    /// Waits 500 ms, loads user info, then appends itemId to the path before GetCourseDetails reads
    /// that path.
    /// </summary>
    public async Task GetCourseFolderDetails()
    {
        await Task.Delay(500);
        await viewModel.FetchUserInfo();
        viewModel.AppendCourseFolderId(itemId);
        viewModel.GetCourseDetails();
    }


    private async void GoBack(object sender, EventArgs e)
    {
        if(!await connectivity.IsInternetReachableQuickCascadingAsync(skipPing: true))
        {
            await MainThread.InvokeOnMainThreadAsync(async () => {
                await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
            });
            return;
        }

        //find index for "COURSE_CONTENT" index
        int courseItemIndex = -1;
        // The loop does not stop early, so if several tabs are COURSE_CONTENT the last index wins.
        for (int i = 0; i < viewModel.CoursTabList.Count; i++)
        {
            if (viewModel.CoursTabList[i].Tab_content_type.Equals("COURSE_CONTENT"))
            {
                courseItemIndex = i;
            }
        }

            // The course-content tab must be at index 0 and the path must have at most 2 entries
            // to leave the page. With a deeper path, for example [A,B,C], C is removed and B is
            // listed again. Any other tab, or no COURSE_CONTENT tab, pops to root.
            if (MainTabView.SelectedIndex == courseItemIndex && courseItemIndex != -1 && viewModel.CoursPath.Count() <= 2 && MainTabView.SelectedIndex == 0)
            {
                await Shell.Current.Navigation.PopToRootAsync();
            }
            else if (MainTabView.SelectedIndex == courseItemIndex && courseItemIndex != -1 && viewModel.CoursPath.Count() > 2)
            {
                try
                {
                    string? phoneNumber = await storage.getPhoneNumber();
                    await Task.Delay(500);
                    // The path entry and the breadcrumb name are removed together so the two stay
                    // the same length.
                    viewModel.RemoveCourseFolderId(viewModel.CoursPath.Last());
                    viewModel.RemoveFolderNameInBreadCrums();
                    viewModel.GetCourseDetails();
                    // Here the size is computed only when the parent folder has rows, and it runs
                    // inline rather than through Task.Run.
                    if (viewModel.CourseDetailsList.Count > 0)
                    {
                        string courseId = viewModel.CourseDetailsList.First().Course_id;
                        viewModel.ComputeTotalCourseSize(courseId, phoneNumber ?? "");
                    }
                }
                catch (Exception ex) { Console.Write(ex.Message); }
            }
            else
            {
                await Shell.Current.Navigation.PopToRootAsync();
            }
        }

    private async void FolerTemplate_Clicked(object? sender, EventArgs e)
    {
        if (!await connectivity.IsInternetReachableQuickCascadingAsync(skipPing: true))
        {
            await MainThread.InvokeOnMainThreadAsync(async () => {
                await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
            });
            return ;
        }
        // The cast throws InvalidCastException if the event args are not TappedEventArgs.
        object obj = ((TappedEventArgs)e).Parameter;
        if (obj is CourseFolderItem item && item!=null)
        {
            // Taps made while the page is loading are dropped, so the path cannot change during a
            // fetch.
            if (viewModel.IsPageLoading)
            {
                return;
            }
            await Task.Delay(500);
            // In a custom format ":" is the culture's time separator, and some cultures use ".";
            // Replace turns any "." back into ":".
            viewModel.SendFolderEvent(new FolderLogModel
            {
                Course_id = item.Course_id,
                Activity_type = "FOLDER_OPEN",
                Course_item_id = item.Id,
                Activity_datetime = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}".Replace(".",":")
            });
            // The folder id and its name are pushed together, then the listing is reloaded for the
            // new last path entry.
            viewModel.AppendCourseFolderId(item.Id);
            viewModel.AppendFolderNameInBreadCrums(item.Folder_name);
            viewModel.GetCourseDetails();
            string? phoneNumber = await storage.getPhoneNumber();
            string courseId = item.Course_id;

            await Task.Run<bool>(()=>{
                viewModel.ComputeTotalCourseSize(courseId, phoneNumber ?? "default");
                return true;
            });
        }
    }

    private async void OnDeleteButtonClicked(object? sender, EventArgs e)
    {
        if (!await connectivity.IsInternetReachableQuickCascadingAsync(skipPing: true))
        {
            await MainThread.InvokeOnMainThreadAsync(async () => {
                await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
            });
            return;
        }

        // The confirmation is shown before the parameter is checked. Declining, or a parameter
        // that is not a CourseFolderItem, does nothing.
        bool confirm = await Shell.Current.DisplayAlert("Delete Video", "Are you sure you want to clear this video's cache?", "Yes", "no");
        object obj = ((TappedEventArgs)e).Parameter;
        if (obj is CourseFolderItem item && confirm)
        {
            // CurrentProcessingItem is set before DeleteDownloadedFile runs.
            viewModel.CurrentProcessingItem = item;
            await viewModel.DeleteDownloadedFile(item.Id);
            string? phoneNumber = await storage.getPhoneNumber();
            string courseId = item.Course_id;

            await Task.Run<bool>(()=>{
                viewModel.ComputeTotalCourseSize(courseId, phoneNumber ?? "default");
                return true;
            });
        }
    }

    private async void OnDownloadButtonClicked(object? sender, EventArgs e)
    {
        // Debounce: a tap within one second (1000 ms) of the last one that passed is dropped.
        if(lastClicked - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()<=-1000)
        {
            lastClicked = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
        else
        {
            return ;
        }
        if (!await connectivity.IsInternetReachableQuickCascadingAsync(skipPing: true))
        {
            await MainThread.InvokeOnMainThreadAsync(async () => {
                await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
            });
            return;
        }

        object obj = ((TappedEventArgs)e).Parameter;
        if (obj is CourseFolderItem item)
        {
            if(item!=null && viewModel.IsPageLoading==false)
            {
                // Free space in bytes, the same value shown on the free-disk label.
                long availableDriveSize = DriveHelper.getDriveSize();

                // The item needs 2.5 times its size in free space. For a 400000000-byte file,
                // fewer than 1000000000 free bytes cancels the sync.
                if( ((long)(item.Data.Size * 2.5)) > availableDriveSize)
                {
                    await Shell.Current.DisplayAlert("Warning", "Sync canceled! Insufficient storage ", "OK");
                    return ;
                }

                // Reachability is checked a second time after the storage check, before the popup
                // opens.
                if (await connectivity.IsInternetReachableQuickCascadingAsync(skipPing: true))
                {
                    await viewModel.FetchUserInfo();
                    downloadPopup = new DownloadingPopup(viewModel);
                    this.ShowPopup(downloadPopup);
                    // Contains also matches VIDEO_DOWNLOADING and VIDEO_DOWNLOADED, so every video
                    // state goes through DownloadedFile before queueing.
                    if (item.Item_type.Contains("VIDEO"))
                    {
                        viewModel.DownloadedFile(item);
                    }
                    viewModel.CurrentProcessingItem = item;
                    await viewModel.QueueFileDownload(item);
                }
                else
                {

                    await MainThread.InvokeOnMainThreadAsync(async () => {
                        await DisplayAlert("Warning", "Check your Internet connection", "OK");
                    });
                }
            }
        }
        else
        {
            // A study-material tap passes a Tuple: Item1 becomes CurrentProcessingItemId, and
            // Item2 is the file to fetch.
            Tuple<string,DownloadableFile>? safeStudyMaterialItem = ((TappedEventArgs)e).Parameter as Tuple<string, DownloadableFile>;
            if(safeStudyMaterialItem != null)
            {
                DownloadableFile studyMaterialItem = safeStudyMaterialItem.Item2;
                viewModel.CurrentProcessingItemId = safeStudyMaterialItem.Item1;
                if (viewModel.IsPageLoading == false)
                {
                    if (await connectivity.IsInternetReachableQuickCascadingAsync(skipPing: true))
                    {
                        await viewModel.FetchUserInfo();
                        downloadPopup = new DownloadingPopup(viewModel);
                        this.ShowPopup(downloadPopup);
                        CourseFolderItem? studyMaterialParentItem = viewModel.GetStudyMaterialParentItem(studyMaterialItem);
                        // Without a parent folder row nothing is queued, but the download popup is
                        // already showing.
                        if (studyMaterialParentItem != null)
                        {
                            CourseFolderItem parentItem= viewModel.GetStudyMaterialParentItem(studyMaterialItem)!;

                            viewModel.CurrentProcessingItem = parentItem ?? new CourseFolderItem();
                            viewModel.DownloadedStudyMaterial(studyMaterialParentItem, studyMaterialItem.Id);
                            await viewModel.QueueStudyMaterialDownload(studyMaterialItem);


                        }
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Check your Internet connection", "OK");
                    }
                }
            }
            else
            {
                await DisplayAlert("in else", "in else", "in else");
            }
        }
    }



    /// <summary>
    /// Deletes the zip at BASE_PATH/phone/course/fileId.zip only if an extraction folder exists
    /// under BASE_EXTRACTED_PATH and holds at least one file. The folder may be named fileId.zip or
    /// fileId. If the zip exists but fileId exists empty, the zip is kept. Errors are logged, not
    /// rethrown.
    /// </summary>
    public async void DeleteZipFileAfterExtraction(string phoneNumber, string courseId, string fileId)
    {
        await Task.Run(() =>
        {
            try
            {
                bool isZipFileExists = System.IO.File.Exists(Path.Combine(PlatformStorage.BASE_PATH, phoneNumber, courseId, fileId + ".zip"));
                bool isExtractZipDirExists = Directory.Exists(Path.Combine(PlatformStorage.BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId + ".zip"));
                bool isExtractedFileExists = Directory.Exists(Path.Combine(PlatformStorage.BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId ?? "") );
                bool isExtractedZipFileExists = isExtractZipDirExists ? Directory
                    .EnumerateFiles(Path.Combine(PlatformStorage.BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId + ".zip")).Any() : false;
                bool isExtractedFileExists2 = isExtractedFileExists ? Directory
                    .EnumerateFiles(Path.Combine(PlatformStorage.BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId ?? "")).Any() : false;

                // Because each file check implies its folder exists, this reduces to: the zip
                // exists and either extraction folder contains a file.
                if (isZipFileExists && (isExtractedFileExists ||isExtractZipDirExists)
                    && (isExtractedZipFileExists || isExtractedFileExists2))
                {
                    File.Delete((Path.Combine(PlatformStorage.BASE_PATH, phoneNumber, courseId, fileId + ".zip")));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                logger.LogWarning(ex,": while deleting unzip file");
            }
        });
    }

    public async void DeleteStudyMaterial(object sender, EventArgs e)
    {

        if (!await connectivity.IsInternetReachableQuickCascadingAsync(skipPing: true))
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
            });
            return;
        }


        // The confirmation is shown before the parameter is read. A declined prompt or a
        // non-DownloadableFile parameter ends the handler.
        bool confirm = await Shell.Current.DisplayAlert("Clear Study Material",
                                             "Are you sure you want to clear this Study Material Data?",
                                             "Yes", "no");

        // Unlike the download handler, this one expects the DownloadableFile itself, not a Tuple.
        DownloadableFile? downloadableItem = ((TappedEventArgs)e).Parameter as DownloadableFile;
        if (downloadableItem != null && confirm) {

            try
            {
                await viewModel.DeleteDownloadedStudyMaterial(downloadableItem.Id);
                string? phoneNumber = await storage.getPhoneNumber();
                // First() throws on an empty list. The catch below then logs it and the size is
                // not recomputed.
                string courseId = viewModel.CourseDetailsList.First().Course_id;

                await Task.Run<bool>(() => {
                    viewModel.ComputeTotalCourseSize(courseId, phoneNumber ?? "default");
                    return true;
                });
            }
            catch (Exception ex) {
                logger.LogWarning(ex, ": while deleting study material file");
            }
        }
    }

    /// <summary>
    /// A tab header shows its tab's content; tabs are numbered in server order (CoursTabList).
    /// </summary>
    private void OnTabHeaderClicked(object? sender, EventArgs e)
    {
        if (sender is Button button && button.BindingContext is TabModel tab)
        {
            // Selects the tab by the Index stored on its TabModel.
            MainTabView.SelectedIndex = tab.Index;
        }
    }

    private async void OnRefreshClicked(object sender, TappedEventArgs e)
    {
        // Re-runs the same delayed fetch used on load.
        await GetCourseFolderDetails();
    }

    private async void OnRequestVideoAccessClicked(object sender, EventArgs e)
    {
        object obj = ((TappedEventArgs)e).Parameter;
        if (obj is not CourseFolderItem item)
        {
            return ;
        }
        try
        {
            // The popup opens only when GetCourseExpiry returns true. Any exception ends the
            // handler without a message.
            bool popupEligible = await viewModel.GetCourseExpiry(item.Id);
            if (popupEligible == false) { return; }
            requestVideoAccessPopup = new RequestVideoAccessPopup(viewModel, item.Id, logger);
            this.ShowPopup(requestVideoAccessPopup);
        }
        catch(Exception)
        {
        }
    }

    private async void LiveClassJoinHorizontalCourseItemTemplate_AttendClicked(object? sender, CourseFolderItem e)
    {
        if(sender is View view)
        {
            if(view.BindingContext is CourseFolderItem courseFolderItem)
            {
                try
                {
                    // A stored flag picks which hardware id uniqueIdHelper reads before the
                    // launch: processor id when it is false, motherboard serial otherwise.
                    bool isMotherBoardIdWork = await storage.doesMoterboardIdWork();

                    if (isMotherBoardIdWork==false)
                    {
                        uniqueIdHelper.GetProcessorId();
                    }
                    else{
                        uniqueIdHelper.GetMotherboardSerialNumber();
                    }


                    string? authToken = await storage.GetToken();
                    // A missing token, missing user info or missing personal_info all return
                    // without launching.
                    if(authToken == null)
                    {
                        return ;
                    }

                    UserInfo? userInfo = infoContiner.getUserInfo();

                    if(userInfo == null)
                    {
                        return ;
                    }
                    if(userInfo.personal_info != null)
                    {
                        LiveClassLauncher liveClassLauncher = new LiveClassLauncher(serverLogger, logger,storage,uniqueIdHelper);
                        // The class id comes from the sender's BindingContext item. Missing user
                        // fields are sent as "".
                        await liveClassLauncher.LaunchLiveClass(
                            liveClassId: courseFolderItem.Data.Id,
                            token: authToken,
                            "YOUR_ACCOUNT_ID",
                            userId: userInfo?.personal_info?.id ?? "",
                            phoneNumber: userInfo?.personal_info?.mobile ?? "",
                            nameOfUser: userInfo?.personal_info?.name ?? ""
                            );
                    }

                }
                catch(Exception ex)
                {
                    logger.LogCritical(ex, ":issue while opening live class");
                }
            }
        }
    }

    private void TabbedMainsTestPractice_OnSubmitCopyClicked(object? sender, EventArgs e)
    {
        // The popup shares the view model, so the copy it submits reads the page's current state.
        submitMainsTestPopup = new SubmitMainsTestPracticeCopyPopup(viewModel);
        this.ShowPopup(submitMainsTestPopup);
    }

    private async void McqTestItemTemplate_ViewDetailsClicked(object? sender, McqTestItem e)
    {
        if (sender is View view && view.BindingContext is McqTestItem mcqItem)
        {
            try
            {
                // Routes by the McqTestPage name with three query values taken from e, slug ""
                // when null. Navigation errors are shown in an alert.
                await Shell.Current.GoToAsync(nameof(McqTestPage), parameters: new Dictionary<string, object>
                {
                    ["course_item_id"] = e.Course_item_id,
                    ["course_name"] = e.Title,
                    ["slug"] = e.Slug ?? "",
                });
            }catch(Exception ex) {
                await Shell.Current.DisplayAlert("warning", ex.Message, "OK");
            }
        }
    }
}
