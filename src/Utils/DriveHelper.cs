/*
 * Returns the free bytes on the drive holding the study material folder, creating the folder
 * first; links are resolved and the total size is ignored.
 */
using System.IO;
using Microsoft.Maui.Storage;

namespace LantaVia.Utils
{
public class DriveHelper{

    public static long getDriveSize(){
        string AppDataFolderPath = Path.Combine(FileSystem.Current.AppDataDirectory, "LorveRix", "StudyMaterial");

        if (!Directory.Exists(AppDataFolderPath))
        {
            Directory.CreateDirectory(AppDataFolderPath);
        }

        (_, long freeSpace, long totalSpace) = DriveSpaceChecker.GetSymlinkDriveSpace(AppDataFolderPath);

        return freeSpace;
    }
}
}
