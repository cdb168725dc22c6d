namespace LantaVia.Constants;

/// <summary>
/// Fixed names the app shares: its main route, the integration types the server sends, the web
/// test path and the process names of the programs it launches.
/// </summary>
public static class AppConstants
{
    public const string COURSE_ROUTE = "//Course";
    public const string INEGRATION_TYPE_CLIENT_WRAPPER = "CLIENT_WRAPPER";
    public const string INEGRATION_TYPE_ON_LORVERIX = "ON_LORVERIX";
    public const string MCQ_TEST_SUB_URL = "mcq-test";
    public const string VIEWER_NAME = "LantaViaViewer";
    public const string PLAYER_NAME = "LantaViaPlayer";
    public const string LIVE_CLASS_NAME = "LantaViaLiveClass";
}
