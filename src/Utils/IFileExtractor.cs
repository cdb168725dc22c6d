using Microsoft.Extensions.Logging;

namespace LantaVia.Utils;

/// <summary>
/// Unpacks a downloaded archive of a course item into the place the player reads it from.
/// </summary>
public interface IFileExtractor<T>
{
    Task<T> ExtractFile(string zipPath, string courseId, ILogger logger);
}
