/*
 * Reads each file whole, hashes its bytes and uploads them under the file name in one fixed
 * bucket. The upload event is sent only after the store reports success. A loading notification
 * tracks each file and is deactivated after both success and failure.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Uploads local files to the project's file store and, once stored, announces each one with a
/// project-file upload event, so it appears among the project models.
/// </summary>
public class ProjectFileUploader : IProjectFileUploader
{
    public const string BucketKey = "vb_project_files";

    public readonly ICloudFilesApi CloudFiles;
    public readonly IEventSourcingApi EventSourcingApi;
    public readonly IMainToken MainToken;

    public ProjectFileUploader(ICloudFilesApi cloudFiles, IEventSourcingApi eventSourcingApi, IMainToken mainToken)
    {
        CloudFiles = cloudFiles;
        EventSourcingApi = eventSourcingApi;
        MainToken = mainToken;
    }

    public void UploadFiles(string[] filePaths)
    {
        foreach (var filePath in filePaths)
        {
            UploadFile(filePath);
        }
    }

    public void UploadFile(string filePath)
    {
        var fileName = Path.GetFileName(filePath);
        // A read failure throws here, before any notification is created, and ends UploadFiles for
        // the remaining paths.
        var bytes = File.ReadAllBytes(filePath);
        // The Guid is built from the 16-byte MD5 hash of the contents, so two files with identical
        // bytes get the same Guid, and the event is sent under it.
        var data = new ProjectFileUploadData(fileName, BucketKey, fileName, MainToken.GetUserId(), DateTime.UtcNow,
            bytes.LongLength, new Guid(MD5.HashData(bytes)));

        var notification = Notifications.Create($"Uploading {fileName}", NotificationStatus.Loading);
        CloudFiles.UploadFileData(data.BucketKey, data.ObjectKey, bytes, (success, message) =>
        {
            if (success)
            {
                EventSourcingApi.SendEvent(data.Guid, data);
                notification.Set($"Uploaded {fileName}", NotificationStatus.Completed);
            }
            else
            {
                Debug.LogError($"Upload of {fileName} failed: {message}");
                notification.Set($"Upload failed: {fileName}", NotificationStatus.Failed);
            }
            notification.DeactivateAfterTime(false);
        });
    }
}
