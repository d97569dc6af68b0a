/*
 * Stores and fetches programmes as UTF-8 JSON, keeping a local copy under the programme folder at
 * a bucket-key/object-key path. Both methods are coroutines. Each starts a callback-based cloud
 * call, then yields null every frame until the success or error callback sets a local flag. A
 * caller waiting on the coroutine therefore resumes only after one of those callbacks has run.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace VALVIDEX.Controller
{
    public static class ProgrammeData
    {
        public static string GetFilePath(string folderName, string fileName)
        {
            return Path.Combine(LorsaniaFolders.ProgrammeFolder, folderName, fileName);
        }
        
        private static void SaveProgramme(string filePath, byte[] data)
        {
            FileUtilities.CreateDirectoryForFile(filePath);
            FileUtilities.WriteAllBytes(filePath, data);
        }
        
        public static IEnumerator UploadProgramme(ICloudFilesApi cloudFiles, Programme programme, Action<ProgrammeFile> onSuccess, Action<string> onEmpty)
        {
            var complete = false;
            ProgrammeFile file = null;

            void SuccessAction()
            {
                complete = true;
                onSuccess?.Invoke(file);
            }

            void ErrorAction(string error)
            {
                complete = true;
                onEmpty?.Invoke(error);
            }

            var programmeJson = JsonConvert.SerializeObject(programme);
            var bytes = Encoding.UTF8.GetBytes(programmeJson);
            
            // The local copy is written before the upload starts, so it exists on disk even if the
            // upload later reports failure.
            file = ProgrammeFile.WithUniqueIdFromBytes(LorsaniaCloud.ProgrammeAPI.BucketKey, bytes);
            SaveProgramme(GetFilePath(file.BucketKey, file.ObjectKey), bytes);
            
            cloudFiles.UploadFileData(file.BucketKey, file.ObjectKey, bytes, (success, message) =>
            {
                if (success)
                {
                    SuccessAction();
                }
                else
                {
                    ErrorAction(message);
                }
            });

            while (!complete) yield return null;
        }

        public static IEnumerator DownloadProgramme(ICloudFilesApi cloudFiles, string bucketKey, string objectId, Action<Programme> onSuccess, Action<string> onEmpty)
        {
            var complete = false;

            var filePath = GetFilePath(bucketKey, objectId);
            
            // A file already on disk is treated as the downloaded programme and read without
            // contacting the cloud; UploadProgramme fills this same cache path.
            if (FileUtilities.Exists(filePath))
            {
                FinalizeDownload();
                yield break;
            }
            FileUtilities.CreateDirectoryForFile(filePath);

            // The same OnError handler is passed for both failure callbacks, and its argument is
            // turned into text with ToString before reaching onEmpty.
            cloudFiles.DownloadFile(bucketKey, objectId, filePath, FinalizeDownload, OnError, OnError);

            void FinalizeDownload()
            {
                complete = true;
                // The programme is always parsed from the file at filePath, so the cached case and
                // the freshly downloaded case share one path.
                var programme = JsonConvert.DeserializeObject<Programme>(FileUtilities.ReadAllText(filePath));
                onSuccess?.Invoke(programme);
            }

            void OnError(object response)
            {
                complete = true;
                onEmpty?.Invoke(response.ToString());
            }

            while (!complete) yield return null;
        }
    }
}
