/*
 * Contract that queues conversion and download of a payload, converts a bucket object and reports
 * a manifest, and fetches thumbnails by callback.
 */
using System;
using UnityEngine;

public interface IBim360ModelDownloader
{
    void QueueConvertAndDownload(LoadPayload payload);
    void ConvertToSvf(IRootNotification rootNotification, string fileName, string bucketKey, string objectKey, Action<VALVIDEX.Model.Forge.ModelDerivative.Manifest> onComplete);
    void GetThumbnail(string modelUrn, string derivativeUrn, Action<Texture2D> onComplete);

}
