/*
 * Shows one dashboard item's label and live value in two text fields. It subscribes to the item's
 * value changes when an item is set and unsubscribes when it is cleared.
 */
using TMPro;
using UnityEngine;

public class DashboardOverlayViewItem : DashboardActiveViewItemBase
{
    [field: SerializeField]
    public TMP_Text LabelText { get; private set; }

    [field: SerializeField]
    public TMP_Text ValueText { get; private set; }

    protected override void OnSetItem()
    {
        base.OnSetItem();

        LabelText.text = Item.Label;
        Item.OnValueChanged += OnValueChanged;
        // Calling the handler once shows the current value immediately instead of waiting for the
        // next change.
        OnValueChanged(Item.Value);
    }

    protected override void OnClearItem()
    {
        base.OnClearItem();
        Item.OnValueChanged -= OnValueChanged;
    }

    private void OnValueChanged(string value)
    {
        ValueText.text = value;
    }
}
