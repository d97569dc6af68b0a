/*
 * Sets the window menu's width and the dockable area's left offset from the HideWindowLabels
 * preference: 40 pixels when labels are hidden and 69 when shown. Layout runs once through
 * DelayCall after Awake and again on each change of the preference. The subscription is removed in
 * OnDestroy.
 */
using UnityEngine;

public class WindowMenuResizer : MonoBehaviour
{
    [Inject]
    public readonly IApplicationPreferences ApplicationPrefs;

    private const int NoLabelPixelWidth = 40;

    private const int LabelPixelWidth = 69;

    [field: SerializeField]
    public RectTransform WindowRect { get; private set; }

    [field: SerializeField]
    public RectTransform DockableAreaRect { get; private set; }

    protected virtual void Awake()
    {
        ApplicationPrefs.HideWindowLabels.OnValueChanged += SetLayout;
        DelayCall.AddUnique(SetLayout);
    }

    protected virtual void OnDestroy()
    {
        ApplicationPrefs.HideWindowLabels.OnValueChanged -= SetLayout;
    }

    private void SetLayout()
    {
        int pixelWidth = ApplicationPrefs.HideWindowLabels.Value ? NoLabelPixelWidth : LabelPixelWidth;

        WindowRect.sizeDelta = new Vector2(pixelWidth, WindowRect.sizeDelta.y);
        // Moving the left edge by the same width makes the dockable area start where the menu
        // ends.
        DockableAreaRect.offsetMin = new(pixelWidth, DockableAreaRect.offsetMin.y);
    }
}
