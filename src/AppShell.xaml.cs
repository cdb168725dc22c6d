/*
 * Hosts the app's navigation shell: it registers the course-detail and test routes, binds the
 * navigation view model, and reacts to menu clicks, navigation and logout. On the first menu click
 * with a stored user, it posts a course-visit log, zips the log directory and uploads it to a
 * presigned URL, then marks the log Active and, if that succeeds, posts it again as Success. Each
 * handled click may also refresh the app config, guarded by the Loading flag. Every navigation
 * recolors the menu from the current route.
 */
using System.Text;
using Newtonsoft.Json;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Config;
using LantaVia.Extenstions;
using LantaVia.Models;
using LantaVia.Popups;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;
using LantaVia.ViewSpecificModels;
using LantaVia.Views;
using LantaVia.Views.CorePages;
using LantaVia.Views.CorePages.CourseDetails;

namespace LantaVia;

public partial class AppShell : Shell
{
	private NavigationViewModel viewModel;
	private LoginAndAuthService service;
	private UserLogApiService userLogApiService;
	private Factory.DatabaseFactory db;
	private ISmallDataStorage smallStore;
	private LogFileCompressor logFileCompressor;
	private IUserInfoContainer userInfoContainer;
	/// <summary>
	/// Created once in the constructor and reused for every config refresh.
	/// </summary>
	private PleaseWaitDialog pleaseWaitDialog;
	/// <summary>
	/// Loading is true while the config refresh runs; defaultValue turns true after the first
	/// visit log; IsUploading is true while the log zip is being put.
	/// </summary>
	private bool Loading, defaultValue, IsUploading;
	public AppShell(NavigationViewModel viewModel, LoginAndAuthService service, Factory.DatabaseFactory db, ISmallDataStorage store, LogFileCompressor logFileCompressor,IUserInfoContainer userInfoContainer, UserLogApiService userLogApiService)
	{
		InitializeComponent();
		// Registering these routes lets pages reach them by name through GoToAsync.
		Routing.RegisterRoute(nameof(CourseDetails), typeof(CourseDetails));
		Routing.RegisterRoute(nameof(McqTestPage), typeof(McqTestPage));
		this.viewModel = viewModel;
		this.service = service;
		this.smallStore = store;
		this.db = db;
		this.logFileCompressor = logFileCompressor;
		this.userLogApiService = userLogApiService;
        this.userInfoContainer = userInfoContainer;
		this.BindingContext = viewModel;
		this.pleaseWaitDialog = new PleaseWaitDialog();
    }

