/*
 * Makes clicks and double-clicks on a TBInputLabel submit a Button, so the label acts as the
 * button. Empty references are filled from children in the editor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TBInputLabelToButton : MonoBehaviour
{
    [field: SerializeField]
    public TBInputLabel Label { get;
        private set; }

    [field: SerializeField]
    public Button Button { get;
        private set; }

    protected virtual void OnValidate()
    {
        if(Label == null) Label = GetComponentInChildren<TBInputLabel>();
        if (Button == null) Button = GetComponentInChildren<Button>();
    }

    protected virtual void Awake()
    {
        BindEvents(Label, Button);
    }

    public static void BindEvents(TBInputLabel label, Button button)
    {
        // One event data object is created at bind time and shared by every later submit.
        BaseEventData baseEvent = new BaseEventData(EventSystem.current);
        label.OnClicked += () => button.OnSubmit(baseEvent);
        label.OnDoubleClicked += () => button.OnSubmit(baseEvent);
    }
}
