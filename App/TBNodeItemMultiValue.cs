/*
 * Tree node with any number of value labels, each a copy of LabelTemplate placed under this
 * object. Clicking a label submits the node's toggle. Labels are tracked so that ClearValues can
 * destroy them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TBNodeItemMultiValue : TBNodeItem, ITBNodeItemMultiValue, IComponent, IHasTransform
{
    [field: Header("Template Item")]
    [field: SerializeField]
    public GameObject LabelTemplate { get; private set; }

    private readonly List<GameObject> Labels = new List<GameObject>();

    /// <summary>
    /// Add a group of values as multi-value.
    /// </summary>
    public void SetValues(params string[] values)
    {
        // Appends to any existing labels; call ClearValues first to replace them.
        for (int i = 0; i < values.Length; i++)
        {
            AddValue(values[i]);
        }
    }

    public TBInputLabel AddValue(string value)
    {
        BaseEventData baseEvent = new BaseEventData(EventSystem.current);
        var label = Instantiate(LabelTemplate, transform);
        Labels.Add(label);
        var inputLabel = label.GetComponentInChildren<TBInputLabel>();
        inputLabel.text = value;
        if (Toggle != null)
        {
            // The event data captured here dates from when the label was added, not from the
            // click.
            inputLabel.OnClicked += () => Toggle.OnSubmit(baseEvent);
        }
        return inputLabel;
    }

    public void ClearValues()
    {
        Labels.DestroyAllAndClear();
    }
}
