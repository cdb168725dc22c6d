/*
 * Attaches a continuation that runs only when the task faults, passing its AggregateException to
 * the optional callback without awaiting the task.
 */
namespace LantaVia.Extenstions;

public static class TaskExtensions
{
    public static void FireAndForgetSafeAsync(this Task task,
        Action<Exception?> onException = null)
    {
        task.ContinueWith(t =>
        {
            if (t.Exception is not null)
                onException?.Invoke(t.Exception);
        }, TaskContinuationOptions.OnlyOnFaulted);
    }
}
