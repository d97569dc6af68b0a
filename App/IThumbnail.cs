/*
 * Declares thumbnail delivery to a Texture2D callback, with a bool result and a way to unregister
 * that callback.
 */
using UnityEngine;

public interface IThumbnail
{
    bool GetThumbnail(System.Action<Texture2D> onThumbnail);
    void Unregister(System.Action<Texture2D> onThumbnail);
}
