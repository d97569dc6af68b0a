using UnityEngine;

public class InputLabelView : RecyclingListViewItem
{
    [field: Header("Labels")]
    [field: SerializeField] public TBInputLabel Label { get; private set; }
    /// <summary>
    /// Example row item holding the label and its content root.
    /// </summary>
    [field: SerializeField] public GameObject MainContentRoot { get; private set; }//this is only for the widget title
}
