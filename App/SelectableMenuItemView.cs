/*
 * Shows one SelectableMenuItemData as a list row. Clicks and double-clicks on ButtonToggle are
 * forwarded to the data's Click and DoubleClick, and the data's IsSelected value drives the
 * toggle's on state. Assigning Data first unhooks the previous data, then hooks the new data and
 * binds RequiresThumbnail so it shows or hides the thumbnail. The thumbnail is kept square, sized
 * to the row height minus a fixed padding.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;


public class SelectableMenuItemView : MonoBehaviour
{
    #region Data
    [field: SerializeField]
    public ButtonToggle ButtonToggle { get; private set; }
    [field: SerializeField]
    public LayoutElement ThumbnailLayout { get; private set; }

    private SelectableMenuItemData _data; // The backer for the properties
    public SelectableMenuItemData Data
    {
        get => _data;
        set
        {
            // Unhooking before the swap stops the old data from driving this view after it is
            // replaced.
            if (_data != null)
            {
                _data.IsSelected.OnValueChanged -= OnObjectSelected;
                _data.RequiresThumbnail.UnBindTo(SetThumbnailActive);
            }

            _data = value;

            // Null has already been stored, so the view holds no data and the ?. calls in the
            // click handlers become no-ops.
            if (_data == null) // We don't support setting a null Data value - a MenuItem is essentially an empty GameObject.
            {
                Debug.LogWarning($"{nameof(SelectableMenuItemView)} doesn't support setting its {nameof(Data)} to null.", this);
                return;
            }

            _data.IsSelected.OnValueChanged += OnObjectSelected;
            _data.RequiresThumbnail.BindTo(SetThumbnailActive);

            // This syncs the toggle immediately, because the subscription only reacts to later
            // changes.
            OnObjectSelected();
            if (ThumbnailLayout != null)
            {
                SetThumbnailSize();
            }
        }
    }

    protected virtual void OnValidate()
    {
        // Try and find the toggle to use if it isn't specified.
        if (ButtonToggle == null)
        {
            // OnValidate runs in the editor, so a missing reference is filled from the children
            // before Awake needs ButtonToggle.
            ButtonToggle = GetComponentInChildren<ButtonToggle>();
        }
    }
    #endregion

    private float _thumbnailSize;
    private const float _itemPadding = 4f;


    protected virtual void Awake()
    {
        ButtonToggle.OnClick.AddListener(ToggleSelection);
        ButtonToggle.OnDoubleClick.AddListener(OnDoubleClick);

        if (ThumbnailLayout != null)
        {
            SetThumbnailSize();
        }
    }

    protected virtual void OnDestroy()
    {
        if (_data != null)
        {
            _data.IsSelected.OnValueChanged -= OnObjectSelected;
        }
    }

    void ToggleSelection()
    {
        Data?.Click();
    }

    void OnDoubleClick()
    {
        Data?.DoubleClick();
    }

    void OnObjectSelected()
    {
        ButtonToggle.IsOn = Data.IsSelected;
    }


    void SetThumbnailSize()
    {
        // For example, a row 40 units tall gives a 36 by 36 thumbnail.
        float newSize = ((RectTransform)transform).rect.height - _itemPadding;

        // Returning early when the size is unchanged avoids rewriting the layout values.
        if (_thumbnailSize == newSize)
        {
            return;
        }

        _thumbnailSize = newSize;
        ThumbnailLayout.minHeight = newSize;
        ThumbnailLayout.minWidth = newSize;
    }


    public void SetThumbnailActive(bool isActive)
    {
        // The bound callback can fire after the thumbnail object is gone, so a destroyed layout is
        // ignored.
        if (ThumbnailLayout.IsNullOrDestroyed())
        {
            return;
        }

        ThumbnailLayout.gameObject.SetActive(isActive);
    }
}
