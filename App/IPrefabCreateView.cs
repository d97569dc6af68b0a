/*
 * Declares the prefab creation panel: its name, object count, thumbnail texture and creation
 * options, with user actions routed to an event receiver.
 */
using UnityEngine;

public interface IPrefabCreateView
{
    public IPrefabCreateViewEventReceiver EventReceiver { get; set; }

    public void Hide();

    public string PrefabName { get; set; }
    /// <summary>
    /// The count is write-only: the view shows it but gives no way to read it back.
    /// </summary>
    public int ObjectCount { set; }
    public Texture2D Thumbnail { get; set; }
    public bool HasThumbnail { get; }

    public void DestroyThumbnail();

    public bool CreateBim { get; set; }
    public bool CreateResource { get; set; }
    public bool CanCreatePrefab { get; set; }
    public bool IsVisible { get; }
}
