/*
 * Contract for moving object data addressed by bucket and object key. Downloads to memory or to a
 * file path report through success, error, empty and optional progress callbacks and accept a
 * cancellation token; uploads report a boolean and a string.
 */
using System;
using System.Threading;
using VALVIDEX.Api;
using VALVIDEX.Api.Forge.OSS;
using VALVIDEX.Model.Forge;
using UnityEngine;

public interface ICloudFilesApi
{
    void DownloadBuffer(string bucketKey, string objectKey, Action<byte[]> success, ApiErrorAction error, ApiEmptyResponseAction empty, ApiProgressAction progress = null, CancellationToken cancellationToken = default);
    void DownloadFile(string bucketKey, string objectKey, string filePath, Action success, ApiErrorAction error, ApiEmptyResponseAction empty, ApiProgressAction progress = null, CancellationToken cancellationToken = default);
    void UploadFileData(string bucketKey, string objectKey, byte[] data, Action<bool, string> onComplete);

}
