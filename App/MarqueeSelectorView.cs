/*
 * Draws a rubber-band rectangle over a canvas and passes the finished rectangle to the injected
 * marquee selector. Space key events only set a held flag. A left press while that flag is set
 * enables the box and records the start point. Each drag resizes the box around the start point,
 * and release reports SelectionRect and then disables the box. Escape, or a press and release
 * without dragging, cancels it. Enabled is the one property that shows, hides and resets the box
 * and restores its colours.
 */
using Zenject;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MarqueeSelectorView : MonoBehaviour, IKeyInputHandler, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
	[field: SerializeField] public RectTransform SelectionBox { get; private set; } = null!;
	[field: SerializeField] public Image[] MarqueeImages { get; private set; } = null!;

	[Inject] public readonly IMarqueeSelector MarqueeSelector = null!;
	[Inject] public readonly IKeyInputManager KeyInputManager = null!;
	[Inject] public readonly IPointerManager PointerManager = null!;

	private RectTransform _canvasRect = null!;
	/// <summary>
	/// Colours the marquee images had at Awake. They are re-applied on every enable because a
	/// release dims the images to half alpha.
	/// </summary>
	private Color[] _activeColors = null!;

	private Vector2 _initialClickPosition;

	private bool _isActivationkeyHeld = false;
	private bool _enabled = false;
	private bool Enabled
	{
		get => _enabled;
		set
		{
			// The early exit means only real transitions show, hide, reset or recolour the box.
			if (_enabled == value)
			{
				return;
			}

			_enabled = value;

			if (value)
			{
				for (var i = 0; i < MarqueeImages.Length; i++)
				{
					MarqueeImages[i].color = _activeColors[i];
				}
			}
			else
			{
				ResetSelectionBox();
			}
			SelectionBox.gameObject.SetActive(value);
		}
	}

	protected virtual void Awake()
	{
		_canvasRect = GetComponent<RectTransform>();

		_activeColors = new Color[MarqueeImages.Length];
		for (var i = 0; i < MarqueeImages.Length; i++)
		{
			_activeColors[i] = MarqueeImages[i].color;
		}

		SelectionBox.gameObject.SetActive(_enabled);
		KeyInputManager.AddHandler(this);
		// Both registrations are undone in OnDestroy with the same arguments.
		PointerManager.AddHandler(PointerPriority.ActionTool, this);
	}

	protected virtual void OnDestroy()
	{
		KeyInputManager.RemoveHandler(this);
		PointerManager.RemoveHandler(PointerPriority.ActionTool, this);
	}

	private void ResetSelectionBox()
	{
		_initialClickPosition = Vector2.zero;
		SelectionBox.anchoredPosition = Vector2.zero;
		SelectionBox.sizeDelta = Vector2.zero;
	}

	KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.Highest;

	KeyCode[] IKeyInputHandler.KeysHandled { get; } = { KeyCode.Escape, KeyCode.Space };

	void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
	{
		switch (keyEvent.Key)
		{
			case KeyCode.Space:
				switch (keyEvent.Phase)
				{
					// Space is only tracked as held here; the box itself starts on a left press
					// while it is held.
					case KeyInputPhase.Down: _isActivationkeyHeld = true; break;
					case KeyInputPhase.Up: _isActivationkeyHeld = false; break;
					default: return;
				}
				break;
			case KeyCode.Escape:
				if (!Enabled)
				{
					return;
				}
				Enabled = false;
				break;
			default: return;
		}
		// Reached only for Space down or up and for Escape while enabled, so every other key event
		// is left unused for other handlers.
		keyEvent.Use();
	}

	public void OnPointerDown(PointerEventData pointer)
	{
		if (!_isActivationkeyHeld || pointer.button != PointerEventData.InputButton.Left)
		{
			return;
		}
		Enabled = true;
		_initialClickPosition = GetLocalPosition(pointer);

		pointer.Use();
	}

	public void OnDrag(PointerEventData pointer)
	{
		if (!Enabled || pointer.button != PointerEventData.InputButton.Left)
		{
			return;
		}

		pointer.Use();

		var currentLocalPosition = GetLocalPosition(pointer);
		var delta = currentLocalPosition - _initialClickPosition;
		// The box is centred halfway along the drag and offset by half the canvas size. E.g. start
		// (100, 50), current (300, 150) and canvas 1920 by 1080 give delta (200, 100), position
		// (1160, 640) and size (200, 100). Abs keeps the size positive when dragging left or down.
		SelectionBox.anchoredPosition = _initialClickPosition + _canvasRect.sizeDelta / 2 + delta / 2;
		SelectionBox.sizeDelta = new Vector2(
			Mathf.Abs(delta.x),
			Mathf.Abs(delta.y)
		);
	}

	private Vector2 GetLocalPosition(PointerEventData pointer)
	{
		RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRect, pointer.position, pointer.pressEventCamera, out var currentLocalPosition);
		return currentLocalPosition;
	}

	public Rect SelectionRect
	{
		get
		{
			var rect = new Rect(SelectionBox.anchoredPosition, SelectionBox.sizeDelta);
			// Turns the stored centre into the minimum corner. With the OnDrag example this gives
			// the rect (1060, 590, 200, 100).
			rect.position -= rect.size / 2;
			return rect;
		}
	}

	public void OnPointerUp(PointerEventData pointer)
	{
		if (!Enabled || pointer.button != PointerEventData.InputButton.Left)
		{
			return;
		}

		// A click without dragging cancels and reports nothing.
		if (!pointer.dragging)
		{
			Enabled = false;
			return;
		}

		pointer.Use();
		for (var i = 0; i < MarqueeImages.Length; i++)
		{
			// Dims each image to half its captured alpha; the next enable restores the full
			// colours.
			var color = _activeColors[i]!;
			color.a *= 0.5f;
			MarqueeImages[i].color = color;
		}

		MarqueeSelector.OnRelease(SelectionRect);
		Enabled = false;
	}
}
