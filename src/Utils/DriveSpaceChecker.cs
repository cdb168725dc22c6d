using System;
using System.IO;

namespace LantaVia.Utils
{
    public class DriveSpaceChecker
    {
        /// <summary>
        /// Available space is in bytes, but total size is in whole GiB. For example, a 500 GB drive
        /// gives 465 after integer division.
        /// </summary>
        public static (string DriveName, long AvailableSpace, long TotalSpace) GetSymlinkDriveSpace(string path)
        {
            // Get the target path of the symbolic link
            string? targetPath = GetPhysicalPath(path);

            // Get the drive of the resolved path
            string? driveName = Path.GetPathRoot(targetPath);
            // Falls back to C:\ when no root can be found.
            DriveInfo drive = new DriveInfo(driveName ?? @"C:\");

            long availableSpace = drive.AvailableFreeSpace;
            long totalSize = drive.TotalSize / (1024 * 1024 * 1024); // Convert to GB
            return (driveName ?? @"C:\", availableSpace, totalSize);
        }

        /// <summary>
        /// Resolves the nearest junction or symlink ancestor and maps the path onto its target. Any
        /// error returns the input unchanged.
        /// </summary>
        private static string GetPhysicalPath(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                    return Environment.CurrentDirectory;

                var fullPath = Path.GetFullPath(path);
                if (fullPath is null) return Environment.CurrentDirectory;

                var currentPath = fullPath;

                // Start from the given path and walk UP the tree, resolving each level
                // until we find one that is an actual symlink/junction
                if (File.Exists(fullPath))
                    currentPath = Path.GetDirectoryName(fullPath);

                // Stops at lengths of 3 or less, so a drive root like "C:\" is never checked as a
                // link.
                while (!string.IsNullOrEmpty(currentPath) && currentPath.Length > 3)
                {
                    if (Directory.Exists(currentPath))
                    {
                        var dirInfo = new DirectoryInfo(currentPath);
                        var target = dirInfo.ResolveLinkTarget(true);

                        if (target != null && fullPath is not null)
                        {
                            // Found the symlink/junction, now reconstruct the full physical path
                            var relativePart = Path.GetRelativePath(dirInfo.FullName, fullPath);
                            return Path.GetFullPath(Path.Combine(target.FullName, relativePart));
                        }
                    }

                    currentPath = Path.GetDirectoryName(currentPath);
                }

                return fullPath ?? Environment.CurrentDirectory;
            }
            catch
            {
                return path;
            }
        }
    }
}
