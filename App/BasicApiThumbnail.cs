/*
 * A thumbnail that, when the base class has none ready, starts an asynchronous fetch of
 * ThumbnailHref through the API and returns false; the fetched texture then goes to
 * TrySetThumbnail.
 */
using UnityEngine;

public class BasicApiThumbnail : AsyncThumbnail
{
    public readonly IBasicApi Api;
    public readonly string ThumbnailHref;

    public BasicApiThumbnail(IBasicApi api, string thumbnailHref)
    {
        Api = api;
        ThumbnailHref = thumbnailHref;
    }

    public override bool GetThumbnail(System.Action<Texture2D> onThumbnail)
    {
        if (base.GetThumbnail(onThumbnail)) return true;

        GetThumbnail();
        return false;
    }

    /// <summary>
    /// Because this is async void, an exception from the awaited fetch does not reach
    /// GetThumbnail's caller.
    /// </summary>
    async void GetThumbnail()
    {
        this.TrySetThumbnail(await Api.GetThumbnail(ThumbnailHref));
    }
}
