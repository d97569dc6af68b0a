/*
 * Loads models for the PC build. It sends a payload to one of two injected downloaders. As a
 * coroutine, it builds a tagged GameObject with a TrimBimModel and waits each frame on the model's
 * load callbacks. It then hands the result to CompletedLoadingFunction and expires the payload.
 * Zenject fills the downloader and asset fields, so they are set only on instances the container
 * creates or injects.
 */
using System.Collections;
using Esri.ArcGISMapsSDK.Components;
using Esri.HPFramework;
using UnityEngine;
using Zenject;

public class ProjectObjectLoaderPC : ProjectObjectLoader
{
    [InjectAttribute]
    public readonly ITrimBimModelDownloader TrimBimModelDownloader;
    
    [InjectAttribute]
    public readonly IAssetReferencesPC AssetReferencesPC;

    protected override void QueueDownloadBrimetoConnect(ProjectObjectData projectObjectData, LoadPayload payload)
    {
        Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "Downloading Brimeto Connect");
        // This goes to the injected TrimBimModelDownloader, unlike QueueDownloadTrimBim, which
        // uses the inherited ModelDownloader.
        TrimBimModelDownloader.QueueDownload(payload);
    }

    protected override void QueueDownloadTrimBim(ProjectObjectData projectObjectData, LoadPayload payload)
    {
        Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "Downloading Directly");
        ModelDownloader.QueueDownload(payload);
    }

    protected override IEnumerator LoadTrimBim(LoadPayload payload, ISubNotification notification)
    {
        Logger.IfEnabled?.LogFormat(payload.ProjectObjectData.ModelFileName, "Loading Trim Bim");
        var modelGameObject = new GameObject
        {
            name = payload.ProjectObjectData.ModelFileName,
            tag = "LoadedModel"
        };

        // Progress text goes on this new sub-notification of the payload's notification, not on
        // the notification parameter.
        var subNotification = payload.Notification.AddSubNotification("", default(NotificationStatus), true);

        bool loading = true;
        bool success = false;
        
        // These local functions capture loading, success and subNotification, so the LoadModel
        // callbacks update the coroutine's own state; e.g. a progress of 42.6 rounds to 43 and
        // shows Loading Model 43%.
        void OnProgressChange(float progress)
        {
            int progressInt = Mathf.RoundToInt(progress);
            subNotification.Text = $"Loading Model {progressInt}%";
        }
        
        void OnFinishedAll(bool wasSuccess)
        {
            success = wasSuccess;
            loading = false;
        }

        // Shows 0% before the load starts, so the sub-notification has text from the beginning.
        OnProgressChange(0f);

        var trimBimModel = modelGameObject.AddComponent<TrimBimModel>();
        
        trimBimModel.defaultMaterial = AssetReferencesPC.TrimBimDefaultMaterial;
        trimBimModel.transparentMaterial = AssetReferencesPC.TrimBimTransparentMaterial;
        
        // All these settings are assigned before LoadModel is called.
        trimBimModel.supportDoubleSided = true;
        trimBimModel.smallObjectSize = 0.25;
        trimBimModel.maxTrianglesLarge = 15000000;
        trimBimModel.MaxTrianglesTotal = 25000000;
        trimBimModel.geometryUpdateInterval = 15;

        
        trimBimModel.LoadModel(payload.ProjectObjectData.ModelFilePath, OnProgressChange, OnFinishedAll);

        // Yields one frame at a time until OnFinishedAll clears loading; if that callback never
        // runs, the coroutine never ends.
        while (loading)
        {
            yield return null;
        }

        yield return CompletedLoadingFunction(modelGameObject, success, payload, subNotification);

        // The payload is expired only after CompletedLoadingFunction has finished, whether the
        // load succeeded or not.
        payload.Expire();
    }

    // Account for PCs.
    protected override ProjectObject AddProjectObjectComponent(GameObject gameObject)
    {
        return gameObject.AddComponent<ProjectObjectPC>();
    }
}
