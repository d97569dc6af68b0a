/*
 * A thin wrapper that hands a URL to Unity's Application.OpenURL so it opens outside the app.
 */
using UnityEngine;

public static class LinkOpener
{
	public static void OpenURL(string url)
	{
		Application.OpenURL(url);
	}
}
