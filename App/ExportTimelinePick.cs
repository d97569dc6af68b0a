/*
 * Moves a timeline pick marker and its fill bar to a normalized time. It keeps the pick's name
 * panel just right of the marker and inside the view bounds. It also shows a time label set by the
 * caller.
 */
using TMPro;
using UnityEngine;
using Zenject;

public class ExportTimelinePick : MonoBehaviour
{
	private const float _labelPadding = 5;
	
    [field: SerializeField] public RectTransform Pick { get; private set; }
    [field: SerializeField] public TMP_Text TimeLabel { get; private set; }
    [field: SerializeField] public RectTransform ViewBoundsRect { get; private set; }
    [field: SerializeField] public RectTransform PickNamePanel { get; private set; }
    [field: SerializeField] public RectTransform Fill { get; private set; }
    
    public void CurrentDateTimeChanged(double currentDateTimeNormalized)
    {
	    // The value is used directly as a horizontal anchor, so 0 places the pick at its parent's
	    // left edge and 1 at its right edge.
	    SetPickAnchors(currentDateTimeNormalized);
    }
    
    private void SetPickAnchors(double normalizedPos)
    {
	    Pick.anchorMin = new Vector2((float)normalizedPos, Pick.anchorMin.y);
	    Pick.anchorMax = new Vector2((float)normalizedPos, Pick.anchorMax.y);
	    // Only Fill's max anchor moves, so the fill stretches from its min anchor up to the pick.
	    Fill.anchorMax = new Vector2((float)normalizedPos, Fill.anchorMax.y);
	    // Runs after the anchors change, so it reads the moved pick.
	    AdjustPickNamePanelPosition();
    }
    
    private void AdjustPickNamePanelPosition()
    {
	    Vector3 pickPositionPivot = Pick.TransformPoint(Pick.rect.center);
	    float pickNamePanelWidth = PickNamePanel.rect.width;
	    float pickPositionX = pickPositionPivot.x + _labelPadding;
	    
	    // The point 5 units right of the pick's centre is converted into ViewBoundsRect's local
	    // space.
	    Vector3 pickNamePanelPivotOnViewBounds = ViewBoundsRect.InverseTransformPoint(new Vector3(pickPositionX, pickPositionPivot.y, 0));

	    float maxWidth = ViewBoundsRect.rect.width - pickNamePanelWidth;
	    
	    // Clamps so the panel's right edge stays inside the bounds; for example, bounds width 400
	    // and panel width 100 cap x at 300.
	    if (pickNamePanelPivotOnViewBounds.x > maxWidth)
	    {
		    pickNamePanelPivotOnViewBounds.x = maxWidth;
	    }
	    
	    PickNamePanel.anchoredPosition = new Vector2(pickNamePanelPivotOnViewBounds.x, PickNamePanel.anchoredPosition.y);
    }

    public void SetTimeLabel(string dateTimeString)
    {
	    TimeLabel.SetText(dateTimeString);
    }
}
