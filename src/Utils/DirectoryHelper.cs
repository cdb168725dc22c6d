/*
 * Measures disk usage in bytes by recursively summing file lengths, and adds up the two storage
 * roots that hold one user's data for one course.
 */
using System;
using System.IO;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using LantaVia.Storage;

namespace LantaVia.Utils
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// An access or missing-folder error at one level returns 0 for that whole level,
        /// discarding bytes already summed there. Subfolders catch their own errors, so one
        /// unreadable subfolder removes only its own share. Other exceptions, such as IOException,
        /// propagate.
        /// </summary>
        public static long GetDirectorySize(string folderPath)
        {
            long size = 0;
            var directoryInfo = new DirectoryInfo(folderPath);

            try
            {

                // Sum the file sizes in the current directory
                foreach (FileInfo file in directoryInfo.EnumerateFiles()){
                    size += file.Length;
                }

                // Recursively calculate the size of subdirectories
                foreach (DirectoryInfo subDirectory in directoryInfo.EnumerateDirectories()){
                size += GetDirectorySize(subDirectory.FullName);
                }
            }
            catch (UnauthorizedAccessException)
            {
                return 0;
            }
            catch (DirectoryNotFoundException)
            {
                return 0;
            }
            return size;
        }

        /// <summary>
        /// Each path is root/userId/courseId; a folder that does not exist yet adds 0, so a course
        /// with only raw materials reports just that size.
        /// </summary>
        public static long GetStudyMaterialsSizeForThisCourse(string courseId,string userId)
        {
            string studyMaterialPath = Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PATH, userId, courseId);
            string processedStudyMaterialPath = Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PROCESSED_PATH, userId, courseId);
            long unProcessedSize = GetDirectorySize(studyMaterialPath);
            long processedSize = GetDirectorySize(processedStudyMaterialPath);
            return unProcessedSize + processedSize;
        }

        /// <summary>
        /// Same layout for videos: stored copies plus extracted copies.
        /// </summary>
        public static long GetCourseSizeForThisCourse(string courseId, string userId)
        {
            string courseVideosPath = Path.Combine(PlatformStorage.BASE_PATH, userId, courseId);
            string extractedVideosPath = Path.Combine(PlatformStorage.BASE_EXTRACTED_PATH, userId, courseId);
            long realVideoSize = GetDirectorySize(courseVideosPath);
            long extractedVideoSize = GetDirectorySize(extractedVideosPath);
            return realVideoSize + extractedVideoSize;
        }
    }
}
