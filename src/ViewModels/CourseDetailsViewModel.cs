/*
 * Backs a course detail page. It loads one folder level of a course from the API, marks which
 * entries are already on disk by checking database records against platform storage, and exposes
 * them as a searchable list with breadcrumbs. Folder navigation keeps CoursPath, the breadcrumb
 * names and PathToCallForDetails in step, and GetCourseDetails fetches whatever path they build.
 * Video and study material downloads share one downloader field that is switched between the
 * multi-file and single-file downloaders. Progress events flow through ProgressChanged into
 * ChangeDownloadProgressPercentage, which at 100 percent saves a database record and broadcasts
 * "completed". The class also handles deletion, cancellation, pause and resume, expiry extension
 * requests, MCQ and live class listings, and the upload and submission of mains practice files.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using LantaVia.ApiService;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.DownloadingSytem;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.Storage;
using LantaVia.Storage.Db;
using LantaVia.Utils;
using LantaVia.ViewModels.FunctionalityInterfaces;
using LantaVia.Storage.OnlyDbModels;
using LantaVia.Models;
using DownloadStatus = Downloader.DownloadStatus;

namespace LantaVia.ViewModels;

public partial class CourseDetailsViewModel : ObservableObject, IErrorLogReporter
{
    private ILogger<CourseDetailsViewModel> logger;

    /// <summary>
    /// Filled from the course title on the first successful load only, when the breadcrumb names
    /// still hold just the root entry.
    /// </summary>
    [ObservableProperty] private string courseName = "";

    /// <summary>
    /// Every change runs OnUserSearchChanged, which filters CourseDetailsList against
    /// CourseDetailsListOriginal.
    /// </summary>
    [ObservableProperty] private string userSearch = "";

    /// <summary>
    /// Holds the byte count from the latest progress event. The download, cancel and completion log
    /// events send it as Download_size.
    /// </summary>
    [ObservableProperty] private long currentDownloadSize;
    /// <summary>
    /// Setting this raises a change for CoursTabList too, so tab bindings rebuild from the new
    /// course's Tab_list.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CoursTabList))]
    private Course? courseDetail;

    /// <summary>
    /// Each read builds a new collection. The collection is never null: a missing course, a null
    /// Tab_list or an empty Tab_list all give an empty collection.
    /// </summary>
    public ObservableCollection<TabModel>? CoursTabList
    {
        get
        {
            if(CourseDetail != null)
            {
                if (CourseDetail.Tab_list != null)
                {
                    if (CourseDetail.Tab_list.Count > 0)
                    {
                        // This refers to the same list object as CourseDetail.Tab_list, not a
                        // copy. The writes below therefore stamp Index and Enabled onto the
                        // course's own TabModel objects, in their existing order. For example,
                        // three tabs get Index 0, 1 and 2, and all three become enabled.
                        var reversedMenu = CourseDetail.Tab_list;
                        for (var i = 0; i < reversedMenu.Count; i++)
                        {
                            reversedMenu[i].Index = i;
                            reversedMenu[i].Enabled = true;
                        }
                        
                        return new ObservableCollection<TabModel>(reversedMenu);
                    }
                }
            }
            return new ObservableCollection<TabModel>([]);
        }
    }

    /// <summary>
    /// Holds the full, unfiltered listing. GetCourseDetails fills it with the same item objects as
    /// CourseDetailsList, so any flag set on an item shows up in both. Search uses it as the source
    /// to restore from.
    /// </summary>
    [ObservableProperty] private ObservableCollection<CourseFolderItem>? courseDetailsListOriginal = new ();

    /// <summary>
    /// Replaced only on a successful response with data, through getCourseSpecificLiveClasses.
    /// </summary>
    [ObservableProperty] private LiveClassList liveClassFolderItems = new();

    /// <summary>
    /// Replaced only when the MCQ listing call succeeds with data. checkIfMcqNeeded triggers that
    /// call only when the course has an MCQ tab.
    /// </summary>
    [ObservableProperty] private McqTestList mcqTestListItems = new();

    /// <summary>
    /// Holds the list the page shows. Download state changes mutate its items in place and then
    /// raise a change notification by name.
    /// </summary>
    [ObservableProperty] private ObservableCollection<CourseFolderItem>? courseDetailsList = new ();

    [ObservableProperty] private MainsTestPracticeModel? practiceModel;

    /// <summary>
    /// Starts as the "None" placeholder that GetMainstestPracticeDetails inserts. Its Id is sent as
    /// Subject_id when the practice form is submitted.
    /// </summary>
    [ObservableProperty] private SubjectList selectedCourseForMainsPractice;

    /// <summary>
    /// The completion, delete, cancel and PDF-open log events read Course_id, Id and Data.Id from
    /// this item. It must be set before those paths run, or their catch blocks receive the null
    /// dereference.
    /// </summary>
    [ObservableProperty] private CourseFolderItem? currentProcessingItem;

    /// <summary>
    /// Used as Course_item_id in the SM_OPEN event, separately from CurrentProcessingItem.Id.
    /// </summary>
    [ObservableProperty] private string currentProcessingItemId="";

    /// <summary>
    /// Set true at the start of GetCourseDetails and false once a success or error response is
    /// handled.
    /// </summary>
    [ObservableProperty] private bool isPageLoading;

    /// <summary>
    /// Starts as ["courses"] and grows by one folder id per level. Index 1 is treated as the course
    /// id when GetCourseDetails builds the root breadcrumb.
    /// </summary>
    [ObservableProperty] private List<string>? coursPath = new(["courses/".Replace("/", "")]);

    /// <summary>
    /// Starts as ["Courses"]. The first load appends the course title, and each folder opened
    /// appends its name.
    /// </summary>
    [ObservableProperty] private List<string>? breadcrumbsFolderNames = new(["Courses"]);

    /// <summary>
    /// Stored as a fraction rather than a percent: a progress event of 45 becomes 0.45.
    /// </summary>
    [ObservableProperty] private double downloadPercentage;

    /// <summary>
    /// Holds the Item_type of the download in flight. Contains checks for "VIDEO" or
    /// "STUDY_MATERIAL" on it choose the branch in the completion, cancel and logging code.
    /// </summary>
    [ObservableProperty] private string downloadingItemType = "";

    /// <summary>
    /// This path is passed to GetCoursesDetails. It is rebuilt whenever CoursPath changes, using
    /// the rule described at AppendCourseFolderId.
    /// </summary>
    [ObservableProperty] private string? pathToCallForDetails = "";

    /// <summary>
    /// Queue methods compare this against the downloader's current file id and skip queuing when
    /// the two are equal. It is reset to "" when a video download fails to start.
    /// </summary>
    [ObservableProperty] public string? currentDownloadingItemId = "";

    [ObservableProperty] private string breadcrumbString = "Courses";
    /// <summary>
    /// Holds the response's breadcrumbs, with a course-level entry inserted first when any exist.
    /// </summary>
    [ObservableProperty] private ObservableCollection<Breadcrumb>? breadcrumbs = new ();
    /// <summary>
    /// True only when the response carried at least one breadcrumb.
    /// </summary>
    [ObservableProperty] public bool showBreadcrumbs;
    /// <summary>
    /// Holds a Status name as text. It reads Loading while an extension request is in flight and
    /// returns to Success on every outcome, including failures.
    /// </summary>
    [ObservableProperty] private string isExtenstionRequestLoading = Status.Success.ToString();

    /// <summary>
    /// Setting this raises a change for ShouldHideExtensionRequestForm, so the form's visibility
    /// follows each expiry lookup.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShouldHideExtensionRequestForm))]
    private CourseItemExpiryExtensionStatus? courseItemExtensionStatus;
    [ObservableProperty] private PersonalInfo userPersonalInfo;
    /// <summary>
    /// Yields true when the request status text is "REQUESTED" or "APPROVED", or when the exhausted
    /// flag is true. If no detail is present, the status falls back to Status.None's name and the
    /// flag to false, giving false. Although the type is nullable, this never returns null.
    /// </summary>
    public bool? ShouldHideExtensionRequestForm
    {
        get
        {
            return (CourseItemExtensionStatus?.Expiry_extend_request_detail?.Expiry_extend_request
                          ?.Status ?? Status.None.ToString()) is "REQUESTED" or "APPROVED" ||
                     (CourseItemExtensionStatus?.Expiry_extend_request_detail
                         ?.Has_expiry_extend_request_exhausted ?? false);
        }
    }

    /// <summary>
    /// Stays null until ComputeTotalCourseSize runs. GetCourseDetails computes it only while it is
    /// null, so the size is computed once per instance.
    /// </summary>
    [ObservableProperty] private string? courseSize;
    /// <summary>
    /// PauseDownload, ResumeDownload and the progress handler use this as the guard for their state
    /// transitions.
    /// </summary>
    [ObservableProperty] private DownloadStatus downloadingStatus;
    /// <summary>
    /// Holds a FileUploadStatus name as text and moves through Uploading, Success, Failed and None
    /// during the upload and delete calls.
    /// </summary>
    [ObservableProperty] private string mainsPracticeFileUploadStatus = FileUploadStatus.None.ToString();

    /// <summary>
    /// Holds the local file name and size together with the server's File_id. Both submit and
    /// delete read File_id from here.
    /// </summary>
    [ObservableProperty]
    private UploadMainsPracticeResponse? mainsPracticeUploadedFileResponse;

    /// <summary>
    /// Holds a FormSubmissionStatus name as text: Uploading while a submission is in flight, then
    /// Success or Failed.
    /// </summary>
    [ObservableProperty] private string mainsFormSubmissionStatus= FormSubmissionStatus.None.ToString();
    private readonly DownloaderStatusFactory statusFactory;
    private readonly CourseApiService courseApiService;
    private readonly UserLogApiService loggerApiService;
    private readonly LoginAndAuthService authService;
    private readonly LiveClassApiService liveClassApiService;
    /// <summary>
    /// Points to the downloader selected last. The video queue sets it to multiDownloader and the
    /// study material queue to singleDownloader. Cancel, pause, resume, dispose and completion all
    /// act on whichever one it currently points to.
    /// </summary>
    private IFileDownloader downloader;
    /// <summary>
    /// Nullable because it is assigned asynchronously after construction, by setupDatabase.
    /// </summary>
    private IDataAccessLayer? db;
    private readonly ISmallDataStorage storage;
    private readonly IPlatformStorage platformStorage;
    private readonly ChunkBasedMetadataDecryptor chunkFileDownloader;
    private ISingleFileDownloader singleDownloader;
    private IMultiFileDownloader multiDownloader;


    /// <summary>
    /// Stores the injected services and starts the multi-file downloader as the active one. The
    /// database is resolved in the background.
    /// </summary>
    public CourseDetailsViewModel(CourseApiService courseApiService, UserLogApiService loggerApiService,
        LoginAndAuthService authService,LiveClassApiService liveClassApiService, DatabaseFactory factory, ISmallDataStorage storage,
        IPlatformStorage platformStorage,ILogger<CourseDetailsViewModel> logger, ChunkBasedMetadataDecryptor chunkFileDownloader,
        ISingleFileDownloader singleDownloader, IMultiFileDownloader multiDownloader)
    {
        statusFactory = new DownloaderStatusFactory();
        this.courseApiService = courseApiService;
        this.loggerApiService = loggerApiService;
        this.authService = authService;
        this.liveClassApiService = liveClassApiService;
        this.downloader = multiDownloader;
        this.storage = storage;
        this.platformStorage = platformStorage;
        this.logger = logger;
        this.chunkFileDownloader = chunkFileDownloader;
        this.singleDownloader = singleDownloader;
        this.multiDownloader = multiDownloader;
        // setupDatabase returns at its first await, so the constructor finishes before db is
        // assigned. Methods that touch db only work once GetDatabaseInstance has completed.
        setupDatabase(factory);
        
    }

    /// <summary>
    /// Because this is async void, callers cannot await it, and an exception from
    /// GetDatabaseInstance never reaches the constructor.
    /// </summary>
    public async void setupDatabase(DatabaseFactory factory)
    {
        this.db =  await factory.GetDatabaseInstance();
    }
    /// <summary>
    /// Adds the on-disk sizes of the course's videos and study materials, then formats the total
    /// with 1024-based thresholds. For example, 1,572,864 bytes is at least 1,048,576 but below a
    /// gigabyte, so it shows "1.50 MB". A total of 1,536 bytes shows "1.50 KB". Zero or a negative
    /// total shows "0 MB".
    /// </summary>
    public void ComputeTotalCourseSize(string courseId,string userId)
    {
        long courseSize = DirectoryHelper.GetCourseSizeForThisCourse(courseId,userId);
        long studyMaterialsSize = DirectoryHelper.GetStudyMaterialsSizeForThisCourse(courseId,userId);
        long totalSize = courseSize + studyMaterialsSize;

        if (totalSize > 0)
        {
            if (totalSize >= 1024L * 1024 * 1024) // GB
            {
                double gbSize = totalSize / (1024.0 * 1024 * 1024);
                CourseSize = $"{gbSize:F2} GB";
            }
            else if (totalSize >= 1024L * 1024) // MB
            {
                double mbSize = totalSize / (1024.0 * 1024);
                CourseSize = $"{mbSize:F2} MB";
            }
            else // KB
            {
                double kbSize = totalSize / 1024.0;
                CourseSize = $"{kbSize:F2} KB";
            }
        }
        else
        {
            CourseSize = "0 MB";
        }
    }

    /// <summary>
    /// Requests a download link with object_type "get". The file id travels in the file_name field,
    /// and the returned Data.url is passed back to the caller.
    /// </summary>
    public async Task<string> GetDownloadFileLink(string fileId, string courseId, string item_type)
    {
        var response = await courseApiService.GetFileDetailsForDownload(new FileDownloadRequestModel()
        {
            course_id = courseId,
            file_name = fileId,
            object_type = "get",
            item_type = item_type
        });
        return response.Data.url;
    }

    /// <summary>
    /// While CurrentDownloadingItemId is null, an event only records the downloader's current file
    /// id and skips the progress update. Later events store the byte count and forward the
    /// percentage with that id.
    /// </summary>
    public void ProgressChanged(object? sender,DownloadProgressChangedEventsArgs e)
    {
        Console.WriteLine(e.Percentage);
        if (CurrentDownloadingItemId == null && downloader != null)
        {
            CurrentDownloadingItemId = downloader.GetCurrentDownloadingFileId();
        }
        else if (downloader != null)
        {
            CurrentDownloadSize = e.Bytes;
            ChangeDownloadProgressPercentage(CurrentDownloadingItemId!, e.Percentage);
        }
    }

    /// <summary>
    /// Records the item's own id as the current download and switches its row to the in-progress
    /// status.
    /// </summary>
    public void DownloadedFile(CourseFolderItem item)
    {
        CurrentDownloadingItemId = item.Id;
        MarkDownloading(item);
    }

    /// <summary>
    /// The current id here is the study material file id. MarkDownloading, however, matches rows on
    /// the parent item's Id.
    /// </summary>
    public void DownloadedStudyMaterial(CourseFolderItem item, string itemId)
    {
        CurrentDownloadingItemId = itemId;
        MarkDownloading(item);
    }
    /// <summary>
    /// Searches only items whose Item_type contains "STUDY" and returns the one whose Data.Files
    /// holds the given file id. The loop keeps scanning after a hit, so if two items hold the same
    /// file id, the later one wins. No match gives null.
    /// </summary>
    public CourseFolderItem? GetStudyMaterialParentItem(DownloadableFile fileToDownload)
    {
        CourseFolderItem? item = null;
        var studyMaterials = CourseDetailsList.Where(e=>e.Item_type.Contains("STUDY"));
        var id = fileToDownload.Id;
        foreach (var sm in studyMaterials)
        {
            for (int i = 0; i < sm.Data.Files.Count; i++)
            {
                if (sm.Data.Files[i].Id.Equals(id))
                {
                    item = sm;
                }
            }
        }
        return item;
    }

    /// <summary>
    /// VIDEO is tested first, so a type containing both markers returns "VIDEO". A type containing
    /// neither returns "NONE".
    /// </summary>
    private string getItemType(string itemType)
    {
        if (itemType.Contains("VIDEO"))
            return "VIDEO";
        if (itemType.Contains("STUDY_MATERIAL"))
            return "STUDY_MATERIAL";
        return "NONE";
    }
    
    /// <summary>
    /// Starts a chunked video download unless this item is already the downloader's current file.
    /// It logs a start event, attaches the progress and failure handlers, and queues the chunks. On
    /// success, it marks the row as partial, records the item type, starts the transfer and saves a
    /// database record. On failure, it alerts the user, resets the state and broadcasts
    /// "cancelled".
    /// </summary>
    public async Task QueueFileDownload(CourseFolderItem item)
    {
        
        downloader = multiDownloader;
        if (CurrentDownloadingItemId != downloader.GetCurrentDownloadingFileId())
        {
            // The "HH:mm:ss" format uses ':' as the culture's time separator placeholder. Replace
            // turns a '.' separator back into ':', so the timestamp reads like "2024-01-02
            // 13:05:09" under any culture.
            loggerApiService.VideoDownloadStartEvent(new VideoDownloadStartLogModel()
            {
                Activity_type = "VIDEO_DOWNLOAD_START",
                Course_id = item.Course_id,
                Activity_datetime =  DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Replace(".",":"),
                Course_item_id = item.Id,
                Video_id = item.Data.Id,
            });
            // The handlers are attached before queuing so that early progress or failure events
            // are not missed. Completion, failure, cancel and the failed-start branch below detach
            // them again.
            downloader.DownloadProgressChanged += ProgressChanged;
            downloader.DownloadFailed += VideoDownloadFailed;
            if (await downloader.QueueChunkedDownload(item.Course_id, item.Id, item.Data.Id,
                    item.Data.Download_thread_count))
            {
                // The row shows as partial while chunks arrive. MarkDownloadComplete later moves
                // it to the done status.
                MarkPartialDownloaded(item.Id);
                DownloadingItemType = item.Item_type;
                downloader.DownloadFile("",item.Course_id,".zip");
                // The record is saved as soon as the download is queued.
                // ChangeDownloadProgressPercentage saves it again when the download completes.
                await db.SaveDownloadedFileInfoAsync(new DownloadedFileModel() { Id = item.Id });
            }
            else
            {
                    await Shell.Current.DisplayAlert("Warning",
                        "Download unsuccessful. The video download failed to start. Please contact our support team for assistance", "OK");
                    // Clearing the id lets the same item pass the duplicate guard on the next
                    // attempt.
                    CurrentDownloadingItemId = "";
                    downloader.DownloadProgressChanged -= ProgressChanged;
                    downloader.DownloadFailed -= VideoDownloadFailed;
                    WeakReferenceMessenger.Default.Send(new DownloadCompleteMessage
                        { message = "cancelled" });
            }
        }
    }

    /// <summary>
    /// Raised by the downloader, so the alert is posted to the main thread; the progress and failure
    /// handlers are detached right away without waiting for the alert.
    /// </summary>
    private void VideoDownloadFailed(object? sender, DownloadFailedEventArgs e)
    {
        // The catch covers only the detach and send steps. Exceptions inside the queued alert
        // lambda happen later on the main thread and do not come back through this catch.
        try
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.DisplayAlert("Warning",
                    "Download failed, please check your internet connection!", "OK");
                return;
            });
                downloader.DownloadProgressChanged -= ProgressChanged;
                downloader.DownloadFailed -= VideoDownloadFailed;
                WeakReferenceMessenger.Default.Send(new DownloadCompleteMessage
                {
                    message = "cancelled"
                });
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Switches to the single-file downloader, then queues the file unless it is already the
    /// current download. DownloadingItemType is set and the transfer starts only when File_url is
    /// present. A missing parent item falls back to an empty type and the "default" course id.
    /// </summary>
    public async Task QueueStudyMaterialDownload(DownloadableFile fileToDownload)
    {
        this.downloader = this.singleDownloader;
        var item = GetStudyMaterialParentItem(fileToDownload);
        if (CurrentDownloadingItemId != downloader.GetCurrentDownloadingFileId())
        {
            downloader.DownloadProgressChanged += ProgressChanged;
            downloader.DownloadFailed += VideoDownloadFailed;
            // The collection expression puts File_url first, followed by each alternate URL, so
            // the alternates come after the primary address.
            downloader.QueueDownload(fileToDownload.Id, [fileToDownload.File_url!, ..fileToDownload.Alternate_file_url_list]);
        if (fileToDownload.File_url != null)
        {
            DownloadingItemType = item?.Item_type ?? "";
            downloader.DownloadFile(fileToDownload.File_url,item?.Course_id ?? "default",".pdf");
        }
    }
    }
    /// <summary>
    /// Reads the finished id from the downloader rather than from CurrentDownloadingItemId. For
    /// study materials, it flags the matching file inside any study material item. For videos, it
    /// moves the matching item to its done status. Either way, the percentage and status are then
    /// reset.
    /// </summary>
    public void MarkDownloadComplete()
    {
        var itemId = downloader.GetCurrentDownloadingFileId();
        if(CourseDetailsList == null)
        {
            return;
        }
        if (itemId == null)
        {
            return;
        }
        for (int i = 0; i < CourseDetailsList.Count; i++)
        {
            // DownloadingItemType decides which kind of entry can match, so a study material file
            // id is never compared with video item ids.
            if (DownloadingItemType.Contains("STUDY_MATERIAL") && CourseDetailsList[i].Item_type.Contains("STUDY_MATERIAL") && CourseDetailsList[i].Data != null)
            {
                for (int j = 0;j < CourseDetailsList[i].Data.Files.Count; j++)
                {
                    if (CourseDetailsList[i].Data.Files[j].Id.Equals(itemId))
                    {
                        CourseDetailsList[i].Data.Files[j].IsDownloaded = true;
                    }
                }
            }
            else if (DownloadingItemType.Contains("VIDEO") && CourseDetailsList[i].Item_type.Contains("VIDEO") && CourseDetailsList[i].Data != null)
            {
                if (CourseDetailsList[i].Id == itemId)
                {
                    CourseDetailsList[i].Item_type = statusFactory.GetDownloadDoneStatus(CourseDetailsList[i].Item_type);
                    CourseDetailsList[i].Is_downloaded = true;
                    CourseDetailsList[i].Is_partial_downloaded = false;
                }
            }
        }

        DownloadPercentage = 0;
        DownloadingStatus = DownloadStatus.None;
        // ObservableCollection raises its own events only on add, remove or reset. After in-place
        // edits, the property name is raised so bindings re-read the list.
        OnPropertyChanged("CourseDetailsList");
    }
    

    /// <summary>
    /// Replaces Item_type with what GetDownloadProgressStatus returns for the current type, and
    /// clears both downloaded flags on the matching row.
    /// </summary>
    public void MarkDownloading(CourseFolderItem item)
    {
        if (CourseDetailsList == null)
        {
            return;
        }
        for (int i = 0; i < CourseDetailsList.Count; i++)
        {
            if (CourseDetailsList[i].Id == item.Id)
            {
                CourseDetailsList[i].Item_type = statusFactory.GetDownloadProgressStatus(CourseDetailsList[i].Item_type);
                CourseDetailsList[i].Is_downloaded = false;
                CourseDetailsList[i].Is_partial_downloaded = false;
            }
        }
        OnPropertyChanged("CourseDetailsList");
    }
    /// <summary>
    /// Matches rows on the item Id and clears both flags. It does not touch study material files;
    /// MarkStudyMaterialNotDownloaded handles those.
    /// </summary>
    public void MarkNotDownloaded(string itemId)
    {
        if(CourseDetailsList == null)
        {
            return;
        }
        for (int i = 0; i < CourseDetailsList.Count; i++)
        {
            if (CourseDetailsList[i].Id == itemId)
            {
                CourseDetailsList[i].Item_type = statusFactory.GetNotDownloadedStatus(CourseDetailsList[i].Item_type);
                CourseDetailsList[i].Is_downloaded = false;
                CourseDetailsList[i].Is_partial_downloaded = false;
            }
        }
        OnPropertyChanged("CourseDetailsList");
    }
    /// <summary>
    /// Item_type gets the same not-downloaded status that MarkNotDownloaded assigns. Only
    /// Is_partial_downloaded being true tells a partial row apart.
    /// </summary>
    public void MarkPartialDownloaded(string itemId)
    {
        if(CourseDetailsList == null)
        {
            return;
        }
        for (int i = 0; i < CourseDetailsList.Count; i++)
        {
            if (CourseDetailsList[i].Id == itemId)
            {
                CourseDetailsList[i].Item_type = statusFactory.GetNotDownloadedStatus(CourseDetailsList[i].Item_type);
                CourseDetailsList[i].Is_downloaded = false;
                CourseDetailsList[i].Is_partial_downloaded = true;
            }
        }
        OnPropertyChanged("CourseDetailsList");
    }
    
    /// <summary>
    /// Works at file level: it clears IsDownloaded on each matching file inside study material
    /// items, and leaves the parent item's Item_type unchanged.
    /// </summary>
    public void MarkStudyMaterialNotDownloaded(string itemId)
    {
        var id = itemId;
        if(CourseDetailsList == null)
        {
            return;
        }
        if (id == null)
        {
            return;
        }
        for (int i = 0; i < CourseDetailsList.Count; i++)
        {
            if (CourseDetailsList[i].Data != null && CourseDetailsList[i].Item_type.Contains("STUDY_MATERIAL"))
            {
                for (int j = 0;j < CourseDetailsList[i].Data.Files.Count; j++)
                {
                    if (CourseDetailsList[i].Data.Files[j].Id.Equals(id))
                    {
                        CourseDetailsList[i].Data.Files[j].IsDownloaded = false;
                    }
                }
            }
        }
        OnPropertyChanged("CourseDetailsList");
    }

    /// <summary>
    /// Completion is detected when the percentage reaches 100. Reaching it detaches the progress
    /// handler, saves the database record, sends "completed", and logs a video or
    /// study material download event using CurrentProcessingItem.
    /// </summary>
    public async void ChangeDownloadProgressPercentage(string itemId,double downloadPercentage)
    {
        try
        {
            // For example, 100 becomes 1.0 and 37.5 becomes 0.375.
            DownloadPercentage = downloadPercentage/100;
            if (downloadPercentage >= 100)
            {
                Console.WriteLine(downloadPercentage);
                DownloadingStatus = DownloadStatus.Completed;
                    downloader.DownloadProgressChanged -= ProgressChanged;
                    downloader.DownloadFailed -= VideoDownloadFailed;
                    // Saved before "completed" is sent, so the list the page reloads on it finds the row.
                    await db.SaveDownloadedFileInfoAsync(new DownloadedFileModel() { Id = itemId ?? "none" });
                WeakReferenceMessenger.Default.Send(new DownloadCompleteMessage
                {
                    message = "completed"
                });

                // The logged Course_item_id and Data.Id come from CurrentProcessingItem, not from
                // the itemId argument.
                if (DownloadingItemType.Contains("VIDEO"))
                {
                    loggerApiService.VideoPlayerEvents(new VideoLogModel()
                    {
                        Course_id = CurrentProcessingItem.Course_id,
                        Course_item_id = CurrentProcessingItem.Id,
                        Video_id = CurrentProcessingItem.Data.Id,
                        Activity_datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Replace(".", ":"),
                        Activity_type = "VIDEO_DOWNLOAD",
                        Download_size = CurrentDownloadSize.ToString()
                    });
                }else if (DownloadingItemType.Contains("STUDY_MATERIAL") && CurrentDownloadingItemId != null)
                {
                    loggerApiService.StudyMaterialEvents(new StudyMaterialLogModel()
                    {
                        Course_id = CurrentProcessingItem.Course_id,
                        Course_item_id = CurrentProcessingItem.Id,
                        Study_material_file_id = CurrentDownloadingItemId,
                        Study_material_id = CurrentProcessingItem.Data.Id,
                        Activity_datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Replace(".", ":"),
                        Activity_type = "SM_DOWNLOAD",
                        Download_size = CurrentDownloadSize.ToString()
                    });
                }
            }
            else if (DownloadingStatus != DownloadStatus.Running && DownloadingStatus != DownloadStatus.Paused)
            {
                // This branch moves only None or Completed to Running. A Paused state set by
                // PauseDownload survives progress events that are still arriving.
                DownloadingStatus = DownloadStatus.Running;
            }

            // Raised explicitly after every event, in addition to the generated setter's
            // notification.
            OnPropertyChanged("DownloadPercentage");
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            logger.LogWarning(e," :error in percentage change");
        }
    }

    /// <summary>
    /// Ignores an id already in the path. Up to three segments are joined, each followed by "/".
    /// For example, ["courses","c1","f1"] gives "courses/c1/f1/". With more than three segments,
    /// only the first, second and last are kept: ["courses","c1","f1","f2"] gives "courses/c1/f2/".
    /// </summary>
    public void AppendCourseFolderId(string FolderID)
    {
        if (!CoursPath.Contains(FolderID))
        {
            CoursPath.Add(FolderID);
            if (CoursPath.Count <= 3)
            {
                PathToCallForDetails = CoursPath.Aggregate("", (acc, path) => acc + path + "/");
            }else if (CoursPath.Count > 3)
            {
                PathToCallForDetails = CoursPath[0] + "/" + CoursPath[1] + "/" + CoursPath.Last() + "/";
            }
        }
    }

    /// <summary>
    /// Each name is followed by the separator, so ["Courses","Maths"] gives "Courses  /  Maths  /
    /// ", including the trailing separator.
    /// </summary>
    public void AppendFolderNameInBreadCrums(string folderName)
    {
        BreadcrumbsFolderNames.Add(folderName);
        BreadcrumbString = BreadcrumbsFolderNames.Aggregate("",(acc,name)=>acc+name + "  /  ");
    }

    /// <summary>
    /// Drops the last name and rebuilds the string. At least one name must be present, or
    /// RemoveAt(-1) throws.
    /// </summary>
    public void RemoveFolderNameInBreadCrums()
    {
        BreadcrumbsFolderNames.RemoveAt(BreadcrumbsFolderNames.Count-1);
        BreadcrumbString = BreadcrumbsFolderNames.Aggregate("",(acc,name)=>acc+name + "  /  ");
    }

    /// <summary>
    /// List.Remove removes only the first occurrence and leaves deeper ids in place. The path is
    /// then rebuilt with the same three-segment rule.
    /// </summary>
    public void RemoveCourseFolderId(string FolderID)
    {
        if (CoursPath.Contains(FolderID))
        {
            CoursPath.Remove(FolderID);
            if (CoursPath.Count <= 3)
            {
                PathToCallForDetails = CoursPath.Aggregate("", (acc, path) => acc + path + "/");
            }else if (CoursPath.Count > 3)
            {
                PathToCallForDetails = CoursPath[0] + "/" + CoursPath[1] + "/" + CoursPath.Last() + "/";
            }
        }
    }

    /// <summary>
    /// A successful response with data replaces the listing. Any other result shows an alert,
    /// unless ShouldMaskError on the message returns true. A success that carries no data also
    /// takes the alert branch.
    /// </summary>
    public async Task getMcqTestListing(string courseId)
    {
        var result = await courseApiService.GetMcqTestList(courseId);
        if (result.Status is Status.Success && result.Data != null)
        {
            McqTestListItems = result.Data;
        }else if (result.Message.ShouldMaskError() == false)
        {
            await Shell.Current.DisplayAlert("Warning", result.Message, "OK");
        }
    }
    /// <summary>
    /// Uses the same success-or-alert handling as getMcqTestListing, with the live class service.
    /// </summary>
    public async Task getCourseSpecificLiveClasses(string courseId)
    {
        var result = await liveClassApiService.GetLiveClassesList(courseId);
        if (result.Status is Status.Success && result.Data != null)
        {
            LiveClassFolderItems = result.Data;
        }else if (result.Message.ShouldMaskError() == false)
        {
            await Shell.Current.DisplayAlert("Warning", result.Message, "OK");
        }
    }
    /// <summary>
    /// Fetches MCQ tests only when some tab's Tab_content_type contains "MCQ_TEST". A null model
    /// makes the null-conditional chain yield null, which is not equal to true, so nothing is
    /// fetched.
    /// </summary>
    public async void checkIfMcqNeeded(CourseDetailsModel?  detailsModel)
    {
        if (detailsModel?.Course.Tab_list.Where(e => e.Tab_content_type.Contains("MCQ_TEST")).Any() == true && detailsModel != null)
        {
            await getMcqTestListing(detailsModel.Course.Id);
        }
    }
    
    /// <summary>
    /// Fetches the folder at PathToCallForDetails and rebuilds the breadcrumbs. It copies the
    /// course's extension flag onto every item, and marks items that are downloaded on disk. It
    /// then refreshes both listing collections, sets the title on the first load, and may trigger
    /// the MCQ fetch and the size calculation.
    /// </summary>
    public async void GetCourseDetails()
    {
        try
        {
            IsPageLoading = true;
            var response = await courseApiService.GetCoursesDetails(PathToCallForDetails);

            if (response.Status == Status.Success && response.Data != null)
            {
                var breadCrums = response.Data.Breadcrumb_list;

                // The inserted root crumb takes the course title and CoursPath[1]. Clicking it
                // therefore truncates navigation back to course level. CoursPath needs at least
                // two entries whenever the response carries breadcrumbs.
                if (breadCrums.Count > 0)
                {
                    ShowBreadcrumbs = true;
                    breadCrums.Insert(0, new Breadcrumb()
                    {
                        Folder_name = response.Data.Course.Title,
                        Id = CoursPath[1],
                        Item_type = "",
                    });
                }
                else
                {
                    ShowBreadcrumbs = false;
                }


                // The course-level flag is copied onto each item. A null flag fails the == true
                // test and is treated as false.
                if (response.Data.Course.Expiry_extend_request_allowed == true)
                {
                    for (var i = 0; i < response.Data.Course_item.Item_list.Count; i++)
                    {
                        response.Data.Course_item.Item_list[i].Expiry_extend_request_allowed = true;
                    }
                }
                else
                {
                    for (var i = 0; i < response.Data.Course_item.Item_list.Count; i++)
                    {
                        response.Data.Course_item.Item_list[i].Expiry_extend_request_allowed = false;
                    }
                }
                    
                
                Breadcrumbs = new ObservableCollection<Breadcrumb>(breadCrums);
                // Passing false sets Is_downloaded and file flags to true where the files are
                // found on disk.
                var list = await ProcessListForDownloadedFiles(response.Data.Course_item.Item_list,false);
                
                
                CourseDetail = response.Data.Course;
                
                
                // The first load creates both collections. Later loads clear and refill the same
                // instances, so bindings holding the collection objects keep working.
                if (CourseDetailsList == null || CourseDetailsList.Count == 0)
                {
                    CourseDetailsList = new ObservableCollection<CourseFolderItem>(list);
                    CourseDetailsListOriginal = new (list);
                }
                else
                {
                    CourseDetailsList.Clear();
                    CourseDetailsListOriginal.Clear();
                    list.ForEach(element => { CourseDetailsList.Add(element); });
                    list.ForEach(element => { CourseDetailsListOriginal.Add(element); });
                    OnPropertyChanged("CourseDetailsList");
                }

                // The count is 1 only before the first successful load, so the course title is
                // appended once.
                if (BreadcrumbsFolderNames.Count == 1 && response.Data != null && response.Data.Course != null)
                {
                    BreadcrumbsFolderNames.Add(response.Data.Course.Title);
                    CourseName = response.Data.Course.Title;
                }

                IsPageLoading = false;
                // Because this call is async void, the MCQ fetch runs without being awaited and
                // finishes after this method moves on.
                checkIfMcqNeeded(response.Data);
                
            }
            else if(response.Status == Status.Error)
            {
                // Responses that are neither a success with data nor Error leave the lists and the
                // loading flag unchanged.
                IsPageLoading = false;
                CourseDetailsList = new ObservableCollection<CourseFolderItem>([]);
                CourseDetailsListOriginal = new ObservableCollection<CourseFolderItem>([]);
                logger.LogError(response.Message,"error while processing course details ");
                await Shell.Current.DisplayAlert("Message", "Error while fetching course details! "+response.Message, "OK");
            }

            // The size is computed only once per instance, from the first listed item's course id.
            if (CourseDetailsList != null && CourseDetailsList.Count > 0 && CourseSize == null)
            {
                var courseId = CourseDetailsList.First().Course_id;
                // The stored phone number is used as the user id for size lookups. "Default" is
                // used when none is stored.
                var number = await storage.getPhoneNumber();
                ComputeTotalCourseSize(courseId, number ?? "Default");
            }
        }
        catch (Exception e)
        {
            Console.Write(e.Message);
            logger.LogError(e,": error in getting course details");
            await Shell.Current.DisplayAlert("Message", e.Message, "OK");
        }
    }

    /// <summary>
    /// Refuses, with an alert, when the open study material is this file. Otherwise it clears the
    /// file flag, disposes the active downloader, and deletes both the database record (keyed by
    /// the phone number) and the stored file. The result is true only when both deletions report
    /// success. The course id comes from the first listed item, so the list must not be empty.
    /// </summary>
    public async Task<bool> DeleteDownloadedStudyMaterial(string studyMaterialId)
    {
        try
        {
            var courseId = CourseDetailsList.First().Course_id;
            var currentOpenStudyMaterialId = await storage.getCurrentOpenStudyMaterialId();
            if (await PlayerLauncher.IsStudyMaterialOpen())
            {
                if (currentOpenStudyMaterialId?.Equals(studyMaterialId) == true)
                {
                    await Shell.Current.DisplayAlert("Warning", "Please close the Study Material before deleting any Study Material", "Ok");
                    return false;
                }
            }
            // The UI flag is cleared before the deletions run, so the row shows as not downloaded
            // even if a deletion later returns false.
            MarkStudyMaterialNotDownloaded(studyMaterialId);
            downloader.Dispose();
            var userId=await storage.getPhoneNumber();
            bool deletionStatus = false;
            bool fileInfoDeleted = await db.DeleteDownloadedFileInfoAsync(studyMaterialId, userId);
            deletionStatus =  await platformStorage.DeleteStudyMaterial(studyMaterialId, courseId);

            return deletionStatus && fileInfoDeleted;
        }
        catch (Exception e)
        {
            Console.Write(e.Message);
            logger.LogError(e,": error in deleting study material");
            return false;
        }
    }

    /// <summary>
    /// Refuses, with an alert, while the player is running this video. Otherwise it marks the row
    /// not downloaded and disposes the active downloader. The database record is removed only if
    /// the file deletion succeeded. Extracted files are removed regardless, and a VIDEO_DELETE
    /// event is logged. The return value reflects the file deletion and, when that succeeded, the
    /// database deletion.
    /// </summary>
    public async Task<bool> DeleteDownloadedFile(string itemId)
    {
        try
        {
            var courseId = CourseDetailsList.First().Course_id;
            var currentPlayingItemId = await storage.getCurrentPlayingVideoId();
            if (PlayerLauncher.IsPlayerRunning())
            {
                if (currentPlayingItemId?.Equals(itemId) == true)
                {
                    await Shell.Current.DisplayAlert("Warning", "Please close the video player before deleting any video", "Ok");
                    return false;
                }
            }
            MarkNotDownloaded(itemId);
            downloader.Dispose();
            var userId=await storage.getPhoneNumber();
            
            var deletionStatus =  await platformStorage.DeleteThisFile(itemId,courseId);
            if (deletionStatus)
            {
                deletionStatus = await db.DeleteDownloadedFileInfoAsync(itemId,userId);
            }


            await platformStorage.DeleteExtactedFiles(itemId,courseId);
            loggerApiService.VideoPlayerEvents(new VideoLogModel()
            {
                Course_id = CurrentProcessingItem.Course_id,
                Course_item_id = CurrentProcessingItem.Id,
                Video_id = CurrentProcessingItem.Data.Id,
                Activity_datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Replace(".",":"),
                Activity_type = "VIDEO_DELETE"
            });
           
            return deletionStatus;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            logger.LogError(e,": error in deleting video");
            return false;
        }
        
    }

    /// <summary>
    /// Cancels and disposes the active downloader, deletes the partial files, resets progress and
    /// detaches the progress handler. DownloadingItemType then selects the follow-up: videos also
    /// detach the failure handler, return the row to the partial state and log a cancel event;
    /// study materials clear the file flag. The return value is the result of the file deletion.
    /// </summary>
    public async Task<bool> CancelDownload(string itemId)
    {
        try
        {
            var course_id = CourseDetailsList.First().Course_id;

            downloader.Cancel();
            
            downloader.Dispose();

            //deletes the files when download is cancelled

            var deletionStatus = await platformStorage.DeleteThisFile(itemId, course_id);

            DownloadingStatus = DownloadStatus.None;
            DownloadPercentage = 0;
            
            downloader.DownloadProgressChanged -= ProgressChanged;

            if (DownloadingItemType.Contains("VIDEO"))
            {
                downloader.DownloadFailed -= VideoDownloadFailed;
                MarkPartialDownloaded(itemId);
                loggerApiService.VideoPlayerEvents(new VideoLogModel()
                {
                    Course_id = CurrentProcessingItem.Course_id,
                    Course_item_id = CurrentProcessingItem.Id,
                    Video_id = CurrentProcessingItem.Data.Id,
                    Activity_datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Replace(".", ":"),
                    Activity_type = "VIDEO_DOWNLOAD_CANCEL",
                    Download_size = CurrentDownloadSize.ToString()
                });
            }
            if (DownloadingItemType.Contains("STUDY_MATERIAL"))
            {
                MarkStudyMaterialNotDownloaded(itemId);
            }
            return deletionStatus;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            logger.LogError(e,": error in cancelling download");
            return false;
        }
    }

    /// <summary>
    /// Cross-checks database records against the disk. An id with a record is flagged only if its
    /// file actually exists. MarkDeleted set to true writes false instead of true for full
    /// downloads and files. A flag whose check fails keeps the value the API supplied.
    /// </summary>
    private async Task<List<CourseFolderItem>> ProcessListForDownloadedFiles(List<CourseFolderItem>? courseFolderItems,bool MarkDeleted)
    {
        if (courseFolderItems == null)
        {
            return new List<CourseFolderItem>();
        }

        if (courseFolderItems.Count == 0)
        {
            return new List<CourseFolderItem>();
        }
        //get downloaded video ids from db

        var getVideoIds = await db.DownloadedFilesListAsync();

        // Video items and study material files are both saved through SaveDownloadedFileInfoAsync,
        // so this single id list holds both kinds. The two intersections below separate them. For
        // example, saved ids {v1, f7} with item v1 and file f7 give one id in each set.
        if (getVideoIds != null && getVideoIds.Count > 0 && courseFolderItems != null && courseFolderItems.Count > 0)
        {
            // The first item's course id is used for every disk check in this folder.
            string courseId = courseFolderItems.First().Course_id ?? "default";

            var videoIdsList = getVideoIds.Select((ele)=>ele?.Id).ToList();
            var courseItemsIdList = courseFolderItems.Select((ele)=> ele.Id).ToList();
            
            var studyMettialsItemIds = courseFolderItems.Where(ele=>ele.Item_type.Contains("STUDY")).ToList()
                .SelectMany(ele=>ele.Data.Files).Select(ele => ele.Id).ToList();
            var downloadedStudyMaterialFiles = videoIdsList.Intersect(studyMettialsItemIds).ToList();
            
            var donwloadedFileIdsForThisScreen = (videoIdsList.Intersect(courseItemsIdList) ?? []).Select(fileId => fileId);
            
          //iterating over course data got from api call and checking if files are present in db or not
            return (await Task.WhenAll(courseFolderItems.Select(async item =>
            {
                // Task.WhenAll runs the checks for all items concurrently, and returns results in
                // input order, so the listing keeps its order. A full file and a pending file can
                // both exist, which sets both flags.
                if (donwloadedFileIdsForThisScreen.Contains(item.Id ))
                {
                    if (await platformStorage.DoThisVideoFileExist(item.Id!, courseId ?? "default", ".zip",
                            item.Data?.Total_chunks_count ?? 0))
                    {
                        item.Is_downloaded = !MarkDeleted;
                    }
                }

                if (donwloadedFileIdsForThisScreen.Contains(item.Id))
                {
                    if (await platformStorage.DoThisVideoPendingFileExist(item.Id!, courseId ?? "default", ".zip",
                            item.Data?.Total_chunks_count ?? 0))
                    {
                        item.Is_partial_downloaded = true;
                    }
                }

                if (item.Item_type.Contains("STUDY"))
                {
                    // When Data is null, the lifted comparison with a null count is false, so the
                    // loop is skipped instead of throwing.
                    for (int i = 0;
                         i < item.Data?.Files.Count;
                         i++)
                    {
                        if (downloadedStudyMaterialFiles.Contains(item.Data.Files[i].Id))
                        {
                            if (await platformStorage.DoThisStudyMaterialFileExist(item.Data.Files[i].Id,
                                    courseId ?? "default"))
                            {
                                item.Data.Files[i].IsDownloaded = !MarkDeleted;
                            }
                        }
                    }
                }

                return item;
            }))).ToList();
        }
        // Reached when the database holds no records. The items are returned unchanged.
        return courseFolderItems ?? new List<CourseFolderItem>();
    }

    /// <summary>
    /// Acts only from Running. The status is changed before the downloader is told to pause.
    /// </summary>
    public void PauseDownload()
    {
        if (DownloadingStatus == DownloadStatus.Running)
        {
            DownloadingStatus = DownloadStatus.Paused;
            downloader.PauseCurrentDownload();
        }
    }
    /// <summary>
    /// Acts only from Paused, which mirrors PauseDownload.
    /// </summary>
    public void ResumeDownload()
    {
        if (DownloadingStatus == DownloadStatus.Paused)
        {
            DownloadingStatus = DownloadStatus.Running;
            
            downloader.ResumeCurrentDownload();
        }
    }

    /// <summary>
    /// The matching row gets isDownloadPaused and every other row gets its opposite. For example,
    /// passing "a" and true sets row a to paused and all other rows to not paused.
    /// </summary>
    public void TogglePausePlay(string itemId,bool isDownloadPaused)
    {
        if(CourseDetailsList == null){
            return;
        }

        for (int i = 0; i < CourseDetailsList.Count; i++)
        {
             if(CourseDetailsList[i].Id == itemId && CourseDetailsList.Count > i){
                    CourseDetailsList[i].Is_download_paused = isDownloadPaused;
             }else{
                    CourseDetailsList[i].Is_download_paused = !isDownloadPaused;
             }
        }
        OnPropertyChanged("CourseDetailsList");
    }
    /// <summary>
    /// Truncates CoursPath, and the breadcrumb names with it, to end at the clicked folder, rebuilds the request path with the same
    /// three-segment rule and reloads the listing; an id not in the path does nothing.
    /// </summary>
    [RelayCommand]
    public void OnBreadcrumbClick(string folderId)
    {
        try
        {
            // Example: with the path ["courses","c1","f1","f2"], clicking "c1" finds index 1 and
            // removes indexes 3 and 2, leaving ["courses","c1"]. The names are trimmed to two
            // entries, and the request path becomes "courses/c1/".
            if (CoursPath.Contains(folderId))
            {
                // Find the index of the folderId
                var index = CoursPath.IndexOf(folderId);

                // Remove all entries after the folderId
                for (var i = CoursPath.Count - 1; i > index; i--)
                {
                    CoursPath.RemoveAt(i);
                }
                while (BreadcrumbsFolderNames.Count > CoursPath.Count) RemoveFolderNameInBreadCrums();
                // Removing entries in place does not raise the property change, so it is raised by
                // name.
                OnPropertyChanged("CoursPath");
                
                if (CoursPath.Count <= 3)
                {
                    PathToCallForDetails = CoursPath.Aggregate("", (acc, path) => acc + path + "/");
                }else if (CoursPath.Count > 3)
                {
                    PathToCallForDetails = CoursPath[0] + "/" + CoursPath[1] + "/" + CoursPath.Last() + "/";
                }
                
                // GetCourseDetails is async void and has its own catch. Failures after its first
                // await do not reach the catch here.
                GetCourseDetails();
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            logger.LogWarning(e, "error in breadcrumb click");
        }
    }

    /// <summary>
    /// Only four fields are copied into the new model; any other fields on the input are not
    /// forwarded. The send is not awaited.
    /// </summary>
    public void SendFolderEvent(FolderLogModel model)
    {
        loggerApiService.FolderEvent(new FolderLogModel()
        {
            Course_id = model.Course_id,
            Activity_datetime = model.Activity_datetime,
            Activity_type = model.Activity_type,
            Course_item_id = model.Course_item_id
        });
    }

    /// <summary>
    /// Any exception from reading CurrentProcessingItem, or from the call itself, is logged, and
    /// the method returns.
    /// </summary>
    public async void sendOpenPdf(string materialId)
    {
        try
        {
            loggerApiService.StudyMaterialEvents(new StudyMaterialLogModel()
            {
                Course_id = CurrentProcessingItem.Course_id,
                Course_item_id = CurrentProcessingItemId,
                Activity_datetime =  DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Replace(".",":"),
                Activity_type = "SM_OPEN",
                Study_material_file_id = materialId,
                Study_material_id = CurrentProcessingItem.Data.Id,
            });
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            logger.LogError(e,": error in sending pdf open data");
        }
    }
    
    /// <summary>
    /// Sends the mobile number from UserPersonalInfo, or "" when no personal info has been loaded.
    /// </summary>
    public async Task sendErrorEvents(string error,string data,string description)
    {
        await loggerApiService.RecordError(new RecordErrorModel()
        {
            Mobile = UserPersonalInfo?.mobile ?? "",
            Description = description,
            Error = error,
            Data = data
        });
    }

    /// <summary>
    /// The phone number and ck are stored only when all of these hold: the response succeeds, its
    /// data has personal info with both values present, and db is ready. The result is the database
    /// save result, and false in every other case. The stored phone number later serves as the user
    /// id for deletions and size lookups.
    /// </summary>
    public async Task<bool> FetchUserInfo()
    {
        var response = await authService.GetPersonalInfo();
        var userInfo = response.Data;
        var saved = false;
        if (userInfo != null && db != null)
        {
            if( response.Status == Status.Success){
                if (userInfo?.personal_info != null)
                {
                    if (userInfo?.personal_info.mobile != null && userInfo?.personal_info.ck != null)
                    {
                        storage.storePhoneNumber(userInfo.personal_info.mobile);
                        storage.storeck(userInfo.personal_info.ck);
                        UserPersonalInfo = userInfo.personal_info;
                        saved = await db.SavePersonalInfoAsync(userInfo);
                    }
                }
            }
        }

        return saved;
    }

    /// <summary>
    /// On success, the status is stored, which also re-evaluates ShouldHideExtensionRequestForm.
    /// Any other status shows an alert and returns false. Exceptions are logged and return false
    /// without an alert.
    /// </summary>
    public async Task<bool> GetCourseExpiry(string videoId)
    {
        try
        {
            var result = await courseApiService.GetCourseExpiryDetails(videoId);
            if (result.Status is Status.Success)
            {
                CourseItemExtensionStatus = result.Data;
                return true;
            }
            await Shell.Current.DisplayAlert("Warning", result?.Message ?? "Unexpected error", "OK");
            return false;
        }
        catch (Exception ex)
        {
            logger.LogError("GetCourseExpiry",[ex]);
            return false;
        }
    }

    /// <summary>
    /// The placeholder is inserted at index 0 of the subject list and also selected, so the picker
    /// starts on it. A response that fails or has no data is ignored silently.
    /// </summary>
    public async Task GetMainstestPracticeDetails(string courseId)
    {
        try
        {
            var response = await courseApiService.GetMainsTestPracticeDetail(courseId);
            if (response?.Status is Status.Success && response.Data!=null)
            {
                SelectedCourseForMainsPractice =  new SubjectList
                {
                    Id = "None",
                    Name = "--Select The Subject--"
                };
                response.Data.Course.Subject_list.Insert(0,SelectedCourseForMainsPractice);
                PracticeModel = response.Data;
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, ": error in getting mains practice details");
            await Shell.Current.DisplayAlert("Message", e.Message, "OK");
        }
    }

    /// <summary>
    /// The loading text drops back to Success on every path, so the text only distinguishes
    /// in-flight from idle, not the outcome.
    /// </summary>
    public async Task<bool> RequestExtensionForExpiredCourseItem(string videoId,string reason)
    {
        try
        {
            IsExtenstionRequestLoading = Status.Loading.ToString();
            var result = await courseApiService.RequestExtendCourseItem(videoId,new RequestExtentionReason
            {
                reason = reason
            });
            if (result.Status is Status.Success)
            {
                IsExtenstionRequestLoading = Status.Success.ToString();
                return true;
            }
            else
            {
                IsExtenstionRequestLoading = Status.Success.ToString();
                await Shell.Current.DisplayAlert("Warning", result?.Message ?? "Unexpected error", "OK");
                return false;
            }
        }
        catch (Exception ex)
        {
            IsExtenstionRequestLoading = Status.Success.ToString();
            logger.LogError("GetCourseExpiry",[ex]);
            return false;
        }
    }

    
    
    /// <summary>
    /// On success, the stored file fields are cleared and the status passes through Success to end
    /// at None. A failed response leaves the status as it was, while an exception sets Failed.
    /// </summary>
    public async Task DeleteUploadedMainsPracticeFile()
    {
        try
        {
            var response = await courseApiService.DeleteUploadedMainsPracticeFile(new DeleteFileModel
            {
                File_id = MainsPracticeUploadedFileResponse.File_id
            });
            if (response?.Status is Status.Success && response.Data!= null)
            {
                MainsPracticeFileUploadStatus = FileUploadStatus.Success.ToString();
                MainsPracticeUploadedFileResponse.File_id = "";
                MainsPracticeUploadedFileResponse.FileSize = 0;
                MainsPracticeUploadedFileResponse.File_url = string.Empty;
                MainsPracticeUploadedFileResponse.FileName = string.Empty;
                MainsPracticeFileUploadStatus = FileUploadStatus.None.ToString();
            }
        }
        catch (Exception e)
        {
            MainsPracticeFileUploadStatus = FileUploadStatus.Failed.ToString();
        }
    }
    /// <summary>
    /// The local name and size are recorded before the upload, so the UI can show them while
    /// Uploading. FileInfo.Length throws for a missing file, and that happens before the try block.
    /// </summary>
    public async Task UploadMainsPracticeFile(string filePath)
    {
        FileInfo fileInfo = new FileInfo(filePath);
        MainsPracticeUploadedFileResponse = new UploadMainsPracticeResponse
        {
            FileName = fileInfo.Name,
            FileSize = fileInfo.Length,
            File_id = string.Empty,
            File_url = string.Empty
        };
        MainsPracticeFileUploadStatus = FileUploadStatus.Uploading.ToString();
        try
        {
            var response = await courseApiService.UploadMainsPracticeFile(filePath);
            if (response?.Status is Status.Success && response.Data!= null)
            {
                MainsPracticeFileUploadStatus = FileUploadStatus.Success.ToString();
                // The server's response replaces the stored record, but it keeps the local file
                // name and size.
                response.Data.FileName = fileInfo.Name;
                response.Data.FileSize = fileInfo.Length;
                MainsPracticeUploadedFileResponse = response.Data;
            }
            else
            {
                MainsPracticeFileUploadStatus = FileUploadStatus.Failed.ToString();
            }
        }
        catch (Exception e)
        {
            MainsPracticeFileUploadStatus = FileUploadStatus.Failed.ToString();
        }
    }


    /// <summary>
    /// Sends the uploaded File_id, the selected subject id ("None" if the placeholder is still
    /// selected) and the question count as text, under CourseDetail's id. A success clears the
    /// upload record. Failed responses are returned as they are, and exceptions come back wrapped
    /// as an error Resource.
    /// </summary>
    public async Task<Resource<GenericSuccessResponse?>?> SubmitMainsTestPracticeCopy(int noOfQuestions)
    {
        try
        {
            var request = new SubmitMainsPracticeForm()
            {
                File_id = MainsPracticeUploadedFileResponse.File_id,
                Subject_id = SelectedCourseForMainsPractice.Id,
                No_of_questions = noOfQuestions.ToString()
            };
            MainsFormSubmissionStatus = FormSubmissionStatus.Uploading.ToString();

            var response = await courseApiService.SubmitMainsTestPracticeForm(request, CourseDetail.Id);
            if (response?.Status is Status.Success && response.Data != null)
            {
                MainsPracticeFileUploadStatus = FileUploadStatus.None.ToString();
                MainsPracticeUploadedFileResponse.File_id = string.Empty;
                MainsPracticeUploadedFileResponse.FileSize = 0;
                MainsPracticeUploadedFileResponse.FileName = string.Empty;
                MainsPracticeUploadedFileResponse.File_url = string.Empty;
                MainsFormSubmissionStatus = FormSubmissionStatus.Success.ToString();
                return response;
            }
            else
            {
                MainsFormSubmissionStatus = FormSubmissionStatus.Failed.ToString();
                return response;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            MainsFormSubmissionStatus = FormSubmissionStatus.Failed.ToString();
            return Resource<GenericSuccessResponse?>.Error(null,ex.Message);
        }
    }
    
    /// <summary>
    /// Filters by case-insensitive substring on Folder_name, falling back to Data.Title. Matching
    /// items missing from the visible list are appended at its end, and non-matching ones are
    /// removed. For example, with original [Maths, History], the search "his" leaves [History].
    /// </summary>
    partial void OnUserSearchChanged(string oldValue, string newValue)
    {
        if (!string.IsNullOrWhiteSpace(newValue))
        {
            // search logic
            var anyMatch = false;

            foreach (var item in CourseDetailsListOriginal)
            {
                bool matches = false;

                if (!string.IsNullOrEmpty(item.Folder_name) &&
                    item.Folder_name.ToLower().Contains(newValue.ToLower()))
                {
                    matches = true;
                }
                else if (item.Data?.Title != null &&
                         item.Data.Title.ToLower().Contains(newValue.ToLower()))
                {
                    matches = true;
                }

                if (matches)
                {
                    anyMatch = true;
                    // Re-add if it was removed
                    if (!CourseDetailsList.Contains(item))
                    {
                        CourseDetailsList.Add(item);
                    }
                }
                else
                {
                    // Remove if it doesn't match
                    if (CourseDetailsList.Contains(item))
                    {
                        CourseDetailsList.Remove(item);
                    }
                }
            }

            // After the loop every non-matching item has already been removed. This clear is the
            // final step for the no-match case.
            if (!anyMatch)
            {
                CourseDetailsList.Clear();
            }
        }
        else
        {
            // A blank search restores every original item in its original order.
            CourseDetailsList.Clear();
            // Reset to full list
            foreach (var item in CourseDetailsListOriginal)
            {
                CourseDetailsList.Add(item);
            }
        }
    }
}
