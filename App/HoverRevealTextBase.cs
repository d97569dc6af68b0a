/*
 * Scrolls a text element sideways back and forth while the pointer is over it, when the text is
 * wider than its parent, so the clipped parts come into view. Awake caches the text's
 * RectTransform, its starting anchored position, and the parent's RectTransform as the mask.
 * Entering starts the scroll coroutine. Exiting or disabling stops it through the shared handle
 * and restores the starting position. Text that fits its parent never scrolls.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class HoverRevealTextBase : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    protected Vector2 _originalAnchoredPosition;
    protected RectTransform _textElement;
    protected RectTransform _maskElement;

    protected Coroutine _scrollText;

    protected const float Speed = 100f;

    /// <summary>
    /// For example, text 300 wide inside a 200-wide parent gives 100, the distance the text
    /// travels.
    /// </summary>
    protected float OverlapAmount => _textElement.rect.width - _maskElement.rect.width;

    protected bool IsOverlap => OverlapAmount > 0;
    
    protected void Awake()
    {
        _textElement = GetComponent<RectTransform>();
        _originalAnchoredPosition = _textElement.anchoredPosition;
        
        _maskElement = _textElement.parent.GetComponent<RectTransform>();
    }
    
    private void OnDisable() => ResetText();

    private void ResetText()
    {
        if (_scrollText != null)
        {
            StopCoroutine(_scrollText);
            _scrollText = null;
            // The position is only restored when a scroll was running.
            _textElement.anchoredPosition = _originalAnchoredPosition;
        }
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!IsOverlap)
            return;

        _scrollText = StartCoroutine(ScrollText());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!IsOverlap)
            return;

        ResetText();
    }

    protected IEnumerator ScrollText()
    {
        var right = false;
        var offset = 0f;
        while (true)
        {
            bool resetStart = false;
            
            // At Speed 100 and a 0.02-second frame, the offset moves 2 units, so a 100-unit
            // overlap takes about one second per sweep.
            offset += (right ? Speed : -Speed) * Time.deltaTime;

            // The offset stays between -OverlapAmount, which shows the text's right end, and 0,
            // the original spot. At either end it is clamped, reversed and paused.
            if (offset <= -OverlapAmount)
            {
                offset = -OverlapAmount;
                right = true;
                resetStart = true;
            }

            if (offset >= 0)
            {
                offset = 0f;
                right = false;
                resetStart = true;
            }
            
            _textElement.anchoredPosition = new Vector2(_originalAnchoredPosition.x + offset, 
                _originalAnchoredPosition.y);

            // Waits 1.5 seconds at each end before moving again. Otherwise it advances one frame.
            if (resetStart)
                yield return new WaitForSeconds(1.5f);
            else
                yield return null;
        }
    }
}
