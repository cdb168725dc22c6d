/*
 * Builds per-user folder paths by joining a user identifier onto the shared PlatformStorage base
 * folders and keeps them in instance fields. RebuildVideoIndex sets the downloaded-video and
 * extracted-video pair, and RebuildStudyMaterialIndex sets the raw and processed study-material
 * pair.
 */
using LantaVia.ApiService.NetworkModels;
using Microsoft.Maui.Storage;
using LantaVia.Factory;
using System.IO;

namespace LantaVia.Storage
{
    internal class DbRebuilder
    {
        public DbRebuilder(IDownloadIndexer downloadIndexer, DatabaseFactory dbFActory)
        {

        }
        
        /// <summary>
        /// Each path stays empty until its method runs, and a later call for another user
        /// overwrites the pair.
        /// </summary>
        private string videoFolder = "";
        private string videoExtracted = "";
        private string studyMaterial = "";
        private string studyMaterialProcessed = "";

        public void RebuildVideoIndex(string userIdentifier)
        {
            videoFolder = Path.Combine(PlatformStorage.BASE_PATH, userIdentifier);
            videoExtracted = Path.Combine(PlatformStorage.BASE_EXTRACTED_PATH, userIdentifier);
        }

        public void RebuildStudyMaterialIndex(string userIdentifier)
        {
            studyMaterial = Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PATH, userIdentifier);
            studyMaterialProcessed = Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PROCESSED_PATH, userIdentifier);
        }
    }

}
