/*
 * Maps a file type string to the FileTypes name for a download state by substring. Anything
 * containing "VIDEO" is matched first, then "STUDY_MATERIAL", and any other string is returned
 * unchanged. A null fileType throws on Contains.
 */
using static LantaVia.Views.CorePages.CourseDetails.CourseDetails;

namespace LantaVia.Factory;

public class DownloaderStatusFactory
{
    public string GetDownloadDoneStatus(string fileType)
    {
        if (fileType.Contains("VIDEO"))
            return FileTypes.VIDEO_DOWNLOADED.ToString();

        if (fileType.Contains("STUDY_MATERIAL"))
            return FileTypes.STUDY_MATERIA_DOWNLOADED.ToString();

        return fileType;
    }

    public string GetDownloadProgressStatus(string fileType)
    {
        if (fileType.Contains("VIDEO"))
            return FileTypes.VIDEO_DOWNLOADING.ToString();

        // For study material, the in-progress status is the same value as the not-downloaded one.
        if (fileType.Contains("STUDY_MATERIAL"))
            return FileTypes.STUDY_MATERIAL.ToString();

        return fileType;
    }

    public string GetNotDownloadedStatus(string fileType)
    {
        if (fileType.Contains("VIDEO"))
            return FileTypes.VIDEO.ToString();

        if (fileType.Contains("STUDY_MATERIAL"))
            return FileTypes.STUDY_MATERIAL.ToString();

        return fileType;
    }
}
