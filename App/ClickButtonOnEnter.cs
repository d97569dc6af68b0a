/*
 * Clicks an assigned Button when Return or keypad Enter is released, by registering with an
 * injected key input manager while enabled and removing itself when disabled. Without an injected
 * manager the component switches itself off on enable. Only released-phase events for an
 * interactable button invoke onClick, and only those mark the event used.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClickButtonOnEnter : MonoBehaviour, IKeyInputHandler
{
    [field: SerializeField]
    public Button Button { get; private set; }

    [Inject]
    public readonly IKeyInputManager KeyInputManager;
    
    protected virtual void Reset() => Button = GetComponent<Button>();
    
    protected virtual void OnEnable()
    {
        if (KeyInputManager != null)
            KeyInputManager.AddHandler(this);
        else
            enabled = false;
    }

    protected virtual void OnDisable() => KeyInputManager?.RemoveHandler(this);
    
    KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.Specific;
    
    /// <summary>
    /// This getter-only property has no initializer, so it returns null.
    /// </summary>
    KeyCode[] IKeyInputHandler.KeysHandled { get; }

    void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
    {
        if (keyEvent.Phase != KeyInputPhase.Released)
            return;
        
        var key = keyEvent.Key;
        if (key == KeyCode.Return || key == KeyCode.KeypadEnter)
        {
            if (Button == null)
            {
                Debug.LogWarning($"{nameof(ClickButtonOnEnter)}: Button is null", this);
                return;
            }

            // A non-interactable button leaves the event unused.
            if (!Button.IsInteractable())
                return;
            
            Button.onClick.Invoke();
            keyEvent.Use();
        }
    }
}
