/*
 * Unity component that rebuilds a row of bread crumb buttons from a list of names. It places a
 * divider between neighbouring buttons and raises OnPartClicked with the clicked button's
 * position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Deets;

public interface IImportBreadCrumb : IActivateComponent
{
    event Action<int> OnPartClicked;
    void Set(params string[] parts);
}

public class ImportBreadCrumb : MonoBehaviour, IImportBreadCrumb
{
    [field: SerializeField] public LabelledButton TemplateItem { get; private set; }
    [field: SerializeField] public RectTransform TemplateDivider { get; private set; }
    
    public readonly List<RectTransform> Dividers = new List<RectTransform>();
    public readonly List<LabelledButton> Items = new List<LabelledButton>();

    public event Action<int> OnPartClicked = (_) => { };

    public void Set(params string[] parts)
    {
        // Old buttons and dividers are always destroyed first, so a null or empty array leaves the
        // row empty.
        DestroyItems();

        if (parts == null)
        {
            return;
        }

        for (var i = 0; i < parts.Length; i++)
        {
            CreateItem(parts[i]);
        }
    }

    private void CreateItem(string part)
    {
        var itemIndex = Items.Count;

        // A divider is added only before the second and later items, so n parts give n−1 dividers.
        if (itemIndex > 0)
        {
            Dividers.Add(Instantiate(TemplateDivider, transform));
        }

        var item = Instantiate(TemplateItem, transform);
        // itemIndex is a per-call local, so each button's closure reports its own position, with 0
        // for the first part.
        item.Set(part, () => OnPartClicked(itemIndex));
        Items.Add(item);
    }

    private void DestroyItems()
    {
        Dividers.DestroyAllAndClear();
        Items.DestroyAllAndClear();
    }
}
