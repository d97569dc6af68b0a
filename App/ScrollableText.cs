/*
 * Scrolls text that is wider than its parent panel back and forth while the pointer is over it. It
 * drives a horizontal Scrollbar's value between 0 and 1 and pauses 1.5 seconds at each end. When
 * the pointer leaves, the coroutine stops and the bar returns to the start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class ScrollableText : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
  private const float speed = 100;

  [Header("Text Element Rect")]
  [SerializeField] private RectTransform textElement;

  [Header("UI Elements")]
  [SerializeField] private Scrollbar horizontalScroll;

  [Header("Parent Panel")]
  [Tooltip("The size of the parent panel that this text is restricted to")]
  [SerializeField] private RectTransform ParentPanelRestriction;

  private Coroutine scrollText = null;

  private float OverlapAmount => textElement.rect.width - ParentPanelRestriction.rect.width;
  private bool IsOverlap => OverlapAmount > 0;
  /// <summary>
  /// Turns a pixel rate into scrollbar units per second. With 100 and an overlap of 200 pixels, the
  /// value rises 0.5 per second, so one pass takes 2 seconds.
  /// </summary>
  private float Speed => speed / OverlapAmount;

  public void OnPointerEnter(PointerEventData eventData)
  {
    // Text that fits inside the panel needs no scrolling, so no coroutine is started.
    if (!IsOverlap)
      return;
    scrollText = StartCoroutine(ScrollText());
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    if (!IsOverlap)
      return;
    if (scrollText != null)
      StopCoroutine(scrollText);
    scrollText = null;
    horizontalScroll.value = 0;
  }

  private IEnumerator ScrollText()
  {
    var right = true;
    horizontalScroll.value = 0;
    while (true)
    {
      horizontalScroll.value += (right ? Speed : -Speed) * Time.deltaTime;
      // The value is clamped to 1 before the pause and the direction flips afterwards. The next
      // frame then moves it back toward 0.
      if (horizontalScroll.value >= 1)
      {
        horizontalScroll.value = 1;
        yield return new WaitForSeconds(1.5f);
        right = false;
      }
      if (horizontalScroll.value <= 0)
      {
        horizontalScroll.value = 0;
        yield return new WaitForSeconds(1.5f);
        right = true;
      }
      yield return null;
    }
  }
}
