using UnityEngine;

/// <summary>
/// Follows the hovered tooltip and shows it in the user input panel once the pointer has rested
/// on it for ShowDelay seconds; leaving or clicking the element hides it again. The panel is bound
/// in the project scene only; the project menu binds this view without one.
/// </summary>
public class TooltipSystemView : MonoBehaviour, ITooltipSystemView
{
	[InjectOptional]
	public readonly ITooltipUserInputPanel Panel;

	public float ShowDelay = 0.5f;

	private HoverTooltip _tracked;
	private float _trackedSince;
	private Vector2 _mousePos;
	private bool _shown;

	public void TrackTooltip(HoverTooltip hoverTooltip, Vector2 mousePos)
	{
		if (hoverTooltip != _tracked)
		{
			_tracked = hoverTooltip;
			_trackedSince = Time.unscaledTime;
			_shown = false;
		}

		_mousePos = mousePos;
		// Elements without text show nothing.
		if (!_shown && Time.unscaledTime - _trackedSince >= ShowDelay && !string.IsNullOrEmpty(hoverTooltip.Text))
		{
			_shown = true;
			Panel?.Show(hoverTooltip, mousePos);
		}
	}

	/// <summary>
	/// A panel the user is editing stays open after the pointer leaves.
	/// </summary>
	public void UntrackTooltip(HoverTooltip hoverTooltip)
	{
		if (hoverTooltip != _tracked)
			return;

		_tracked = null;
		if (_shown && Panel?.Editing != true)
			Panel?.Hide();
		_shown = false;
	}

	public void CancelTooltip()
	{
		_tracked = null;
		_shown = false;
		Panel?.Hide();
	}

	/// <summary>
	/// Shows the tracked tooltip's current text again, e.g. after a new version arrived.
	/// </summary>
	public void RefreshTooltipPanel()
	{
		if (_shown && _tracked != null)
			Panel?.Show(_tracked, _mousePos);
	}
}
