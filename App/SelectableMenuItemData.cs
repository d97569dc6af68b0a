/*
 * Holds what one menu row shows and reacts to: name, details, icon, colour and selected flag as
 * eventful values, plus the selectable it stands for. Click and DoubleClick raise events for
 * whoever subscribed. InitialiseThumbnail sets the icon to a fallback and asks the thumbnail
 * source for the real texture, which arrives in SetIcon. Dispose withdraws that request.
 */
using System;
using Deets;
using UnityEngine;

public class SelectableMenuItemData : IItemData, IDisposable, IHasTags
{
    public event Action<SelectableMenuItemData> OnClick;
    public event Action<SelectableMenuItemData> OnDoubleClick;
    
    public readonly string Name;
    
    public string[] SearchTags { get; }

    public readonly EventfulValue<TextureFieldData> Icon = new EventfulValue<TextureFieldData>(new TextureFieldData());
    public readonly EventfulValue<string> Details = new EventfulValue<string>();
    public readonly EventfulValue<bool> IsSelected = new EventfulValue<bool>();
    public readonly EventfulValue<Color> Colour = new EventfulValue<Color>(Color.white);

    public readonly EventfulValue<bool> RequiresThumbnail = new EventfulValue<bool>(true);

    public readonly ISelectable Selectable;
    public readonly IThumbnail Thumbnail;
    
    /// <summary>
    /// Only this constructor sets SearchTags; the other two leave it null.
    /// </summary>
    public SelectableMenuItemData(IThumbnail thumbnail, string name, string details, ISelectable selectable, bool isSelected, params string[] searchTags) : this(name, details, selectable, isSelected)
    {
        Thumbnail = thumbnail;
        SearchTags = searchTags;
    }

    public SelectableMenuItemData(IThumbnail thumbnail, string name, string details, ISelectable selectable, bool isSelected) : this(name, details, selectable, isSelected)
    {
        Thumbnail = thumbnail;
    }

    public SelectableMenuItemData(string name, string details, ISelectable selectable, bool isSelected)
    {
        Name = name;
        Details.Value = details;
        Selectable = selectable;
        IsSelected.Value = isSelected;
    }

    public void Click()
    {
        OnClick?.Invoke(this);
    }

    public void DoubleClick()
    {
        OnDoubleClick?.Invoke(this);
    }

    public override string ToString()
    {
        return $"{nameof(SelectableMenuItemData)}({Thumbnail}, {Name}, {Details})";
    }

    public void InitialiseThumbnail(TextureFieldData fallback)
    {
        if (fallback != null)
        {
            // The icon object is changed in place, not replaced, so the value's setter never runs
            // and the change event has to be raised by hand.
            Icon.Value.CopyFrom(fallback);
            Icon.InvokeOnValueChanged();
        }

        if (Thumbnail != null)
        {
            // Unregistering first keeps SetIcon from being registered twice when a row is bound
            // again.
            Thumbnail.Unregister(SetIcon);
            Thumbnail.GetThumbnail(SetIcon);
        }
    }

    private void SetIcon(Texture2D texture)
    {
        Icon.Value.Texture = texture;
        Icon.Value.RectOffset = Rect.zero;
        Icon.Value.AspectMode = UnityEngine.UI.AspectRatioFitter.AspectMode.EnvelopeParent;
        // Raised by hand for the same reason as above, since only fields of the existing icon
        // object change.
        Icon.InvokeOnValueChanged();
    }

    public void Dispose()
    {
        Thumbnail?.Unregister(SetIcon);
    }
}
