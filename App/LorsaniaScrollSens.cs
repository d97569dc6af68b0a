using UnityEngine;

/// <summary>
/// Applies a fixed scroll sensitivity to the <see cref="UnityEngine.UI.ScrollRect"/> on this GameObject.
/// </summary>
[RequireComponent(typeof(UnityEngine.UI.ScrollRect))]
public class LorsaniaScrollSens : MonoBehaviour
{
    /// <summary>
    /// 0.05 is 5% of the viewport per scroll step, so 20 steps cover one full screen.
    /// </summary>
    public const float ScrollSensitivity = 0.05f; // the factor of viewport size to scroll at

    private void Awake()
    {
        // Ensure the ScrollRect component is attached to this GameObject.
        if (TryGetComponent<UnityEngine.UI.ScrollRect>(out var scrollRect))
        {
            // Set the scroll full screen scroll for 20 clicks that is 5% per click and feels about right
            var viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
            scrollRect.scrollSensitivity = ScrollSensitivity * viewport.rect.height;
        }
        else
        {
            Log.Warning("ScrollRect component not found on the GameObject cannot apply sensitivity.");
        }
    }
}
