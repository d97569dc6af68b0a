/*
 * Declares how changes to cloud-stored resource files are tracked: initialization with an optional
 * callback, cache clearing, checks and local deletes keyed by bucket and name, and download
 * notification.
 */
using System;
using System.Collections.Generic;

public interface IResourceDataModificationRegistry
{
    ResourceDataModificationRegistry.State CurrentState { get; }

    IReadOnlyCollection<string> Paths { get; }

    bool Initialize(Action onInitialized = null);

    void ClearCache();

    bool IsModifiedInCloud(string bucketKey, string name);

    bool DeleteLocalIfModifiedInCloud(string bucketKey, string name);

    void OnFileDownloaded(string bucketKey, string name);

    bool DeleteLocal(string path);
}
