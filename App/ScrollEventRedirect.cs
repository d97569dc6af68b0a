/*
 * Forwards scroll events from this element to the serialized Scroller, which must implement
 * IScrollHandler. Otherwise the first scroll logs an error and disables this component.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollEventRedirect : UIBehaviour, IScrollHandler
{
  [field:SerializeField]
  public UnityEngine.Object Scroller
  {
    get;
    private set;
  }

  public virtual void OnScroll(PointerEventData pointer)
  {
    if (Scroller is IScrollHandler scroll)
    {
      scroll.OnScroll(pointer);
    }
    else
    {
      Debug.LogError($"{nameof(Scroller)} '{Scroller}' is not an {nameof(IScrollHandler)}", gameObject);
      enabled = false;
    }
  }
}
