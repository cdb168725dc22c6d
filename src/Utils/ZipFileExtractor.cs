using System.IO.Compression;
using Microsoft.Extensions.Logging;
using LantaVia.Storage;

namespace LantaVia.Utils;

/// <summary>
/// Extracts LorveRix/&lt;phone&gt;/&lt;course&gt;/&lt;item&gt;.zip into
/// LorveRixExtracted/&lt;phone&gt;/&lt;course&gt;/&lt;item&gt;, the folder the player reads.
/// </summary>
public class ZipFileExtractor : IFileExtractor<bool>
{
    /// <summary>
    /// True when the archive was unpacked and the folder holds at least one file. A missing or
    /// broken archive gives false and is logged, never thrown.
    /// </summary>
    public async Task<bool> ExtractFile(string zipPath, string courseId, ILogger logger)
    {
        try
        {
            if (!File.Exists(zipPath))
            {
                logger.LogWarning($"No archive to extract for course {courseId}: {zipPath}");
                return false;
            }
            // The extracted folder mirrors the archive's place under the download folder, without
            // the .zip suffix.
            string relativePath = Path.GetRelativePath(PlatformStorage.BASE_PATH, zipPath);
            string destination = Path.Combine(PlatformStorage.BASE_EXTRACTED_PATH, Path.ChangeExtension(relativePath, null));
            await Task.Run(() => ZipFile.ExtractToDirectory(zipPath, destination, true));
            return Directory.EnumerateFiles(destination).Any();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"Error while extracting the archive of course {courseId}");
            return false;
        }
    }
}
