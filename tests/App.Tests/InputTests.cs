/*
 * Checks three input services using handlers that record what reaches them. PointerManager routes
 * a mouse press, drag and release to the handler that uses them, and turns touches into pointers.
 * KeyInputManager offers key events from the highest priority down. ModifierKeysInput reads the
 * modifier keys being held. The tests drive the simulated Input by pressing keys or setting
 * touches, then clear it so later tests start with nothing held.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class InputTests
{
    /// <summary>
    /// Records each call in Seen. When Claims is set, it uses the down and drag events; the up
    /// event is only recorded.
    /// </summary>
    class PointerHandler : IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public readonly List<string> Seen = new();
        public bool Claims;
        public void OnPointerDown(PointerEventData pointer) { Seen.Add("down " + pointer.pointerId); if (Claims) pointer.Use(); }
        public void OnDrag(PointerEventData pointer) { Seen.Add("drag"); if (Claims) pointer.Use(); }
        public void OnPointerUp(PointerEventData pointer) => Seen.Add("up");
    }

    [Fact]
    public void PointerManager_GivesPressDragAndReleaseToTheHighestHandlerThatClaims_AndTouchesBecomePointers()
    {
        var manager = new PointerManager();
        var camera = new PointerHandler();
        // Only the Draw-priority handler claims, and it gets all three events while the
        // Camera-priority handler gets none.
        var tool = new PointerHandler { Claims = true };
        manager.AddHandler(PointerPriority.Camera, camera);
        manager.AddHandler(PointerPriority.Draw, tool);
        var mouse = new PointerEventData(null) { pointerId = -1, position = new Vector2(10, 10) };

        manager.OnPointerDown(mouse);
        manager.OnDrag(mouse);
        manager.OnPointerUp(mouse);

        Assert.Equal(new[] { "down -1", "drag", "up" }, tool.Seen);
        Assert.Empty(camera.Seen);

        // A second press leaves pointer -1 held by the tool, so the camera is told another handler
        // owns it. ClearPointers drops that pointer before the touch pass.
        manager.OnPointerDown(mouse);
        Assert.True(manager.IsClaimedByOther(mouse, camera));
        manager.ClearPointers();

        var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        cameraObject.AddComponent<Camera>();
        // Finger 2 becomes pointer 9002, and its down reaches the claiming tool with button -1.
        // Finger 3 below becomes 9003 the same way.
        Input.SetTouches(new[] { new Touch { fingerId = 2, phase = TouchPhase.Began, position = new Vector2(50, 50) } });
        manager.OnUpdate();
        Input.SetTouches(new Touch[0]);
        Object.DestroyImmediate(cameraObject);

        Assert.Equal("down 9002", tool.Seen[^1]);
        Assert.Equal((PointerEventData.InputButton)(-1), manager.GetPointer(9002).button);
    }

    [Fact]
    public void PointerManager_HoversATouchWhileItIsDownAndNoneOnceItEnds()
    {
        var manager = new PointerManager();
        var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        cameraObject.AddComponent<Camera>();
        try
        {
            // While finger 3 is Began it is the only hovering pointer. On the next update, its
            // Ended phase leaves none hovering.
            Input.SetTouches(new[] { new Touch { fingerId = 3, phase = TouchPhase.Began, position = new Vector2(50, 50) } });
            manager.OnUpdate();
            Assert.Equal(new[] { manager.GetPointer(9003) }, manager.PointersHovering);

            Input.SetTouches(new[] { new Touch { fingerId = 3, phase = TouchPhase.Ended, position = new Vector2(50, 50) } });
            manager.OnUpdate();
            Assert.True(manager.HasNoPointersHovering);
        }
        finally
        {
            Input.SetTouches(new Touch[0]);
            Object.DestroyImmediate(cameraObject);
        }
    }

    /// <summary>
    /// Logs the name, phase and Control flag of each event for Delete, its only key, and uses the
    /// event when Uses is set.
    /// </summary>
    class KeyHandler : IKeyInputHandler
    {
        public readonly List<string> Log;
        public readonly string Name;
        public bool Uses;
        public KeyHandler(List<string> log, string name, KeyInputPriority priority) { Log = log; Name = name; KeyPriority = priority; }
        public KeyInputPriority KeyPriority { get; }
        public KeyCode[] KeysHandled { get; } = { KeyCode.Delete };
        public void OnKeyEvent(KeyInputEvent keyEvent)
        {
            Log.Add($"{Name} {keyEvent.Phase} {keyEvent.Control}");
            if (Uses) keyEvent.Use();
        }
    }

    [Fact]
    public void KeyInputManager_GivesKeyEventsInPriorityOrderUntilOneUsesThem()
    {
        var log = new List<string>();
        var manager = new KeyInputManager();
        // Handlers are added lowest first, yet the log runs Immediate, then Dialog. Dialog uses
        // the event, so Default is never asked. Control reads True because LeftControl is held.
        manager.AddHandler(new KeyHandler(log, "low", KeyInputPriority.Default));
        manager.AddHandler(new KeyHandler(log, "dialog", KeyInputPriority.Dialog) { Uses = true });
        manager.AddHandler(new KeyHandler(log, "console", KeyInputPriority.Immediate));

        Input.PressKey(KeyCode.LeftControl);
        Input.PressKey(KeyCode.Delete);
        manager.OnUpdate();
        Input.ReleaseKey(KeyCode.Delete);
        Input.ReleaseKey(KeyCode.LeftControl);
        HeadlessPlayer.Frame();

        Assert.Equal(new[] { "console Down True", "dialog Down True" }, log);
    }

    [Fact]
    public void ModifierKeysInput_ReadsTheHeldModifierKeys()
    {
        IModifierKeys modifiers = new ModifierKeysInput();
        // Right Shift and Left Alt give Alt|Shift. After both are released and a frame runs,
        // Current is None.
        Input.PressKey(KeyCode.RightShift);
        Input.PressKey(KeyCode.LeftAlt);

        Assert.Equal(ModifierKeys.Alt | ModifierKeys.Shift, modifiers.Current);
        Assert.False(modifiers.Control);

        Input.ReleaseKey(KeyCode.RightShift);
        Input.ReleaseKey(KeyCode.LeftAlt);
        HeadlessPlayer.Frame();
        Assert.Equal(ModifierKeys.None, modifiers.Current);
    }
}
