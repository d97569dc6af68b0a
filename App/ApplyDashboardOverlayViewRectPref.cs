/*
 * Keeps a RectTransform's anchors in step with the stored normalized dashboard overlay area. It
 * applies the saved area on Awake, reapplies it each time the shared value changes, and
 * unsubscribes on destroy.
 */
using UnityEngine;

public class ApplyDashboardOverlayViewRectPref : MonoBehaviour
{
    private static readonly IReadOnlyEventfulValue<WinDocky.SerializableRect> NormalizedArea =
        DashboardOverlayViewRectPref.NormalizedAreaValue;

    [field: SerializeField]
    public RectTransform Transform { get; private set; }

    protected virtual void Awake()
    {
        NormalizedArea.InvokeAndRegisterOnValueChanged(OnValueChanged);
    }

    protected virtual void OnDestroy()
    {
        NormalizedArea.OnValueChanged -= OnValueChanged;
    }

    private void OnValueChanged()
    {
        DashboardOverlayViewRectPref.Load(Transform);
    }
}
