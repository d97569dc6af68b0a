/*
 * Shows the active task's name, or "No Task", in an input field. The field is refreshed on enable
 * and on each change of the active task, and its alignment is adjusted to fit the text.
 */
using TMPro;
using UnityEngine;

public class CurrentTaskLabel : MonoBehaviour
{
    [Zenject.Inject]
    public readonly IActiveTask ActiveTask;

    [field: SerializeField]
    public TMP_InputField InputLabel
    {
        get;
        private set;
    }

    protected virtual void OnEnable()
    {
        if (ActiveTask == null)
        {
            return;
        }

        ActiveTask.OnValueChanged += OnActiveTaskChanged;
        OnActiveTaskChanged();
    }

    protected virtual void OnDisable()
    {
        if (ActiveTask == null)
        {
            return;
        }

        ActiveTask.OnValueChanged -= OnActiveTaskChanged;
    }

    private void OnActiveTaskChanged()
    {
        if (InputLabel != null)
        {
            InputLabel.text = ActiveTask.Value != null ? ActiveTask.Value.Name : "No Task";
        }

        // A name wider than the text area is left-aligned, not centred, so that it starts at the
        // field's left edge; a name that fits is centred.
        if (InputLabel.textComponent.preferredWidth > InputLabel.textComponent.rectTransform.rect.width)
        {
            InputLabel.textComponent.alignment = TextAlignmentOptions.Left;
            return;
        }
        InputLabel.textComponent.alignment = TextAlignmentOptions.Center;
    }
}
