// Stand-in for the Unity engine: the EventSystem; it sends pointer, drag, scroll, select and submit events to
// the objects the start's (or a test's) input names, and cancel to the selected one when Escape goes down, through the
// handler interfaces scripts implement.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerMoveHandler : IEventSystemHandler { void OnPointerMove(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }
    public enum EventHandle { Unused, Used }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() { m_Used = false; }
        public virtual void Use() { m_Used = true; }
        public virtual bool used => m_Used;
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public BaseInputModule currentInputModule => m_EventSystem != null ? m_EventSystem.currentInputModule : null;
        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveDir = MoveDirection.None; }
    }

    public struct RaycastResult
    {
        GameObject m_GameObject;
        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
        public BaseRaycaster module;
        public float distance, index;
        public int depth, sortingLayer, sortingOrder, displayIndex;
        public Vector3 worldPosition, worldNormal;
        public Vector2 screenPosition;
        public bool isValid => module != null && gameObject != null;
        public void Clear() { this = default; }
        public override string ToString() => $"Name: {gameObject}";
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { eligibleForClick = false; pointerId = -1; }

        public GameObject pointerEnter { get; set; }
        GameObject m_PointerPress;
        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerClick { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int displayIndex { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public float pressure { get; set; } = 1f;
        public float tangentialPressure { get; set; }
        public float altitudeAngle { get; set; }
        public float azimuthAngle { get; set; }
        public float twist { get; set; }
        public Vector2 tilt { get; set; }
        public Vector2 radius { get; set; }
        public Vector2 radiusVariance { get; set; }
        public bool fullyExited { get; set; }
        public bool reentered { get; set; }
        public Camera enterEventCamera => pointerCurrentRaycast.module?.eventCamera;
        public Camera pressEventCamera => pointerPressRaycast.module?.eventCamera;
        public Vector3 worldPosition => pointerCurrentRaycast.worldPosition;
        public GameObject pointerPress
        {
            get => m_PointerPress;
            set { if (m_PointerPress == value) return; lastPress = m_PointerPress; m_PointerPress = value; }
        }
        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
        public override string ToString() => $"<b>Position</b>: {position}\n<b>delta</b>: {delta}\n<b>eligibleForClick</b>: {eligibleForClick}\n<b>pointerEnter</b>: {pointerEnter}\n<b>pointerPress</b>: {pointerPress}\n<b>pointerDrag</b>: {pointerDrag}\n<b>Use Drag Threshold</b>: {useDragThreshold}";
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static T ValidateEventData<T>(BaseEventData data) where T : class => data as T ?? throw new ArgumentException($"Invalid type: {data.GetType()} passed to event expecting {typeof(T)}");

        public static EventFunction<IPointerMoveHandler> pointerMoveHandler { get; } = (h, d) => h.OnPointerMove(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, d) => h.OnUpdateSelected(d);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

        static IEnumerable<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
            => go == null ? Enumerable.Empty<T>() : go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>();

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var list = Handlers<T>(target).ToList();
            foreach (var h in list)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return list.Count > 0;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Any();
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnBeforeTransformParentChanged() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        protected virtual void OnCanvasGroupChanged() { }
        protected virtual void OnCanvasHierarchyChanged() { }
        public bool IsDestroyed() => this == null;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
        /// <summary>
        /// Always this raycaster in this stub; Unity gives the top-most raycaster among this one's
        /// parents.
        /// </summary>
        public BaseRaycaster rootRaycaster => this;
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    public class PhysicsRaycaster : BaseRaycaster
    {
        public override Camera eventCamera => GetComponent<Camera>() ?? Camera.main;
        public LayerMask eventMask { get; set; } = -1;
        /// <summary>
        /// Adds no hits here, so RaycastAll and ObjectAt find nothing through a PhysicsRaycaster;
        /// Unity's casts physics rays from the event camera into the scene.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }

    public abstract class BaseInput : UIBehaviour
    {
        public virtual Vector2 mousePosition => Input.mousePosition;
        public virtual Vector2 mouseScrollDelta => Input.mouseScrollDelta;
        public virtual bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
        public virtual bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);
        public virtual bool GetMouseButton(int button) => Input.GetMouseButton(button);
        public virtual int touchCount => Input.touchCount;
        public virtual Touch GetTouch(int index) => Input.GetTouch(index);
        public virtual string compositionString => Input.compositionString;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        /// <summary>
        /// Null here when this object has no BaseInput component; Unity's module adds a default
        /// BaseInput on first use instead.
        /// </summary>
        public BaseInput input => GetComponent<BaseInput>();
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public virtual void Process() { }
        public virtual bool IsPointerOverGameObject(int pointerId) => false;
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() => true;
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1, kMouseRightId = -2, kMouseMiddleId = -3, kFakeTouchesId = -4;
    }

    /// <summary>
    /// This module has no Process of its own in this stub and sends no events; EventSystem.Update
    /// reads its cancelButton. In Unity this module turns mouse, touch, axis and button input into
    /// pointer and navigation events.
    /// </summary>
    public class StandaloneInputModule : PointerInputModule
    {
        public string horizontalAxis { get; set; } = "Horizontal";
        public string verticalAxis { get; set; } = "Vertical";
        public string submitButton { get; set; } = "Submit";
        public string cancelButton { get; set; } = "Cancel";
        public float inputActionsPerSecond { get; set; } = 10;
        public float repeatDelay { get; set; } = 0.5f;
        public bool forceModuleActive { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected;
        bool m_Selecting;
        readonly Dictionary<int, PointerEventData> m_Pointers = new Dictionary<int, PointerEventData>();
        GameObject m_Hovered;

        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            set { int i = s_Systems.IndexOf(value); if (i > 0) { s_Systems.RemoveAt(i); s_Systems.Insert(0, value); } }
        }
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject => m_Selected;
        [Obsolete] public GameObject lastSelectedGameObject => null;
        public bool alreadySelecting => m_Selecting;
        /// <summary>
        /// Always true in this stub; Unity tracks whether the application has focus.
        /// </summary>
        public bool isFocused => true;
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        protected override void OnEnable() { base.OnEnable(); s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }
        /// <summary>
        /// Does nothing here; currentInputModule reads the module on this object each time, where
        /// Unity gathers the input modules and picks the active one.
        /// </summary>
        public void UpdateModules() { }
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(PointerInputModule.kMouseLeftId);
        /// <summary>
        /// The pointer id is ignored here: the answer is whether the last Hover call named an
        /// object, for every id; Unity asks the input module about the given pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => m_Hovered != null;
        /// <summary>What the scenes' raycasters hit at the pointer's position, the top-most canvas's first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Hits keep the order in which each raycaster appends them, raycasters taken by
            // sortOrderPriority, highest first; Unity sorts all hits together afterwards by sort
            // and render priority, depth, distance and more, so the first result can differ.
            foreach (var raycaster in FindObjectsOfType<BaseRaycaster>().Where(r => r.isActiveAndEnabled).OrderByDescending(r => r.sortOrderPriority)) raycaster.Raycast(eventData, raycastResults);
        }
        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_Selecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            m_Selecting = true;
            try
            {
                if (selected == m_Selected) return;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                m_Selected = selected;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_Selecting = false; }
        }

        protected virtual void Update()
        {
            if (current != this) return;
            if (m_Selected != null && !m_Selected) m_Selected = null;
            if (m_Selected != null) ExecuteEvents.Execute(m_Selected, new BaseEventData(this), ExecuteEvents.updateSelectedHandler);
            // as Unity's input module: its cancel button (Escape) going down sends Cancel to the selected object
            if (m_Selected != null && sendNavigationEvents && Input.GetButtonDown((currentInputModule as StandaloneInputModule)?.cancelButton ?? "Cancel")) Cancel();
        }

        // ---- input from the start (stand-in only) ----
        static Vector2 CenterOf(GameObject go)
        {
            if (go != null && go.transform is RectTransform rt)
            {
                var c = new Vector3[4]; rt.GetWorldCorners(c);
                return (c[0] + c[2]) / 2f;
            }
            return go != null ? (Vector2)go.transform.position : Vector2.zero;
        }
        PointerEventData Pointer(int id, GameObject target, InputButton button, Vector2? at)
        {
            if (!m_Pointers.TryGetValue(id, out var p)) m_Pointers[id] = p = new PointerEventData(this) { pointerId = id };
            p.button = (PointerEventData.InputButton)(int)button;
            var pos = at ?? CenterOf(target);
            p.delta = pos - p.position;
            p.position = pos;
            p.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = pos, module = FindObjectOfType<BaseRaycaster>() };
            return p;
        }
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        /// <summary>Stand-in only: the top-most object at a screen point that the scenes' raycasters hit, or null.</summary>
        public GameObject ObjectAt(Vector2 point)
        {
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = point }, hits);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }

        /// <summary>Stand-in only: the pointer moves over <paramref name="target"/> (exit and enter events), to its middle or to the
        /// screen point <paramref name="at"/>.</summary>
        public PointerEventData Hover(GameObject target, int pointerId = PointerInputModule.kMouseLeftId, Vector2? at = null)
        {
            var p = Pointer(pointerId, target, InputButton.Left, at);
            Input.SetMousePosition(p.position);
            if (m_Hovered == target) return p;
            for (var t = m_Hovered ? m_Hovered.transform : null; t != null; t = t.parent)
                if (target == null || !target.transform.IsChildOf(t)) ExecuteEvents.Execute(t.gameObject, p, ExecuteEvents.pointerExitHandler);
            var old = m_Hovered;
            m_Hovered = target;
            p.pointerEnter = target;
            p.hovered.Clear();
            for (var t = target ? target.transform : null; t != null; t = t.parent)
            {
                p.hovered.Add(t.gameObject);
                if (old == null || !old.transform.IsChildOf(t)) ExecuteEvents.Execute(t.gameObject, p, ExecuteEvents.pointerEnterHandler);
            }
            return p;
        }

        /// <summary>Stand-in only: a press on <paramref name="target"/>, at its middle or at the screen point <paramref name="at"/> (down
        /// event to the first handler up the hierarchy; a selection elsewhere is dropped, the pressed object selects itself).</summary>
        public PointerEventData Press(GameObject target, InputButton button = InputButton.Left, int pointerId = PointerInputModule.kMouseLeftId, Vector2? at = null)
        {
            var p = Hover(target, pointerId, at);
            p = Pointer(pointerId, target, button, at);
            p.eligibleForClick = true;
            p.delta = Vector2.zero;
            p.dragging = false;
            p.useDragThreshold = true;
            p.pressPosition = p.position;
            p.pointerPressRaycast = p.pointerCurrentRaycast;
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != m_Selected) SetSelectedGameObject(null, p);
            var press = ExecuteEvents.ExecuteHierarchy(target, p, ExecuteEvents.pointerDownHandler);
            var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (press == null) press = click;
            float time = Time.unscaledTime;
            if (press == p.lastPress && time - p.clickTime < 0.3f) p.clickCount++; else p.clickCount = 1;
            p.clickTime = time;
            p.pointerPress = press;
            p.rawPointerPress = target;
            p.pointerClick = click;
            p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (p.pointerDrag != null) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.initializePotentialDrag);
            Input.PressKey(KeyCode.Mouse0 + (int)button);
            return p;
        }

        /// <summary>Stand-in only: the pressed pointer moves by <paramref name="delta"/> (begin-drag the first time, then drag).</summary>
        public PointerEventData DragBy(Vector2 delta, int pointerId = PointerInputModule.kMouseLeftId)
        {
            if (!m_Pointers.TryGetValue(pointerId, out var p) || p.pointerPress == null && p.pointerDrag == null) return null;
            p.delta = delta;
            p.position += delta;
            Input.SetMousePosition(p.position);
            if (p.pointerDrag == null) return p;
            // No drag threshold is applied in this stub: the first move of any size begins the
            // drag, whereas Unity's module waits until the pointer has moved pixelDragThreshold
            // pixels when useDragThreshold is set.
            if (!p.dragging)
            {
                ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.beginDragHandler);
                p.dragging = true;
                if (p.pointerPress != p.pointerDrag) { ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler); p.eligibleForClick = false; p.pointerPress = null; p.rawPointerPress = null; }
            }
            ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.dragHandler);
            return p;
        }

        /// <summary>Stand-in only: the pressed pointer is released over <paramref name="over"/> (up, click, drop, end-drag).</summary>
        public PointerEventData Release(GameObject over = null, int pointerId = PointerInputModule.kMouseLeftId)
        {
            if (!m_Pointers.TryGetValue(pointerId, out var p)) return null;
            over ??= p.pointerCurrentRaycast.gameObject;
            ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (p.eligibleForClick && p.pointerClick != null && p.pointerClick == clickHandler) ExecuteEvents.Execute(p.pointerClick, p, ExecuteEvents.pointerClickHandler);
            if (p.dragging) { ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.dropHandler); ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.endDragHandler); }
            p.eligibleForClick = false; p.pointerPress = null; p.rawPointerPress = null; p.pointerClick = null; p.dragging = false; p.pointerDrag = null;
            Input.ReleaseKey(KeyCode.Mouse0 + (int)p.button);
            return p;
        }

        /// <summary>Stand-in only: press and release on <paramref name="target"/>.</summary>
        public PointerEventData Click(GameObject target, InputButton button = InputButton.Left)
        {
            Press(target, button);
            return Release(target);
        }

        /// <summary>Stand-in only: a scroll wheel turn over <paramref name="target"/>, at its middle or at the screen point <paramref name="at"/>.</summary>
        public PointerEventData Scroll(GameObject target, Vector2 delta, Vector2? at = null)
        {
            var p = Hover(target, PointerInputModule.kMouseLeftId, at);
            p.scrollDelta = delta;
            Input.SetScroll(delta);
            ExecuteEvents.ExecuteHierarchy(target, p, ExecuteEvents.scrollHandler);
            p.scrollDelta = Vector2.zero;
            return p;
        }

        /// <summary>Stand-in only: a submit (Return) sent to the selected object.</summary>
        public void Submit() => ExecuteEvents.Execute(m_Selected, new BaseEventData(this), ExecuteEvents.submitHandler);
        /// <summary>Stand-in only: a cancel (Escape) sent to the selected object.</summary>
        public void Cancel() => ExecuteEvents.Execute(m_Selected, new BaseEventData(this), ExecuteEvents.cancelHandler);

        /// <summary>Stand-in only: the EventSystem in the scenes, made when there is none.</summary>
        public static EventSystem Ensure()
        {
            if (current != null) return current;
            var go = new GameObject("EventSystem");
            go.AddComponent<StandaloneInputModule>();
            return go.AddComponent<EventSystem>();
        }
    }
}
