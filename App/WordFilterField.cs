/*
 * Keeps a text input and an eventful word filter in step in both directions.
 */
using UnityEngine;
using TMPro;

public class WordFilterField : MonoBehaviour
{
    [field: SerializeField] public TMP_InputField InputField { get; private set; }
    public readonly EventfulValue<WordFilter> Filter = new EventfulValue<WordFilter>();

    protected virtual void Awake()
    {
        InputField.onValueChanged.AddListener((text) =>
        {
            // Writing InputField.text raises onValueChanged again, and this check stops that echo
            // from reassigning the filter.
            if (Filter.Value.Filter != text)
            {
                Filter.Value = text;
            }
        });

        Filter.OnValueChangedTo += (filter) =>
        {
            InputField.text = filter.Filter;
        };

        // Shows the starting filter text, because the handler above reacts only to later changes.
        InputField.text = Filter.Value.Filter;
    }
}
