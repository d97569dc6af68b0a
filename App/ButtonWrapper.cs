/*
 * Base for single-button components: in the editor it finds a child Button if none is assigned,
 * and Awake hooks the subclass's OnClick to that button.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class ButtonWrapper : MonoBehaviour
{
    [field: SerializeField] public Button Button { get; private set; }

    protected abstract void OnClick();

    protected virtual void OnValidate()
    {
        if (Button == null)
            Button = GetComponentInChildren<Button>();
    }

    protected virtual void Awake()
    {
        Button.onClick.AddListener(OnClick);
    }
}
