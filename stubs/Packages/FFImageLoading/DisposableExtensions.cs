// Stand-in for the NuGet package "FFImageLoading.Maui": only the TryDispose extension LantaVia calls.
namespace FFImageLoading;

public static class DisposableExtensions
{
    /// <summary>Disposes the object if it is not null, swallowing any exception.</summary>
    public static void TryDispose(this IDisposable? disposable)
    {
        try { disposable?.Dispose(); }
        catch { }
    }
}
