/*
 * Object storage that creates buckets and uploads file bytes under bucket and object keys, with a
 * notification and a completion callback.
 */
using UnityEngine;

public interface IObjectStorageService {
   void CreateBucket(string bucketKey, IRootNotification notification, System.Action onComplete);
   void UploadFileToBucket(byte[] fileBytes, string bucketKey, string objectKey, IRootNotification notification, System.Action onComplete);
   /// <summary>
   /// Also supplies bucket keys and sanitises file names.
   /// </summary>
   string GetAutomationBucketKey();
   string GetProjectBucketKey();
   string SanitizeFileName(string fileName);
}
