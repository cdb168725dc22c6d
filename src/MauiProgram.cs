using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging;
using Serilog;
using Syncfusion.Maui.Toolkit.Hosting;
using LantaVia.ApiService;
using LantaVia.ApiService.NetworkServices;
using LantaVia.DownloadingSystem;
using LantaVia.DownloadingSytem;
using LantaVia.Factory;
using LantaVia.Storage;
using LantaVia.Storage.OnlyDbModels;
using LantaVia.Utils;
using LantaVia.ViewModels;
using LantaVia.Views;
using LantaVia.Views.CorePages;

namespace LantaVia;

/// <summary>
/// Builds the app: MAUI with its two toolkits, and every service, view model, page and popup
/// that is injected. Services hold shared state and are single; pages and their view models are
/// new each time. A host may add its own registrations just before the app is built.
/// </summary>
public static class MauiProgram
{
    public static MauiApp CreateMauiApp(Action<MauiAppBuilder>? configure = null)
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureSyncfusionToolkit()
            .ConfigureMauiHandlers(handlers =>
            {
#if WINDOWS
                // The web tests' web view adds the token to its requests and filters navigation.
                handlers.AddHandler<LantaVia.CustomViews.CustomWebview, LantaVia.CustomViews.CustomWebViewHandler>();
#endif
            });

        var services = builder.Services;
        services.AddSingleton<ISmallDataStorage, SecureSmallDataStorage>();
        services.AddSingleton<IUserInfoContainer, UserInfoContainer>();
        services.AddSingleton<SqLiteToModelsMapper>();
        services.AddSingleton<DatabaseFactory>();
        services.AddSingleton<UniqueIdHelper>();
        services.AddSingleton<LoginAndAuthService>();
        services.AddSingleton<HomePageApiService>();
        services.AddSingleton<UserLogApiService>();
        services.AddSingleton<CourseApiService>();
        services.AddSingleton<LiveClassApiService>();
        services.AddSingleton<ServerLogger>();
        services.AddSingleton<LatencyChecker>();
        services.AddSingleton<LogFileCompressor>();
        services.AddSingleton<IPlatformStorage, PlatformStorage>();
        services.AddSingleton<ChunkBasedMetadataDecryptor>();
        services.AddSingleton<IFileExtractor<bool>, ZipFileExtractor>();
        services.AddTransient<ISingleFileDownloader, SingleFileDownloader>();
        services.AddTransient<IMultiFileDownloader, ChunksDownloader>();

        services.AddSingleton<NavigationViewModel>();
        services.AddSingleton<AppShell>();
        services.AddTransient<LoginAuthViewModel>();
        services.AddTransient<OtpValidationViewModel>();
        services.AddTransient<MainPage>();
        services.AddTransient<OtpPage>();
        services.AddTransient<Logout>();
        services.AddTransient<DeviceRegistrationViewModel>();
        services.AddTransient<CourseViewModel>();
        services.AddTransient<CourseDetailsViewModel>();
        services.AddTransient<MainTestViewModel>();
        services.AddTransient<MainsPracticeViewModel>();
        services.AddTransient<Courses>();
        services.AddTransient<LantaVia.Views.CorePages.CourseDetails.CourseDetails>();
        services.AddTransient<McqTestPage>();
        services.AddTransient<MainsTest>();
        services.AddTransient<HomePageViewModel>();
        services.AddTransient<NoticeBoardViewModel>();
        services.AddTransient<StoreViewModel>();
        services.AddTransient<ChatViewModel>();
        services.AddTransient<PrelimsTestViewModel>();
        services.AddTransient<LiveClassesViewModel>();
        services.AddTransient<SettingViewModel>();
        services.AddTransient<EditPersonalInfoViewModel>();
        services.AddTransient<VersionControlViewModel>();
        services.AddTransient<Home>();
        services.AddTransient<NoticeBoard>();
        services.AddTransient<Notifications>();
        services.AddTransient<Store>();
        services.AddTransient<Chat>();
        services.AddTransient<PrelimsTest>();
        services.AddTransient<LiveClasses>();
        services.AddTransient<Settings>();
        services.AddTransient<EditPersonalInfo>();
        services.AddTransient<VersionUpgrade>();
        services.AddTransient<Mentoring>();
        services.AddTransient<MyAccount>();
        services.AddTransient<RegisteredDevices>();
        services.AddTransient<DeviceRegistration>();
        services.AddTransient<GenericDeviceErrors>();
        services.AddTransient<DeviceMismatch>();
        services.AddTransient<DeviceSwitchDetected>();

        // The app's logs go to dated text files in its data folder, where the log zips take them from.
        builder.Logging.AddSerilog(new LoggerConfiguration().MinimumLevel.Debug()
            .WriteTo.File(Path.Combine(FileSystem.Current.AppDataDirectory, "log-.txt"), rollingInterval: RollingInterval.Day).CreateLogger(), true);

        configure?.Invoke(builder);
        return builder.Build();
    }
}
