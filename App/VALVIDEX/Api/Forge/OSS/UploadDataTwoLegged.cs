/*
 * Uploads a byte array to a bucket object in three requests. It asks for a signed upload URL and
 * key, PUTs the data to that URL, and then sends a completion request with the upload key before
 * calling onComplete. Errors from any step reach onError, while an empty reply to the PUT is
 * treated like success.
 */
using System;
using VALVIDEX.Utility;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using UnityEngine;

namespace VALVIDEX.Api.Forge.OSS
{
    public class UploadDataTwoLegged : BaseRequest<Action>
    {

        readonly byte[] Data;
        public readonly string BucketKey;
        public readonly string ObjectId;
        public UploadDataTwoLegged(byte[] data, string bucketKey, string objectId) : base($"/buckets/{bucketKey}/objects/{objectId}/")
        {
            Data = data;
            BucketKey = bucketKey;
            ObjectId = objectId;
        }
        public override void MakeRequest(Action onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty)
        {
            // Call the API to Post and get the signed upload URL
            string uploadKey = null;
            var signedUpload = new SignedUpload(BucketKey, ObjectId);

            void SignedUploadSuccess(SignedUrl signedUrl)
            {
                string uploadURL = signedUrl.URL;
                // Captured in the enclosing method so ExecuteComplete, which runs after the PUT,
                // can send the key.
                uploadKey = signedUrl.uploadKey;

                // A missing URL or key ends the chain with onEmpty, and no data is sent.
                if (String.IsNullOrWhiteSpace(uploadURL) || String.IsNullOrWhiteSpace(uploadKey))
                {
                    onEmpty?.Invoke(new ApiEmptyResponse(ToString()));
                }
                else
                {   // Using the provided URI for uploading the data
                    BaseApi<ForgeApi>.Instance.Put(Data, uploadURL, null, ExecuteComplete, onError, _ => ExecuteComplete());
                }
            }

            signedUpload.MakeRequest(SignedUploadSuccess, onError, onEmpty);

            void ExecuteComplete()
            {
                // Sends the same bucket and object with the key from the signed URL reply; the
                // result is discarded and onComplete gets no arguments.
                var signedUploadRetry = new SignedUploadComplete(uploadKey, BucketKey, ObjectId);
                signedUploadRetry.MakeRequest(result => onComplete?.Invoke(), onError, onEmpty);
            }
        }

    }

}
