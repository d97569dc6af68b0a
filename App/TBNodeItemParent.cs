/*
 * Tree node that holds child nodes inside ChildContainer, which the collapse toggle shows or
 * hides. The toggle is shown only while tracked children exist, with left padding 2 beside it and
 * 10 when it is hidden. When OverrideChildCountCheck is set, the toggle and padding are left as
 * they are once the count drops to zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TBNodeItemParent : TBNodeItem
{
    [field: SerializeField]
    public Toggle CollapsableToggle { get; private set; }

    [field: SerializeField]
    public Transform ChildContainer { get; private set; }

    [field: SerializeField]
    public HorizontalLayoutGroup Layout { get; private set; }

    [field: SerializeField]
    public bool OverrideChildCountCheck { get; private set; }

    private readonly List<TBNodeItem> Children = new List<TBNodeItem>();

    public int ChildCount => Children.Count;

    protected override void Awake()
    {
        base.Awake();
        CollapsableToggle.onValueChanged.AddListener(ChildContainer.gameObject.SetActive);
        SetCollapsableToggleState();
        // The listener reacts only to later changes, so the container is set to the toggle's
        // starting state here.
        ChildContainer.gameObject.SetActive(CollapsableToggle.isOn);
    }

    public void AddChild(TBNodeItem child)
    {
        // Passing false keeps the child's local layout values instead of its world position.
        child.transform.SetParent(ChildContainer , false);
        child.Parent = this;
        Children.Add(child);
        SetCollapsableToggleState();
    }

    public void RemoveChild(TBNodeItem child)
    {
        // A child that is not in the list is still destroyed; Remove then just returns false.
        child.gameObject.Destroy();
        Children.Remove(child);
        SetCollapsableToggleState();
    }

    public void ClearChildren()
    {
        Children.DestroyAllAndClear();
        SetCollapsableToggleState();
    }

    private void SetCollapsableToggleState()
    {
        // Counts the tracked items, not the container's transforms: destroyed children linger until frame end.
        if (Children.Count > 0)
        {
            EnableCollapsableToggle();
        }
        else
        {
            HideCollapsableToggle();
        }
    }

    private void EnableCollapsableToggle()
    {
        Layout.padding.left = 2;
        CollapsableToggle.gameObject.SetActive(true);
    }

    private void HideCollapsableToggle()
    {
        if (OverrideChildCountCheck)
            return;

        Layout.padding.left = 10;
        CollapsableToggle.gameObject.SetActive(false);
    }
}
