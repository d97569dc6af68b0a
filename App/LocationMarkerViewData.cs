/*
 * Adapts a marker to a collection-view item. The name and selectable come from the marker, and
 * there is no thumbnail.
 */
using System;
using UnityEngine;

public struct LocationMarkerViewData : ICollectionViewItemData {
    public event Action<Texture2D> OnThumbnail;

    public readonly ILocationMarker LocationMarker;

    public readonly ISelectable Selectable => LocationMarker;
    public readonly string Name => LocationMarker.Name;
    IThumbnail ICollectionViewItemData.Thumbnail => null;

    public LocationMarkerViewData(ILocationMarker locationMarker) {
        // OnThumbnail starts with an empty handler, so raising it with no subscribers does not
        // throw.
        OnThumbnail = a => { };
        LocationMarker = locationMarker;
    }
}
