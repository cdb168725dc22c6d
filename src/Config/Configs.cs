namespace LantaVia.Config;

/// <summary>
/// The app's configuration as the view models share it: when it was last refreshed from the
/// server in this run.
/// </summary>
public class Configs
{
    public DateTime? LastRefreshed { get; set; }

    /// <summary>
    /// True while the supported-courses configuration has not been fetched in this run.
    /// </summary>
    public Task<bool> GetSupportCoursesConfig() => Task.FromResult(LastRefreshed is null);
}
