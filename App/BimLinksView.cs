/*
 * Builds the BIM links panel from three link editors and three dropdown parents. Rows for the
 * dropdowns are cloned from one template. Each Add*Item call instantiates the template, gives it
 * the values, parents it under the matching dropdown and records it in one shared set.
 * ClearBimLinkItems therefore destroys rows of every kind at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class BimLinksView : MonoBehaviour, IBimLinksView
{
    ISearchSetBimLinksView IBimLinksView.SearchSetLinksEditor => SearchSetLinksEditor;
    [field: SerializeField] public SearchSetBimLinksView SearchSetLinksEditor { get; private set; }

    IManualBimLinksView IBimLinksView.ManualLinksEditor => ManualLinksEditor;
    [field: SerializeField] public ManualBimLinksView ManualLinksEditor { get; private set; }

    IIfcBimLinksView IBimLinksView.IFCLinksEditor => IFCLinksEditor;
    [field: SerializeField] public IfcBimLinksView IFCLinksEditor { get; private set; }

    [field: SerializeField] public TBNodeItemParent SearchSetDropdown { get; private set; }
    [field: SerializeField] public TBNodeItemParent ManualDropdown { get; private set; }
    [field: SerializeField] public TBNodeItemParent IFCDropdown { get; private set; }

    [field: Header("Template Items")]
    [field: SerializeField]
    public TBNodeItemMultiValue TemplateItem { get; private set; }

    /// <summary>
    /// One set holds the rows of all three dropdowns, so clearing cannot be limited to one
    /// category.
    /// </summary>
    private readonly HashSet<TBNodeItem> BimLinkItems = new HashSet<TBNodeItem>();

    public void AddSearchSetItem(params string[] values) => AddItem(SearchSetDropdown, values);
    public void AddManualItem(params string[] values) => AddItem(ManualDropdown, values);
    public void AddIFCItem(params string[] values) => AddItem(IFCDropdown, values);

    private void AddItem(TBNodeItemParent parentNode, params string[] values)
    {
        // Each call makes a new clone, so adding the same values twice gives two rows.
        var node = Instantiate(TemplateItem);
        node.SetValues(values);
        parentNode.AddChild(node);
        BimLinkItems.Add(node);
    }

    public void ClearBimLinkItems()
    {
        BimLinkItems.DestroyAllAndClear();
    }
}
