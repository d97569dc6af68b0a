/*
 * Routes Unity pointer events and emulated touches to handlers kept in three priority-sorted
 * lists, and lets the first handler that marks an event used claim that pointer. A press comes in
 * through OnPointerDown, or for touches polled in OnUpdate through OnTouchDown. Both register the
 * pointer in IdToPointerDown before HandlePointerDown offers it to down handlers from the highest
 * index downward. Later drag and up events go only to the claiming handler, or walk the lists
 * again when there is none. UsePointer marks a pointer for the current frame so that the next
 * down, drag or up check drops it, and the define turns on the Conditional logging helpers.
 */
#define LOG_POINTER_HANDLERS

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerManager : IPointerManager,
    IPointerDownHandler,
    IPointerUpHandler,
    IDragHandler,
    IPointerEnterHandler,
    IPointerExitHandler
{
    /// <summary>
    /// Handlers sit sorted ascending by PointerPriority, and dispatch loops run from the last
    /// index, so the highest priority goes first and, among equal priorities, the one added most
    /// recently.
    /// </summary>
    public class HandlerList<T> : SortedListWithDuplicates<PointerPriority, T> { }

    /// <summary>
    /// Touch pointers are added here on touch down and removed when released, while a mouse enter
    /// replaces the whole list with its one pointer.
    /// </summary>
    public readonly List<PointerEventData> PointersHovering = new();
    public bool HasNoPointersHovering => PointersHovering.Count == 0;

    public readonly HandlerList<IPointerDownHandler> DownHandlers = new();
    public readonly HandlerList<IPointerUpHandler> UpHandlers = new();
    public readonly HandlerList<IDragHandler> DragHandlers = new();

    /// <summary>
    /// Maps a pointer to the handler that used its down or drag event, or took it through TryClaim;
    /// while an entry exists, later drag and up events go only to that handler.
    /// </summary>
    private readonly Dictionary<PointerEventData, object> ClaimedPointerToHandler = new();
    /// <summary>
    /// Pointer to the frame of its last UsePointer call; IsUsed removes the entry when it reads it.
    /// </summary>
    private readonly Dictionary<PointerEventData, int> UsedPointers = new();
    /// <summary>
    /// Pointer id to the frame it went down, read by OnDrag to spot the first drag after the press.
    /// </summary>
    private readonly Dictionary<int, int> PointerToDownFrame = new();
    /// <summary>
    /// Pointers currently down, keyed by id; touch pointers use TouchFingerId ids.
    /// </summary>
    public Dictionary<int, PointerEventData> IdToPointerDown { get; } = new();
    /// <summary>
    /// Released touch pointers kept for reuse; OnTouchDown takes them from the end.
    /// </summary>
    private readonly List<PointerEventData> TouchPointerPool = new();


    #region Handlers

    /// <summary>
    /// A handler goes into every list whose interface it implements, so one object can sit in up to
    /// three lists under the same priority.
    /// </summary>
    public void AddHandler(PointerPriority priority, object handler)
    {
        if (handler is IPointerDownHandler down)
        {
            DownHandlers.Add(priority, down);
        }
        if (handler is IPointerUpHandler up)
        {
            UpHandlers.Add(priority, up);
        }
        if (handler is IDragHandler drag)
        {
            DragHandlers.Add(priority, drag);
        }
    }

    /// <summary>
    /// Needs the same priority given to AddHandler, because Remove looks up the key and value pair;
    /// with duplicates the most recently added pair goes.
    /// </summary>
    public void RemoveHandler(PointerPriority priority, object handler)
    {
        if (handler is IPointerDownHandler down)
        {
            DownHandlers.Remove(priority, down);
        }
        if (handler is IPointerUpHandler up)
        {
            UpHandlers.Remove(priority, up);
        }
        if (handler is IDragHandler drag)
        {
            DragHandlers.Remove(priority, drag);
        }
    }

    #endregion

    #region Mouse Events

    public void OnPointerDown(PointerEventData pointer)
    {
        // Ignore mouse events while we have active touches
        if (Input.touchCount > 0) return;

        // A second down for an id already held is dropped, so the pointer keeps its first
        // registration and claim.
        if (IdToPointerDown.ContainsKey(pointer.pointerId)) return;
        if (IsUsed(pointer)) return;

        HandlePointerDown(pointer);
    }

    private void HandlePointerDown(PointerEventData pointer)
    {
        // Registering before dispatch lets handlers find the pointer through GetPointer while they
        // run.
        IdToPointerDown.Add(pointer.pointerId, pointer);
        PointerToDownFrame[pointer.pointerId] = Time.frameCount;
        // Reset clears the used flag left from earlier dispatch, so only this round's handlers can
        // stop propagation.
        pointer.Reset();

        // Client code can mark the input as used via UsePointer
        for (int i = DownHandlers.Count - 1; i >= 0; i--)
        {
            IPointerDownHandler listener = DownHandlers.GetValue(i);
            try
            {
                listener.OnPointerDown(pointer);
            }
            catch (System.Exception exception)
            {
                // An exception is logged and the loop moves on, so it does not keep the event from
                // lower-priority handlers.
                Debug.LogException(exception);
            }

            // If the input is used, stop propagating it to lower priority listeners
            if (pointer.used)
            {
                // The claim sends this pointer's later drag and up events straight to this
                // listener.
                ClaimedPointerToHandler[pointer] = listener;
                return;
            }
        }
    }

    // As a simplification on the IPointerManager implementation, mouse input occurs normally while one
    // or more fingers are touching the screen. Touches will produce mouse button presses in the mouse position
    public void OnUpdate()
    {
        int touchCount = Input.touchCount;
        
        // Optimization, no pointers to update events for 
        if (touchCount == 0 && IdToPointerDown.Count == 0) return;
        
        // For each new/active touch
        for (int touchIndex = 0; touchIndex < touchCount; touchIndex++)
        {
            Touch touch = Input.GetTouch(touchIndex);
            
            // If it is associated with a downed pointer
            if (IdToPointerDown.TryGetValue(TouchFingerId(touch), out PointerEventData pointer))
            {
                // Touch data is copied in before the phase switch, so OnDrag and OnPointerUp see
                // the current position and delta; Stationary touches only get this update.
                ApplyTouchToPointer(touch, pointer);
                switch (touch.phase)
                {
                    // Simulate mouse drags while a touch moves
                    case TouchPhase.Moved:
                        if (pointer.dragging)
                        {
                            OnDrag(pointer);
                        }
                        break;

                    // Cleanup and simulate mouse up on touch begin/end/cancel
                    case TouchPhase.Began:
                    case TouchPhase.Canceled:
                    case TouchPhase.Ended:
                        // A Began for a finger whose pointer is still down releases that earlier
                        // press before the new down below, and the pooled pointer may be reused at
                        // once by OnTouchDown.
                        OnPointerUp(pointer);
                        // dragging is cleared so a pooled pointer starts below the drag threshold
                        // again.
                        pointer.dragging = false;
                        pointer.Reset();
                        TouchPointerPool.Add(pointer);
                        PointersHovering.Remove(pointer);
                        break;
                }
            }

            // Simulate mouse down on begin touch (ignore screen borders)
            if (touch.phase == TouchPhase.Began)
            {
                OnTouchDown(touch);
            }
        }
    }

    private static int TouchFingerId(Touch touch)
    {
        // Offsets finger ids by 9000 so touch pointers get their own id range in the down maps;
        // finger 0 becomes 9000.
        return touch.fingerId + 9000;
    }

    private static void ApplyTouchToPointer(Touch touch, PointerEventData pointer)
    {
        pointer.pointerId = TouchFingerId(touch);
        pointer.position = touch.position;
        pointer.delta = touch.deltaPosition;
        pointer.pressure = touch.pressure;
        pointer.radius = new(touch.radius, touch.radius);
        pointer.radiusVariance = new(touch.radiusVariance, touch.radiusVariance);
        pointer.button = IPointerManager.TouchPointerButton;

        // Set the dragging flag by checking the touch delta from the start
        if (!pointer.dragging)
        {
            // The threshold is a tenth of the scaled DPI in pixels: at 320 dpi and multiplier 1 it
            // is 32 px, compared as squared lengths (1024) to skip a square root. A DPI of 0 gives
            // a threshold of 0, so any touch counts as dragging, and the flag stays set until
            // release.
            double screenMovementThreshold = Screen.dpi * ScreenDPIMultiplier * 0.1;
            Vector2 delta = pointer.position - pointer.pressPosition;
            if (delta.sqrMagnitude >= screenMovementThreshold * screenMovementThreshold)
            {
                pointer.dragging = true;
            }
        }
    }

    /// <summary>
    /// Set at runtime, default value set to account for Windows (standalone) currently not having access to
    /// mobile device screen DPI
    /// </summary>
    public static float ScreenDPIMultiplier { get; set; } = 1;

    /// <summary>
    /// Turns a began touch into a down pointer, reusing the most recently pooled one when there is
    /// one; touches outside the main camera's pixel rect, or with no main camera, are ignored.
    /// </summary>
    private void OnTouchDown(Touch touch)
    {
        // Try to emulate screen bounds...
        if (!Camera.main || !Camera.main.pixelRect.Contains(touch.position)) return;

        PointerEventData pointer;
        if (TouchPointerPool.Count == 0)
        {
            pointer = new(EventSystem.current);
        }
        else
        {
            pointer = TouchPointerPool[^1];
            TouchPointerPool.RemoveAt(TouchPointerPool.Count - 1);
        }

        // pressPosition is set before ApplyTouchToPointer so the drag test starts from zero
        // offset.
        pointer.pressPosition = touch.position;
        ApplyTouchToPointer(touch, pointer);

        PointersHovering.Add(pointer);
        HandlePointerDown(pointer);
    }

    /// <summary>
    /// IsUsed removes the pointer's used mark here, whether or not the mark is from this frame.
    /// </summary>
    public void OnPointerUp(PointerEventData pointer)
    {
        // A pointer marked used this frame is released without reaching the handlers.
        bool used = IsUsed(pointer);

        // The down frame is dropped even when the release is skipped below.
        PointerToDownFrame.Remove(pointer.pointerId);

        // Releasing a pointer that is not down, or used, only drops any claim left on it.
        if (!IdToPointerDown.Remove(pointer.pointerId) || used)
        {
            ClaimedPointerToHandler.Remove(pointer);
            return;
        }

        // Reset clears used so an up handler can stop the loop below.
        pointer.Reset();

        // A claimed pointer's up goes only to its claimer and ends the claim; a claimer without
        // IPointerUpHandler gets nothing, and no other handler is asked.
        if (ClaimedPointerToHandler.TryGetValue(pointer, out object handler))
        {
            ClaimedPointerToHandler.Remove(pointer);

            if (handler is IPointerUpHandler listener)
                try
                {
                    listener.OnPointerUp(pointer);
                }
                catch (System.Exception exception)
                {
                    Debug.LogException(exception);
                }
            return;
        }

        // Client code can mark the input as used via UsePointer
        for (int i = UpHandlers.Count - 1; i >= 0; i--)
        {
            // Unclaimed releases walk UpHandlers from highest priority, and using the pointer
            // stops the walk without setting a claim.
            IPointerUpHandler listener = UpHandlers.GetValue(i);
            try
            {
                listener.OnPointerUp(pointer);
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }

            // If the input is used, stop propagating it to lower priority listeners
            if (pointer.used) break;
        }
    }

    /// <summary>
    /// Only pointers in IdToPointerDown that are not used this frame are delivered.
    /// </summary>
    public void OnDrag(PointerEventData pointer)
    {
        // Ignore pointers that are not down
        if (!IdToPointerDown.ContainsKey(pointer.pointerId)) return;
        if (IsUsed(pointer)) return;

        // If this pointer started downing this fram, reset delta to avoid jump to first drag position; workaround
        // for Unity bug related to ScreenPointToRay bad results on mobile
        if (PointerToDownFrame.TryGetValue(pointer.pointerId, out int downFrame) && downFrame + 1 == Time.frameCount)
        {
            // Example: a down at frame 100 and a drag at frame 101 set delta to the full offset
            // from pressPosition.
            pointer.delta = pointer.position - pointer.pressPosition;
        }
        // Reset clears used so this round's handlers decide propagation.
        pointer.Reset();

        // Continue with the handler that claimed the pointer down event
        if (ClaimedPointerToHandler.TryGetValue(pointer, out object handler))
        {
            // A claimer that is not an IDragHandler swallows the drag.
            if (handler is IDragHandler listener)
                try
                {
                    listener.OnDrag(pointer);
                }
                catch (System.Exception exception)
                {
                    Debug.LogException(exception);
                }
            return;
        }

        // With no claim, the first drag handler that uses the pointer claims it, so its up event
        // later goes to it alone.
        for (int i = DragHandlers.Count - 1; i >= 0; i--)
        {
            IDragHandler listener = DragHandlers.GetValue(i);
            try
            {
                listener.OnDrag(pointer);
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }

            if (pointer.used)
            {
                ClaimedPointerToHandler[pointer] = listener;
                return;
            }
        }
    }

    /// <summary>
    /// Releases every held pointer through OnPointerUp so handlers receive their up events; used
    /// marks are cleared first so that none of these releases is skipped as used.
    /// </summary>
    public void ClearPointers()
    {
        PointersHovering.Clear();
        UsedPointers.Clear();

        PooledList<PointerEventData> pointers = PooledList<PointerEventData>.Acquire(0);
        // The values are copied first because OnPointerUp removes entries from IdToPointerDown
        // during the loop.
        pointers.AddRange(IdToPointerDown.Values);
        for (int i = pointers.Count - 1; i >= 0; i--)
        {
            OnPointerUp(pointers[i]);
        }

        PointerToDownFrame.Clear();
    }

    /// <summary>
    /// A mouse enter leaves only the entering pointer in the hover list and drops any touch
    /// pointers there.
    /// </summary>
    public void OnPointerEnter(PointerEventData pointer)
    {
        PointersHovering.Clear();
        PointersHovering.Add(pointer);
    }

    public void OnPointerExit(PointerEventData pointer)
    {
        PointersHovering.Remove(pointer);
    }

    /// <summary>
    /// Claims compare handlers by reference.
    /// </summary>
    public bool HasClaimed(object owner) => ClaimedPointerToHandler.ContainsValue(owner);

    public bool IsClaimed(PointerEventData pointer) => ClaimedPointerToHandler.ContainsKey(pointer);

    public bool IsClaimedByOther(PointerEventData pointer, object handler)
    {
        return ClaimedPointerToHandler.TryGetValue(pointer, out object claim) && claim != handler;
    }

    /// <summary>
    /// Succeeds when the pointer is unclaimed, taking it, or is already held by the same handler;
    /// fails when another handler holds it.
    /// </summary>
    public bool TryClaim(PointerEventData pointer, object handler)
    {
        if (ClaimedPointerToHandler.TryGetValue(pointer, out object claim)) return claim == handler;
        ClaimedPointerToHandler.Add(pointer, handler);
        return true;
    }

    /// <summary>
    /// Only the current claimer can release a claim.
    /// </summary>
    public bool TryUnclaim(PointerEventData pointer, object handler)
    {
        if (ClaimedPointerToHandler.TryGetValue(pointer, out object claim) && claim == handler)
        {
            ClaimedPointerToHandler.Remove(pointer);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The mark counts only during the frame in which it was set.
    /// </summary>
    public void UsePointer(PointerEventData pointer)
    {
        UsedPointers[pointer] = Time.frameCount;
    }

    private bool IsUsed(PointerEventData pointer)
    {
        // Example: UsePointer at frame 10 makes a check at frame 10 true, while a first check at
        // frame 11 returns false and still discards the mark.
        return UsedPointers.Remove(pointer, out int frame) && frame == Time.frameCount;
    }
    #endregion

    /// <summary>
    /// Returns null when no pointer with this id is down.
    /// </summary>
    public PointerEventData GetPointer(int id)
    {
        IdToPointerDown.TryGetValue(id, out PointerEventData pointer);
        return pointer;
    }

    /// <summary>
    /// Shared manager that PointerManagerView uses unless another one is assigned.
    /// </summary>
    public static readonly IPointerManager Instance = new PointerManager();

    /// <summary>
    /// Mouse axis values are scaled by 30.
    /// </summary>
    public Vector2 MouseDelta => new(Input.GetAxis("Mouse X") * 30, Input.GetAxis("Mouse Y") * 30);

    #region Debug

    /// <summary>
    /// Calls compile only where LOG_POINTER_HANDLERS is defined, as at the top of this file, and
    /// each message is followed by the full ToString dump.
    /// </summary>
    [System.Diagnostics.Conditional("LOG_POINTER_HANDLERS")]
    void Log(string message)
    {
        Debug.Log($"{message}\n{this}");
    }

    [System.Diagnostics.Conditional("LOG_POINTER_HANDLERS")]
    private void LogCall(string message, [CallerMemberName] string caller = null)
    {
        Debug.Log($"{nameof(PointerManager)}.{caller}({message})\n{this}");
    }
    /// <summary>
    /// Multi-line dump of the hover list, the down pointers, the handler lists and the claim map,
    /// used by the logging helpers.
    /// </summary>
    public override string ToString()
    {
        StringBuilder text = new StringBuilder();
        text.Append(GetType().FullName);
        text.Append(':');

        InputExtensions.AppendContents(text.Append("\n - PointersHovering: "), PointersHovering,
            "\n     - ", false, pointer => PointerToString((PointerEventData)pointer));
        InputExtensions.AppendContents(text.Append("\n - IdToPointerDown: "), IdToPointerDown,
            "\n     - ", false, item => { KeyValuePair<int, PointerEventData> x = (KeyValuePair<int, PointerEventData>)item; return $"{x.Key}:{PointerToString(x.Value)}"; });
        InputExtensions.AppendContents(text.Append("\n - DownHandlers: "), DownHandlers,
            "\n     - ", false);
        InputExtensions.AppendContents(text.Append("\n - UpHandlers: "), UpHandlers,
            "\n     - ", false);
        InputExtensions.AppendContents(text.Append("\n - DragHandlers: "), DragHandlers,
            "\n     - ", false);

        text.Append("\n - ClaimedPointerToHandler: ");
        AppendPointers(text, "\n     - ");

        return text.ToString();
    }

    public static string PointerToString(PointerEventData pointer)
    {
        // A missing pointer prints as the text null.
        if (pointer == null) return "null";

        return $"Pointer(ID={pointer.pointerId}, Pos={pointer.position})";
    }

    /// <summary>
    /// Appends one "id -&gt; handler" entry per claim, each preceded by the delimiter.
    /// </summary>
    public StringBuilder AppendPointers(StringBuilder text, string delimiter = "\n - ")
    {
        int count = 0;

        foreach (KeyValuePair<PointerEventData, object> pair in ClaimedPointerToHandler)
        {
            count++;
            text.Append(delimiter).Append(pair.Key.pointerId).Append(" -> ").Append(pair.Value);
        }

        return text;
    }
#endregion
}
