/*
 * Lets the user abandon a pending placement: while ObjectPlacementView reports Accept, a right
 * click or Escape clears the selection and marks the event used. Registration with both input
 * managers lasts from Awake to OnDestroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using WinDocky;

public class ObjectPlacementViewInput : MonoBehaviour, IPointerDownHandler, IKeyInputHandler
{
    [field: SerializeField] public ObjectPlacementView ObjectPlacementView { get; private set; }

    [Inject] public readonly IPointerManager PointerManager;
    [Inject] public readonly IKeyInputManager KeyInputManager;

    protected virtual void OnValidate()
    {
        // In the editor, fills the reference from the same GameObject when it is left unset.
        if (ObjectPlacementView == null)
        {
            ObjectPlacementView = GetComponent<ObjectPlacementView>();
        }
    }

    protected virtual void Awake()
    {
        PointerManager.AddHandler(PointerPriority.ObjectPlacerInGui, this);
        KeyInputManager.AddHandler(this);
    }

    protected virtual void OnDestroy()
    {
        PointerManager.RemoveHandler(PointerPriority.ObjectPlacerInGui, this);
        KeyInputManager.RemoveHandler(this);
    }

    public void OnPointerDown(PointerEventData pointer)
    {
        // Requiring Accept leaves right clicks and Escape unused, and so open to other handlers,
        // when nothing is being placed.
        if (ObjectPlacementView.CurrentState == DragDropState.Accept &&
            pointer.button == PointerEventData.InputButton.Right)
        {
            pointer.Use();
            ObjectPlacementView.Selection.Clear();
        }
    }

    public KeyInputPriority KeyPriority => KeyInputPriority.IGui;

    public KeyCode[] KeysHandled { get; } = new KeyCode[]
        { KeyCode.Escape };
  
    public void OnKeyEvent(KeyInputEvent keyEvent)
    {
        if (ObjectPlacementView.CurrentState == DragDropState.Accept &&
            keyEvent.Key == KeyCode.Escape)
        {
            keyEvent.Use();
            ObjectPlacementView.Selection.Clear();
        }
    }
}
