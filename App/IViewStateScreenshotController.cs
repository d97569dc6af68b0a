/*
 * Creates, loads and deletes view state screenshots by guid. Create takes a render texture and
 * load yields a texture, each through a success callback.
 */
using UnityEngine;

public interface IViewStateScreenshotController
{
	void CreateNewViewStateScreenshot(string guid, RenderTexture render, System.Action<string, ViewStateScreenshotData> onSuccess);
	void LoadViewStateScreenshot(string guid, ViewStateScreenshotData data, System.Action<string, Texture2D> onSuccess);
	void DeleteViewStateScreenshot(string guid);
}
