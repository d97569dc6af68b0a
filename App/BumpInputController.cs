/*
 * Nudges the gizmo's selected objects with the arrow keys while the gizmo is in Move mode.
 * Key-down events add unit steps to a pending vector. An update action registered with the
 * coroutine runner applies that vector once per frame, scaled by the Bump preference, and then
 * resets it. The constructor registers both hooks and Dispose removes them.
 */
using RuntimeGizmos;
using System;
using UnityEngine;

// Moves the target with the arrow keys.
public sealed class BumpInputController : IDisposable, IKeyInputHandler
{
    public readonly IPreferences Preferences;
    public readonly IKeyInputManager KeyInputManager;

    public readonly ICoroutineRunner Coroutines;
    public readonly ITransformGizmo TransformGizmo;

    public BumpInputController(IPreferences preferences, IKeyInputManager keyInputManager, ICoroutineRunner coroutines, ITransformGizmo transformGizmo)
    {
        Preferences = preferences;
        KeyInputManager = keyInputManager;
        Coroutines = coroutines;
        TransformGizmo = transformGizmo;
        KeyInputManager.AddHandler(this);
        Coroutines.AddUpdateAction(Update);
    }

    public void Dispose()
    {
        KeyInputManager.RemoveHandler(this);
        Coroutines.RemoveUpdateAction(Update);
    }

    KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.Dialog;
    KeyCode[] IKeyInputHandler.KeysHandled { get; } = new[] 
    {
        KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow
    };
    
    void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
    {
        // Without a selection, or outside Move mode, the event is left unused, so other handlers
        // can still take the arrow keys.
        if (!TransformGizmo.HasSelection || TransformGizmo.TransformType != TransformType.Move)
            return;
        if (keyEvent.Phase != KeyInputPhase.Down)
            return;

        switch (keyEvent.Key)
        {
            case KeyCode.UpArrow:
                _bumpVector += Vector2.up;
                keyEvent.Use();
                break;
            case KeyCode.DownArrow:
                _bumpVector += Vector2.down;
                keyEvent.Use();
                break;
            case KeyCode.LeftArrow:
                _bumpVector += Vector2.left;
                keyEvent.Use();
                break;
            case KeyCode.RightArrow:
                _bumpVector += Vector2.right;
                keyEvent.Use();
                break;
        }
    }

    private Vector2 _bumpVector;
    /// <summary>
    /// Presses within one frame add up: Up twice with Bump 0.5 moves by (0, 1), while Up plus Down
    /// cancels to zero and moves nothing.
    /// </summary>
    private void Update()
    {
        if (_bumpVector == Vector2.zero)
            return;

        TransformGizmo.TranslateObjects(Preferences.Bump.Value * _bumpVector);

        _bumpVector = Vector2.zero;
    }
}
