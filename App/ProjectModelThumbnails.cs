using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fetches each project model's thumbnail, stored beside the model's file as its object key plus
/// ".png", once per model; a model without one gets a null thumbnail.
/// </summary>
public class ProjectModelThumbnails : IDisposable
{
    public readonly ICloudFilesApi CloudFiles;
    public readonly IProjectModels ProjectModels;

    private readonly HashSet<string> RequestedGuids = new HashSet<string>();

    public ProjectModelThumbnails(ICloudFilesApi cloudFiles, IProjectModels projectModels)
    {
        CloudFiles = cloudFiles;
        ProjectModels = projectModels;
        ProjectModels.OnCollectionModified += RequestThumbnails;
        RequestThumbnails();
    }

    public void Dispose()
    {
        ProjectModels.OnCollectionModified -= RequestThumbnails;
    }

    public static string GetThumbnailFileName(ProjectFileUploadData data) => data.ObjectKey + ".png";

    private void RequestThumbnails()
    {
        foreach (var model in ProjectModels)
        {
            if (RequestedGuids.Add(model.Data.Guid))
                Download(model);
        }
    }

    private void Download(ImportableModelLorsania model)
    {
        CloudFiles.DownloadBuffer(model.Data.BucketKey, GetThumbnailFileName(model.Data),
            bytes =>
            {
                Texture2D texture = new(2, 2, TextureFormat.RGBA32, false);
                texture.LoadImage(bytes, true);
                model.AsyncThumbnail.TrySetThumbnail(texture);
            }, error =>
            {
                // 404 is expected for files without a thumbnail.
                if (error.ResponseCode != 404)
                    error.LogError("Project model thumbnail download failed");
                model.AsyncThumbnail.TrySetThumbnail(null);
            },
            empty => model.AsyncThumbnail.TrySetThumbnail(null));
    }
}
