/*
 * Downloads an image from a URL into the thumbnail held by the AsyncThumbnail base class. A cached
 * result from the base returns true straight away. While a download is running, or after one has
 * failed, further calls return false without sending a new request. A completed request stores
 * either the texture or null (logging the error) and then disposes the request.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class WebImage : AsyncThumbnail
{
    private readonly Uri _url;

    private bool _isDownloading;
    private bool _imageFailed;

    public WebImage(Uri thumbnailUrl)
    {
        _url = thumbnailUrl;
    }

    public override bool GetThumbnail(Action<Texture2D> onThumbnail)
    {
        if (base.GetThumbnail(onThumbnail) == true)
        {
            return true;
        }
        if (_imageFailed || _isDownloading)
        {
            return false;
        }
        _isDownloading = true;
        // A null URL stores a null thumbnail at once and returns true without any request.
        if (_url == null)
        {
            _isDownloading = false;
            SetThumbnail(null);
            return true;
        }

        var request = UnityWebRequestTexture.GetTexture(_url);
        request.SendWebRequest().completed += (asyncOp) =>
        {
            _isDownloading = false;
            if (request.result == UnityWebRequest.Result.Success)
            {
                _imageFailed = false;
                // The cast holds because the request was created with
                // UnityWebRequestTexture.GetTexture.
                SetThumbnail(((DownloadHandlerTexture)request.downloadHandler).texture);
            }
            else
            {
                Debug.LogError("Failed to download image: " + request.error);
                // Once set, this makes every later call return false without retrying.
                _imageFailed = true;
                SetThumbnail(null);
            }
            request.Dispose();
        };

        return false;
    }
}