    /// <summary>
    /// An async void event handler, so exceptions from its awaits never reach a caller. Nothing
    /// happens unless a user record is stored and no config refresh is running.
    /// </summary>
    public async void OnNavigationItemClicked(object serder, EventArgs e)
    {
        var dbInstance = await db.GetDatabaseInstance();
        var userInfo = await dbInstance.GetUserInfoAsync();
        if (userInfo is not null && Loading is false)
        {
            // Only the first handled click logs a visit; defaultValue turns true at the end even
            // if the upload steps failed, so a failed attempt is not retried.
            if(defaultValue == false)
            {
            UserLog userLog = new UserLog()
            {
                UserEmail = userInfo.personal_info.email!,
                LogGeneratedBy = userInfo.personal_info.email!,
                UserLogDetailId = DateTime.Now.ToString("yyyyMMddHHmmss"),
                UserLogStatus = (int)LogStatus.Pending,
                ActionPerformedOn = "",
                LogGenerateAt = DateTime.Now.ToUniversalTime().ToString("o"),
                UserLogCategory = (int)LogCategory.CourseVisit,
    
            };
            // The flow goes on to request the upload URL whatever this post returns.
            var resource = await userLogApiService.PostUserLog(userLog);
            UploadZipRequest uploadZipRequest = new UploadZipRequest()
            {
                ModifiedZip = false,
                IsUpdate = false
            };
            Resource<UploadZipPresignedResponse> presignedurl;
            presignedurl = await userLogApiService.GetUserLogUploadUrl(userLog.UserLogDetailId, uploadZipRequest);
            if (presignedurl.Status is Status.Success)
            {
                // This JSON marker is handed to the compressor with the primary and secondary key
                // file names from the presigned response.
                string json = JsonConvert.SerializeObject(new { Hello = "I am Client App Log File Primary Key." });

                var data = new StringContent(
                    json,
                    Encoding.UTF8,
                    "application/json");
                string filepath = await logFileCompressor.Compress(GenericUtils.BaseLogsDirPath, data, presignedurl.Data.ClientPrimaryKeyFileName!, presignedurl.Data.ClientSecondaryKeyFileName!);
                Resource<bool> uploaded;
                // The upload runs only if the returned zip path exists, and the zip is deleted
                // only after a successful upload.
                if (File.Exists(filepath))
                {
                    IsUploading = true;
                    uploaded = await userLogApiService.UploadLogFiles(filepath, presignedurl.Data.ClientPreSignedZipFileUrl!);
                    if (uploaded.Status is Status.Success)
                    {
                        await logFileCompressor.DeleteZipAfterUpload(filepath, GenericUtils.MainAppDir);
                    }
                    IsUploading = false;
                }
                Resource<GenericSuccessResponse> uploadStatus;
                // Set Active and PUT whether or not the zip was uploaded; only a successful PUT
                // leads to the second post, status Success, under the same id.
                userLog.UserLogStatus = (int)LogStatus.Active;
                uploadStatus = await userLogApiService.PutUserLog(userLog.UserLogDetailId,userLog);
                if(uploadStatus.Status is Status.Success)
                {
                    userLog.UserLogStatus = (int)LogStatus.Success;
                    userLog.ActionPerformedOn = "";
                    userLog.UserEmail = userInfo.personal_info.email!;
                    var resourcee = await userLogApiService.PostUserLog(userLog);
                }
            }
        }
            if (Loading is false)
            {
                // GetSupportCoursesConfig runs through the dispatcher and its bool decides whether
                // to refresh; Loading stays true for the whole refresh so clicks meanwhile do
                // nothing.
                if (await Dispatcher.DispatchAsync(async () => { return await viewModel.AppConfig.GetSupportCoursesConfig(); }))
                {
                    Loading = true;
                    await viewModel.RefreshConfig(this.pleaseWaitDialog);
                    Loading = false;
                }
            }
            defaultValue = true;
        }
    }

    public async Task Logout()
    {
        // Fetched first so user info can still be deleted from this instance before the factory
        // drops it.
        var dbInstance = await db.GetDatabaseInstance();
        Resource<GenericSuccessResponse> response = await service.Logout();
        if(response.Status is Status.Success)
        {
            try
            {
                // Local cleanup needs both a successful server logout and a reachable internet;
                // otherwise local data stays. Exceptions here are printed and swallowed.
                if(await Connectivity.Current.IsInternetReachableQuickCascadingAsync())
                {
                    GenericUtils.CloseChildProcesses();
                    await dbInstance.DeleteUserInfoAsync();
                    smallStore?.ClearStorage();
                    db.DeleteInstance();
                    await Shell.Current.GoToAsync("//MainPage");
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        else
        {
            // Server messages are shown unless ShouldMaskError says to hide them.
            if(response.Message.ShouldMaskError() is false)
            {
                await Shell.Current.DisplayAlert("Warning", response.Message, "OK");
            }
        }
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {

        // Recolors the menu from the route current at this moment, before the base handler runs.
        RemoveExtraOptions();
        base.OnNavigatedFrom(args);
    }

    public void RemoveExtraOptions()
    {
        var uri = Shell.Current.CurrentState.Location;
        // The full location string, e.g. //MainPage, goes to the view model along with
        // userInfoContainer.
        viewModel.changeSelectedItemColors(uri.OriginalString, userInfoContainer);
    }

    protected override void OnNavigated(ShellNavigatedEventArgs args)
    {

        base.OnNavigated(args);
        // Sign-in pages turn the sidebar off; any other page turns it back on.
        if (CurrentPage is not MainPage and not OtpPage)
            FlyoutBehavior = FlyoutBehavior.Flyout;
        // Called after the base handler so the colors follow the route just reached.
        RemoveExtraOptions();
    }
}
