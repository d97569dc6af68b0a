/*
 * Drives a floating numeric entry box that follows the mouse and captures typed distances while a
 * tool is active. Key events arrive through the key-input manager: a digit or period focuses the
 * field and seeds its text, and Tab focuses it with all text selected. Submit passes Value to the
 * callback given to Activate. Enter, Escape, Backspace and Delete releases are consumed only when
 * the field itself just submitted or cancelled, using the flags set in Submit and EndEdit. Outside
 * values arrive through SetMetresWithoutNotify and are shown whenever the user is not editing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Input = UnityEngine.Input;

public class ContextualInput : MonoBehaviour, IKeyInputHandler, IContextualInput
{
    [field: SerializeField]
    public LocalisationUnits.Units_InputField InputField { get; private set; }

    /// <summary>
    /// Handlers are registered in Start and removed in OnDestroy with the same priorities.
    /// </summary>
    [Inject]
    public readonly IKeyInputManager KeyInputManager;
    [Inject]
    public readonly IPointerManager PointerManager;

    public double Value { get; private set; }

    private RectTransform _parentRectTransform, _rectTransform;
    private Camera _camera;

    private bool _hasFocus;
    private bool _inputDirty;
    /// <summary>
    /// Set when the field just submitted or cancelled, so the matching key release is consumed once
    /// and does not reach lower-priority handlers.
    /// </summary>
    private bool _useCancelKeyEvent;
    private bool _useSubmitKeyEvent;
    /// <summary>
    /// The last value pushed from outside; Clear and Focus show it in the field.
    /// </summary>
    private double _displayMetres;

    protected virtual void Start()
    {
        KeyInputManager.AddHandler(this);
        PointerManager.AddHandler(PointerPriority.CoordInput, this);

        InputField.onValueChanged.AddListener(OnInputTextChanged);
        InputField.onEndEdit.AddListener(EndEdit);
        InputField.onSubmit.AddListener(Submit);
        InputField.Input.restoreOriginalTextOnEscape = false;

        _rectTransform = GetComponent<RectTransform>();
        _parentRectTransform = _rectTransform.parent.GetComponent<RectTransform>();
        _camera = GetComponentInParent<Canvas>().rootCanvas.worldCamera;

        // Starts hidden until Activate is called.
        Deactivate();
    }

    protected virtual void LateUpdate()
    {
        // Places the box at the mouse in parent-local space, flipping it left or down when it
        // would overflow the right or top edge. Example: max.x 500, width 100, mouse x 450 gives
        // 550 > 500, so x becomes 350 and max.x 400.
        var mousePosition = SceneViewArea.ScreenToSceneViewPosition(Input.mousePosition);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRectTransform, mousePosition, _camera, out mousePosition);

        var rect = _rectTransform.rect;
        var min = _parentRectTransform.rect.min;
        var max = _parentRectTransform.rect.max;
        if (mousePosition.x + rect.width > max.x)
        {
            mousePosition.x -= rect.width;
            max.x -= rect.width;
        }
        if (mousePosition.y + rect.height > max.y)
        {
            mousePosition.y -= rect.height;
            max.y -= rect.height;
        }

        mousePosition.x = Mathf.Clamp(mousePosition.x, min.x, max.x);
        mousePosition.y = Mathf.Clamp(mousePosition.y, min.y, max.y);
        _rectTransform.localPosition = mousePosition;
    }

    protected virtual void OnDestroy()
    {
        KeyInputManager.RemoveHandler(this);
        PointerManager.RemoveHandler(PointerPriority.CoordInput, this);
    }

    public void Activate(Action<double> onSubmit)
    {
        // A Unity destroyed-object check, so calls after destruction do nothing.
        if (this == null)
            return;
        gameObject.SetActive(true);
        OnSubmit = onSubmit;
        _hasFocus = false;
        _inputDirty = false;
        _useCancelKeyEvent = false;
        _useSubmitKeyEvent = false;
    }

    private event Action<double> OnSubmit;

    public void SetMetresWithoutNotify(double metres)
    {
        // Ignored while the user has typed unsubmitted text or the box is hidden; while focused
        // the value is stored but the text is left alone.
        if (_inputDirty || !gameObject.activeSelf)
            return;

        _displayMetres = metres;
        if (!_hasFocus)
            InputField.SetMetresWithoutNotify(_displayMetres);
    }

    public void Deactivate()
    {
        if (this == null)
            return;
        gameObject.SetActive(false);
        OnSubmit = null;
        Clear();
    }

    public void Clear()
    {
        _inputDirty = false;
        _useCancelKeyEvent = false;
        InputField.SetMetresWithoutNotify(_displayMetres);
        // NaN marks "no value", which HasValue reports.
        Value = double.NaN;
    }

    private void OnInputTextChanged(double value)
    {
        _inputDirty = true;
        _useCancelKeyEvent = false;
        Value = value;
    }

    private void EndEdit(double a)
    {
        // A cancelled edit reverts the text and arms the cancel flag; any other end of edit
        // unfocuses without clearing the selection.
        if (InputField.Input.wasCanceled)
        {
            Clear();
            _useCancelKeyEvent = true;
            UnFocus(true);
            return;
        }
        UnFocus(false);
    }

    private void Submit(double a)
    {
        _useSubmitKeyEvent = true;
        // Value is NaN here if nothing was typed since the last Clear.
        OnSubmit?.Invoke(Value);
        UnFocus(true);
    }

    private void Focus(bool selectAll)
    {
        _hasFocus = true;
        InputField.SetMetresWithoutNotify(_displayMetres);
        InputField.Input.onFocusSelectAll = selectAll;
        InputField.Input.Select();
    }

    private void UnFocus(bool deselect)
    {
        _hasFocus = false;
        _inputDirty = false;
        var baseEventData = new BaseEventData(EventSystem.current);
        InputField.Input.DeactivateInputField(true);
        InputField.Input.OnDeselect(baseEventData);
        if (deselect)
            EventSystem.current.SetSelectedGameObject(null, baseEventData);
    }

    KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.CoordinatePanel;
    KeyCode[] IKeyInputHandler.KeysHandled { get; } = new KeyCode[]
    {
        KeyCode.Keypad0,
        KeyCode.Keypad1,
        KeyCode.Keypad2,
        KeyCode.Keypad3,
        KeyCode.Keypad4,
        KeyCode.Keypad5,
        KeyCode.Keypad6,
        KeyCode.Keypad7,
        KeyCode.Keypad8,
        KeyCode.Keypad9,
        KeyCode.KeypadPeriod,
        KeyCode.Period,
        KeyCode.Alpha0,
        KeyCode.Alpha1,
        KeyCode.Alpha2,
        KeyCode.Alpha3,
        KeyCode.Alpha4,
        KeyCode.Alpha5,
        KeyCode.Alpha6,
        KeyCode.Alpha7,
        KeyCode.Alpha8,
        KeyCode.Alpha9,
        KeyCode.Return,
        KeyCode.KeypadEnter,
        KeyCode.Backspace,
        KeyCode.Delete,
        KeyCode.Escape,
        KeyCode.Tab
    };

    void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
    {
        // Only key releases are handled, and only while the box is visible.
        if (keyEvent.Phase != KeyInputPhase.Release || !gameObject.activeSelf) return;

        switch (keyEvent.Key)
        {
            case KeyCode.KeypadEnter:
            case KeyCode.Return:
                if (_useSubmitKeyEvent)
                {
                    _useSubmitKeyEvent = false;
                    keyEvent.Use();
                }
                return;
            case KeyCode.Escape:
            case KeyCode.Backspace:
            case KeyCode.Delete:
                if (_useCancelKeyEvent)
                {
                    _useCancelKeyEvent = false;
                    keyEvent.Use();
                }
                return;
            case KeyCode.Tab:
                TryFocus(keyEvent, true);
                return;
        }

        // The first digit or period typed while unfocused replaces the field text, so typing
        // starts a fresh entry without clicking the field.
        if (KeyToDisplayString(keyEvent.Key) is { } input && TryFocus(keyEvent, false))
        {
            InputField.Input.text = input;
            InputField.Input.MoveTextEnd(false);
        }
    }

    private bool TryFocus(KeyInputEvent keyEvent, bool selectAll)
    {
        if (!gameObject.activeSelf || _hasFocus)
            return false;

        keyEvent.Use();
        // Deselecting first lets Select reactivate the field even if it was already selected.
        UnFocus(true);
        Focus(selectAll);
        return true;
    }

    private static string KeyToDisplayString(KeyCode key)
    {
        if (key == KeyCode.Period || key == KeyCode.KeypadPeriod) return ".";
        // Unity's KeyCode values put Alpha0 at 48 and Keypad0 at 256, so Alpha7 (55) gives "7" and
        // Keypad3 (259) gives "3".
        if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return ((int)key - 48).ToString();
        if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return ((int)key - 256).ToString();
        return null;
    }
}
