namespace LantaVia.ApiService.NetworkModels;

/// <summary>
/// The state a Resource carries: not started, in progress, done, or failed.
/// </summary>
public enum Status
{
    None,
    Loading,
    Success,
    Error
}
