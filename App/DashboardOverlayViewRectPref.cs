/*
 * Stores the dashboard overlay's placement in a local JSON preference, as a rect normalized to its
 * parent. The default is a 0.2 by 0.2 area at the origin. Dimension changes queue one deferred
 * Save, and the static Load applies the stored area, clamped, as anchors.
 */
using UnityEngine;
using WinDocky;

public class DashboardOverlayViewRectPref : MonoBehaviour
{
    private static readonly LocalPrefs.Json<SerializableRect> NormalizedArea =
        LocalPrefs.Json<SerializableRect>.Get("Dashboard.NormalizedArea",
            new SerializableRect(0, 0, 0.2f, 0.2f));

    /// <summary>
    /// The read-only view lets other components listen and load but not write.
    /// </summary>
    public static readonly IReadOnlyEventfulValue<SerializableRect> NormalizedAreaValue =
        NormalizedArea;

    [field: SerializeField]
    public RectTransform Transform { get; private set; }

    protected virtual void Awake()
    {
        Load(Transform);
    }

    protected virtual void OnDestroy()
    {
        // The pending save is withdrawn so it does not run after this component is gone.
        DelayCall.UniqueCalls.Remove(Save);
    }

    private void OnRectTransformDimensionsChange()
    {
        // AddUnique folds repeated dimension changes into a single pending save.
        DelayCall.AddUnique(Save);
    }

    private void Save()
    {
        if (Transform.IsNullOrDestroyed())
        {
            return;
        }

        var innerArea = Transform.GetWorldRect();
        var parentArea = Transform.transform.parent as RectTransform;
        // Expresses the rect relative to its parent's world rect, giving values from 0 to 1 when
        // it lies inside the parent.
        var area = innerArea.InverseLerp(parentArea.GetWorldRect());

        NormalizedArea.Value = new SerializableRect(area);
    }

    public static void Load(RectTransform transform)
    {
        var area = NormalizedArea.Value;
        // For example, a stored x of 0.95 with width 0.1 becomes x 0.9, so the area stays inside
        // the parent. Width and height have a floor of 0.01.
        area.width = Mathf.Max(area.width, 0.01f);
        area.height = Mathf.Max(area.height, 0.01f);
        area.x = Mathf.Clamp(area.x, 0, 1 - area.width);
        area.y = Mathf.Clamp(area.y, 0, 1 - area.height);

        transform.SetAnchorRect(area.ToRect());
    }
}
