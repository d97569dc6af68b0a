/*
 * Forwards clicks on two serialized UI buttons to the injected undo/redo service, wiring each
 * button to its forwarding method once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UndoRedoButtons : MonoBehaviour
{
  [Inject]
  public readonly IUndoRedo UndoRedo;

  [field: SerializeField]
  public Button UndoButton { get; private set; }
  
  [field: SerializeField]
  public Button RedoButton { get; private set; }

  private void Awake()
  {
    // Both buttons must be assigned in the Inspector, or Awake throws here.
    UndoButton.onClick.AddListener(Undo);
    RedoButton.onClick.AddListener(Redo);
  }

  private void Undo() => UndoRedo.Undo();
  private void Redo() => UndoRedo.Redo();
}
