/*
 * Declares queued downloads that report through a notification and a LoadCompleteDelegate, queued
 * loads from a payload, cancellation, and load completion.
 */
using VALVIDEX.Api.Forge.OSS;
using UnityEngine;

public interface IProjectObjectLoader
{
    void QueueDownload(ProjectObjectData projectObjectData, IRootNotification notification, LoadCompleteDelegate onComplete);
    void QueueLoad(LoadPayload payload, string notificationSuffix);
    bool TryCancelLoad(ProjectObjectData projectObjectData);
    void CompletedLoad(ProjectObjectData data);
}
