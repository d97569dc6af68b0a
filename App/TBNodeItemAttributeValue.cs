/*
 * Adds a second label to a tree node for a value; passing null hides that label.
 */
using TMPro;
using UnityEngine;

public class TBNodeItemAttributeValue : TBNodeItem
{
    [field: SerializeField]
    public TBInputLabel ValueField { get;
        private set; }

    public void SetValue(string label)
    {
        ValueField.gameObject.SetActive(label != null);
        ValueField.text = label;
    }
}
