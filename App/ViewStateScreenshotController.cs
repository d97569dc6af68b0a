/*
 * Stores and retrieves view-state screenshots. A new screenshot is encoded as PNG and uploaded to
 * cloud files, and it is cached in the camera snaps folder only after the upload succeeds. Loading
 * reads the local cache first and downloads the file on a miss. Loads for the same guid are queued
 * and run one after another by a single coroutine per guid.
 */
using VALVIDEX.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ViewStateScreenshotController : IViewStateScreenshotController
{
    public readonly ICloudFilesApi CloudFiles;
    public readonly ICoroutineRunner Coroutines;
    /// <summary>
    /// Holds one pending queue per guid. An entry exists only while its processor coroutine is
    /// running.
    /// </summary>
    private readonly Dictionary<string, Queue<IEnumerator>> GuidIEnumeratorQueueMap = new Dictionary<string, Queue<IEnumerator>>();

    public ViewStateScreenshotController(ICloudFilesApi cloudFiles, ICoroutineRunner coroutines)
    {
        CloudFiles = cloudFiles;
        Coroutines = coroutines;
    }

    public void CreateNewViewStateScreenshot(string guid, RenderTexture render, Action<string, ViewStateScreenshotData> onSuccess)
	{
		Texture2D screenshot = render.ToTexture2D();
		var screenshotData = CreateScreenshotData(screenshot);
		// The texture is destroyed once its PNG bytes and format have been taken.
		screenshot.Destroy();

		FileNameAndPath(guid, out var fileName, out var filePath);

		CloudFiles.UploadFileData("vb_camerasnap", fileName, screenshotData.Data, (success, message) =>
		{
			// If the upload fails, nothing is cached and onSuccess is not called; the error is
			// only logged.
			if (!success) { ErrorHandler(message); return; }

			SaveLocalData(screenshotData.Data, filePath);

            onSuccess?.Invoke(guid, screenshotData);

			static void ErrorHandler(string error)
			{
				Log.Error("Screenshot upload failed: " + error);
			}
		});
	}

    public void LoadViewStateScreenshot(string guid, ViewStateScreenshotData data, Action<string, Texture2D> onSuccess)
    {
        EnqueueEnumerator(guid, LoadScreenshotDataRoutine(guid, (imageData) =>
        {
            if (imageData == null)
            {
                onSuccess?.Invoke(guid, null);
                return;
            }

            // The 2x2 size is only a starting size, because LoadImage resizes the texture to the
            // PNG's dimensions. The format is the one recorded when the screenshot was captured,
            // and passing true to LoadImage marks the texture non-readable.
            var texture2D = new Texture2D(2, 2, (TextureFormat)data.ScreenshotTextureFormat, false);
            texture2D.LoadImage(imageData, true);

            onSuccess?.Invoke(guid, texture2D);
        }));
    }

    private void EnqueueEnumerator(string guid, IEnumerator enumerator)
    {
        bool firstEnumerator = false;
        // Only the call that creates a queue starts its processor. Later calls for the same guid
        // only append to it, and the running processor picks them up.
        if (!GuidIEnumeratorQueueMap.TryGetValue(guid, out var queue))
        {
            firstEnumerator = true;
            queue = new Queue<IEnumerator>();
            GuidIEnumeratorQueueMap.Add(guid, queue);
        }

        queue.Enqueue(enumerator);

        if (firstEnumerator)
        {
            Coroutines.StartCoroutine(QueueProcessor(guid, queue));
        }
    }

    private IEnumerator QueueProcessor(string guid, Queue<IEnumerator> enumerators)
    {
        while (enumerators.Count > 0)
        {
            // Yielding a nested IEnumerator makes Unity run it to completion before the loop
            // checks the queue again.
            yield return enumerators.Dequeue();
        }

        // The map entry is removed only after the queue empties, so the next enqueue for this guid
        // starts a new processor.
        GuidIEnumeratorQueueMap.Remove(guid);
    }

    public void DeleteViewStateScreenshot(string guid)
    {
        FileNameAndPath(guid, out _, out var filePath);
        FileUtilities.TryDeleteFile((LorsaniaPath)filePath);
    }

    private static ViewStateScreenshotData CreateScreenshotData(Texture2D screenshot)
    {
        return new ViewStateScreenshotData(
            screenshot.EncodeToPNG(),
            (int)screenshot.format);
    }

    private static void FileNameAndPath(string guid, out string fileName, out string filePath)
    {
        fileName = ViewState.FileName(guid);
        filePath = LorsaniaFolders.CameraSnapsFolder + fileName;
    }

    private static void SaveLocalData(byte[] data, string filePath)
    {
        Directory.CreateDirectory(LorsaniaFolders.CameraSnapsFolder);
        // The old file is deleted first so the cached copy is fully replaced by the new bytes.
        FileUtilities.TryDeleteFile((LorsaniaPath)filePath); // Clear cache
        FileUtilities.WriteAllBytes((LorsaniaPath)filePath, data);
    }

    private IEnumerator LoadScreenshotDataRoutine(string guid, Action<byte[]> onLoadComplete)
    {
        yield return null;

        FileNameAndPath(guid, out var fileName, out var filePath);

        if (FileUtilities.Exists((LorsaniaPath)filePath))
        {
            var data = FileUtilities.ReadAllBytes((LorsaniaPath)filePath);
            onLoadComplete(data);
            yield break;
        }

        bool finished = false;
        // The download writes to filePath, and the success callback then reads the bytes back from
        // that same file.
        CloudFiles.DownloadFile("vb_camerasnap", fileName, filePath,
            () =>
            {
                finished = true;

                var data = FileUtilities.ReadAllBytes((LorsaniaPath)filePath);
                onLoadComplete(data);
            },
            (error) =>
            {
                finished = true;
                Log.Error($"Screenshot download failed {error.ResponseCode}:{error.Error}");
                // Only a 404 reports null, which LoadViewStateScreenshot turns into a null
                // texture. Other errors and empty responses never call onLoadComplete, so the
                // caller's onSuccess is not invoked for them.
                if (error.ResponseCode == 404)
                {
                    onLoadComplete(null);
                }
            },
            (empty) =>
            {
                finished = true;
                Log.Error("Screenshot download failed - Empty Response " + empty.Identity);
            });

        // The routine waits frame by frame until one of the three callbacks sets finished, which
        // keeps later loads for this guid waiting until the download settles.
        while (!finished)
        {
            yield return null;
        }
    }
}
