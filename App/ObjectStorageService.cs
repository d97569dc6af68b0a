/*
 * Creates storage buckets and uploads bytes to them, reporting progress through a sub-notification
 * of the given notification. onComplete runs only on success. Errors and empty responses mark the
 * sub-notification as failed and deactivate the parent notification without clearing it. Bucket
 * keys combine a prefix, the current environment, the bucket region and the project data guid.
 */
#nullable enable

using System;
using VALVIDEX.Api;
using VALVIDEX.Api.Forge.OSS;

public class ObjectStorageService : IObjectStorageService
{
    public readonly IProjectController ProjectController;
    public readonly IEnvironments Environments;
    /// <summary>
    /// The environment and region names are lowercased before they go into bucket keys.
    /// </summary>
    private string EnvironmentName => Environments.Current.ToString().ToLower();
    private string RegionName => LorsaniaCloud.ConsumptionAPI.BucketRegion.ToString().ToLower();
    private string ProjectId => $"{ProjectController.ProjectDataGuid}";

    public ObjectStorageService(IProjectController projectController, IEnvironments environments)
    {
        ProjectController = projectController;
        Environments = environments;
    }

    public void CreateBucket(string bucketKey, IRootNotification notification, Action onComplete)
    {
        var subNotification = notification.AddSubNotification("Creating bucket", NotificationStatus.Default, onlyRemoveAfterParentCompletes: true);
        new CreateBucket(bucketKey, BucketPolicy.persistent, LorsaniaCloud.ConsumptionAPI.BucketRegion).MakeRequest((CreateBucket.Result result) =>
        {
            subNotification.Set("Created bucket", NotificationStatus.Success);
            onComplete();
        }, (ApiError error) =>
        {
            // An existing bucket counts as success, so CreateBucket can be called repeatedly for
            // the same key and still reach onComplete.
            if (error.DownloadHandlerText.Contains("Bucket already exists", StringComparison.OrdinalIgnoreCase))
            {
                subNotification.Set("Bucket already exists", NotificationStatus.Success);
                onComplete();
            }
            else
            {
                error.LogError("CreateBucket failed");
                subNotification.Set(error.Error, NotificationStatus.Error);
                notification.DeactivateAfterTime(clear: false);
            }
        }, response =>
        {
            response.LogError("CreateBucket returned empty response");
            subNotification.Set("Empty response", NotificationStatus.Error);
            notification.DeactivateAfterTime(clear: false);
        });
    }

    public void UploadFileToBucket(byte[] fileBytes, string bucketKey, string objectKey, IRootNotification notification, Action onComplete)
    {
        var subNotification = notification.AddSubNotification("Upload to bucket", NotificationStatus.Default, onlyRemoveAfterParentCompletes: true);
        new UploadDataTwoLegged(fileBytes, bucketKey, objectKey).MakeRequest(() =>
        {
            subNotification.Set("Uploaded to bucket", NotificationStatus.Success);
            onComplete();
        }, (ApiError error) =>
        {
            error.LogError("UploadFileToBucket failed");
            subNotification.Set(error.Error, NotificationStatus.Error);
            notification.DeactivateAfterTime(clear: false);
        }, response =>
        {
            response.LogError("UploadFileToBucket returned empty response");
            subNotification.Set("Empty response", NotificationStatus.Error);
            notification.DeactivateAfterTime(clear: false);
        });
    }

    public string GetProjectBucketKey()
    {
        return GetBucketKey("project-files");
    }

    public string GetAutomationBucketKey()
    {
        return GetBucketKey("automation-files");
    }

    /// <summary>
    /// Lowercases the name and turns spaces into underscores, so "My File.txt" becomes
    /// "my_file.txt". Other characters are left unchanged.
    /// </summary>
    public string SanitizeFileName(string fileName)
    {
        return fileName.ToLower().Replace(" ", "_");
    }

    private string GetBucketKey(string prefix)
    {
        // The resulting format is prefix-environment-region-projectguid. The guid is inserted as
        // ProjectDataGuid formats it and is not lowercased here.
        return $"{prefix}-{EnvironmentName}-{RegionName}-{ProjectId}";
    }
}
