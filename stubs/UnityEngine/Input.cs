// Stand-in for the Unity engine: Input, fed by the start program's typed commands (or by tests).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }
    public enum IMECompositionMode { Auto, On, Off }
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress, NintendoNetworkAccount, Social, Search, DecimalPad, OneTimeCode }
    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }
        public static bool isSupported => false;
        public static bool visible => false;
        public static bool hideInput { get; set; }
        public string text { get; set; } = "";
        public bool active { get; set; }
        public Status status => Status.Done;
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0) => new TouchScreenKeyboard { text = text };
    }
    public sealed class Event
    {
        public static Event current { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;
        public bool command => (modifiers & EventModifiers.Command) != 0;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag || type == EventType.MouseMove;
        public void Use() => type = EventType.Used;
        /// <summary>
        /// PopEvent never fills outEvent and always returns false, unlike Unity, which copies the
        /// next queued event into it and returns true while events remain.
        /// </summary>
        public static bool PopEvent(Event outEvent) => false;
        /// <summary>
        /// The whole string goes to Input.KeyFromName, so a modifier prefix such as "^" or "#",
        /// which Unity reads into modifiers, makes this throw, and modifiers stays None.
        /// </summary>
        public static Event KeyboardEvent(string key) => new Event { type = EventType.KeyDown, keyCode = Input.KeyFromName(key) };
    }
    [System.Flags] public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, DragExited = 15, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21 }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
        public float radiusVariance { get; set; }
        public float altitudeAngle { get; set; }
        public float azimuthAngle { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_ReleaseNext = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static readonly List<Touch> s_Touches = new List<Touch>();
        static Vector3 s_MousePosition;
        static Vector2 s_MouseDelta;
        static Vector2 s_Scroll;
        static string s_InputString = "";

        public static Vector3 mousePosition => s_MousePosition;
        public static Vector2 mouseScrollDelta => s_Scroll;
        public static bool mousePresent => true;
        public static string inputString => s_InputString;
        public static bool anyKey => s_Held.Count > 0;
        public static bool anyKeyDown => s_Down.Count > 0;
        public static int touchCount => s_Touches.Count;
        public static Touch[] touches => s_Touches.ToArray();
        public static bool touchSupported => false;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool touchPressureSupported => false;
        public static bool stylusTouchSupported => false;
        public static string compositionString => "";
        public static Vector2 compositionCursorPos { get; set; }
        public static IMECompositionMode imeCompositionMode { get; set; }
        public static bool imeIsSelected => false;
        public static Vector3 acceleration => Vector3.zero;
        public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;
        public static Touch GetTouch(int index) => s_Touches[index];
        public static string[] GetJoystickNames() => new string[0];

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// GetAxis gives the same unsmoothed value as GetAxisRaw, jumping straight to -1, 0 or 1,
        /// unlike Unity, which eases keyboard axes over frames; a name with no case below gives 0,
        /// where Unity throws ArgumentException for an axis not set up.
        /// </summary>
        public static float GetAxis(string axisName) => AxisValue(axisName);
        public static float GetAxisRaw(string axisName) => AxisValue(axisName);
        public static bool GetButton(string buttonName) => ButtonKeys(buttonName).Any(GetKey);
        public static bool GetButtonDown(string buttonName) => ButtonKeys(buttonName).Any(GetKeyDown);
        public static bool GetButtonUp(string buttonName) => ButtonKeys(buttonName).Any(GetKeyUp);
        public static void ResetInputAxes() { s_Axes.Clear(); s_Held.Clear(); }

        static float AxisValue(string axis)
        {
            if (s_Axes.TryGetValue(axis, out var v)) return v;
            switch (axis)
            {
                case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
                case "Mouse ScrollWheel": return s_Scroll.y * 0.1f;
                case "Mouse X": return s_MouseDelta.x * 0.1f;
                case "Mouse Y": return s_MouseDelta.y * 0.1f;
                default: return 0f;
            }
        }
        /// <summary>
        /// A button name not listed here gives no keys, so GetButton and its Down and Up forms
        /// return false, where Unity throws ArgumentException for a button not set up.
        /// </summary>
        static IEnumerable<KeyCode> ButtonKeys(string name) => name switch
        {
            "Fire1" => new[] { KeyCode.LeftControl, KeyCode.Mouse0 },
            "Fire2" => new[] { KeyCode.LeftAlt, KeyCode.Mouse1 },
            "Fire3" => new[] { KeyCode.LeftShift, KeyCode.Mouse2 },
            "Jump" => new[] { KeyCode.Space },
            "Submit" => new[] { KeyCode.Return, KeyCode.KeypadEnter },
            "Cancel" => new[] { KeyCode.Escape },
            _ => new KeyCode[0],
        };

        /// <summary>Stand-in only: the KeyCode for a key name as Unity writes them ("a", "left shift", "escape", "F1", "Return").</summary>
        public static KeyCode KeyFromName(string name)
        {
            var n = name.Trim();
            if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
            if (Enum.TryParse<KeyCode>(n, true, out var k)) return k;
            switch (n.ToLowerInvariant())
            {
                case "left shift": return KeyCode.LeftShift; case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl; case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt; case "right alt": return KeyCode.RightAlt;
                case "left cmd": return KeyCode.LeftCommand; case "right cmd": return KeyCode.RightCommand;
                case "enter": return KeyCode.Return; case "esc": return KeyCode.Escape; case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow; case "left": return KeyCode.LeftArrow; case "right": return KeyCode.RightArrow;
                case "page up": return KeyCode.PageUp; case "page down": return KeyCode.PageDown; case "space": return KeyCode.Space;
                case "ctrl": return KeyCode.LeftControl; case "shift": return KeyCode.LeftShift; case "alt": return KeyCode.LeftAlt;
            }
            throw new ArgumentException($"Input Key named: {name} is unknown");
        }

        // ---- fed by the start (stand-in only) ----
        /// <summary>Stand-in only: the key goes down this frame and stays held until <see cref="ReleaseKey"/>.</summary>
        public static void PressKey(KeyCode key) { if (s_Held.Add(key)) s_Down.Add(key); AppendChar(key); }
        /// <summary>Stand-in only: the key goes up this frame.</summary>
        public static void ReleaseKey(KeyCode key) { if (s_Held.Remove(key)) s_Up.Add(key); }
        /// <summary>Stand-in only: the key goes down this frame and up the next.</summary>
        public static void TapKey(KeyCode key) { PressKey(key); s_ReleaseNext.Add(key); }
        public static void SetMousePosition(Vector3 position) { s_MouseDelta += (Vector2)(position - s_MousePosition); s_MousePosition = position; }
        public static void SetScroll(Vector2 delta) => s_Scroll = delta;
        public static void SetAxis(string axis, float value) => s_Axes[axis] = value;
        public static void SetInputString(string s) => s_InputString = s ?? "";
        public static void SetTouches(IEnumerable<Touch> touches) { s_Touches.Clear(); s_Touches.AddRange(touches); }

        static void AppendChar(KeyCode key)
        {
            int k = (int)key;
            bool shift = s_Held.Contains(KeyCode.LeftShift) || s_Held.Contains(KeyCode.RightShift);
            // Only letters follow shift: any other printable key adds its KeyCode's own character,
            // so shift with 1 adds "1", where Unity adds the character the keyboard layout types.
            if (key >= KeyCode.A && key <= KeyCode.Z) s_InputString += shift ? char.ToUpperInvariant((char)k) : (char)k;
            else if (k >= 32 && k < 127) s_InputString += (char)k;
            else if (key == KeyCode.Return || key == KeyCode.KeypadEnter) s_InputString += "\n";
            else if (key == KeyCode.Backspace) s_InputString += "\b";
        }

        /// <summary>Called by the frame loop when a frame ends.</summary>
        internal static void EndFrame()
        {
            s_Down.Clear(); s_Up.Clear();
            foreach (var k in s_ReleaseNext) ReleaseKey(k);
            s_ReleaseNext.Clear();
            s_Scroll = Vector2.zero;
            s_MouseDelta = Vector2.zero;
            s_InputString = "";
        }
    }
}
