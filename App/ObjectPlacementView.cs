/*
 * Tracks the pointer over this rectangle while objects are selected. Each frame it asks the scene
 * view's drop zone whether the selection could be placed there, and keeps the answer in
 * CurrentState for input handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WinDocky;

public class ObjectPlacementView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [field: SerializeField] public RectTransform Transform { get; private set; }
    [Inject] public readonly ISelection Selection;

    public PointerEventData CurrentPointer { get; private set; }
    public DragDropState CurrentState { get; private set; }

    protected virtual void OnValidate()
    {
        if (Transform == null)
        {
            Transform = GetComponent<RectTransform>();
        }
    }
    protected virtual void OnEnable()
    {
        Selection.OnCollectionModified += OnSelectionChanged;
    }
    protected virtual void OnDisable()
    {
        Selection.OnCollectionModified -= OnSelectionChanged;
    }

    private void OnSelectionChanged()
    {
        if(SceneViewArea.Instance == null)
        {
            return;
        }

        CurrentState = IDropZone.Handle(SceneViewArea.Instance.gameObject, null, Input.mousePosition, DragDropState.Cancel);
    }
    protected virtual void Update()
    {
        // Reset to Cancel every frame, so Accept lasts only while the checks below pass on that
        // frame.
        CurrentState = DragDropState.Cancel;
        if (CurrentPointer == null || Selection.Count == 0)
        {
            return;
        }

        var position = CurrentPointer.position;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
            Transform, position, CurrentPointer.enterEventCamera, out var _))
        {
            return;
        }
        // The selection is copied into a pooled list for the call and returned to the pool
        // straight after.
        var selection = ObjectPool.AcquireList<object>();
        selection.AddRange(Selection);
        CurrentState = IDropZone.Handle(SceneViewArea.Instance.gameObject, selection, position, DragDropState.Cancel);
        ObjectPool.Release(selection);
    }

    public void OnPointerEnter(PointerEventData pointer)
    {
        // Only the first pointer to enter is tracked; others are ignored until that one exits.
        if (CurrentPointer == null)
        {
            CurrentPointer = pointer;
        }
    }

    public void OnPointerExit(PointerEventData pointer)
    {
        if (CurrentPointer == pointer)
        {
            CurrentPointer = null;
        }
    }
}
