/*
 * Records which list and which row a pooled list entry currently shows. NotifyCurrentAssignment
 * stores both, and ParentList and CurrentRow read them back.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class RecyclingListViewItem : MonoBehaviour
{
  public RecyclingListView ParentList { get { return parentList; } }

  public int CurrentRow { get { return currentRow; } }

  public RectTransform RectTransform
  {
    get
    {
      // It is fetched here as well as in Awake, so it works when read before Awake has run.
      if (rectTransform == null)
        rectTransform = GetComponent<RectTransform>();

      return rectTransform;
    }
  }

  private void Awake()
  {
    rectTransform = GetComponent<RectTransform>();
  }

  public void NotifyCurrentAssignment(RecyclingListView v, int row)
  {
    parentList = v;
    currentRow = row;
  }

  private RecyclingListView parentList;

  private int currentRow;

  private RectTransform rectTransform;
}
