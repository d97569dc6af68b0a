/*
 * Base for UI elements that feed a tooltip system while the pointer rests on them. Pointer enter
 * sets _entered, and Update then reports the mouse position every frame. Exit, disable or focus
 * loss untrack the tooltip and clear the flag, and a click cancels it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class HoverTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	public abstract string Text { get; }

	public Action<string> OnTextChanged { get; set; } = null!;
	
	protected bool _entered;

	public bool HasLink => Text.Contains("</link>");
	
	private ITooltipSystemView? _tooltipSystemView;
	public ITooltipSystemView? TooltipSystemView
	{
		get
		{
			// TryResolve may yield null, so resolution is tried again on each access until a view
			// is found.
			if (_tooltipSystemView == null)
			{
				_tooltipSystemView = Injector.TryResolve<ITooltipSystemView>();
			}
			return _tooltipSystemView;
		}
	}

	protected virtual void OnDisable()
	{
		if (_entered)
		{
			TooltipSystemView?.UntrackTooltip(this);
		}

		_entered = false;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		TooltipSystemView?.CancelTooltip();
		_entered = false;
	}

	public virtual void OnPointerEnter(PointerEventData eventData)
	{
		_entered = true;
	}

	protected virtual void OnApplicationFocus(bool hasFocus)
	{
		if (!hasFocus && _entered)
		{
			TooltipSystemView?.UntrackTooltip(this);
			_entered = false;
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (_entered)
		{
			TooltipSystemView?.UntrackTooltip(this);
		}

		_entered = false;
	}

	protected void Update()
	{
		if (_entered)
		{
			TooltipSystemView?.TrackTooltip(this, Input.mousePosition);
		}
	}
} 
