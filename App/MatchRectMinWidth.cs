/*
 * Each frame copies the current width of a target RectTransform into the minimum width of this
 * object's LayoutElement, so the layout keeps at least that much room. The LayoutElement is picked
 * up in the editor. If the target is missing, an error is logged and the component removes itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchRectMinWidth : MonoBehaviour
{
    [SerializeField] private RectTransform targetRect = default;
    [SerializeField] private LayoutElement layoutElement = default;

    private void OnValidate()
    {
        layoutElement = GetComponent<LayoutElement>();

        if (!layoutElement)
        {
            Debug.LogError($"{nameof(MatchRectMinWidth)} requires an object with {nameof(layoutElement)}", this);
        }
    }
    private void LateUpdate()
    {
        if (targetRect)
        {
            layoutElement.minWidth = targetRect.rect.width;
        }
        else
        {
            Debug.LogError($"{nameof(MatchRectMinWidth)} requires a {nameof(targetRect)}", this);
            Destroy(this);
        }
    }
}
