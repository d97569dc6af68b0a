/*
 * Sets a Selectable's interactable flag and then refreshes every IStyledElement beneath it,
 * inactive ones included, so styled colours match the new state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class ThemeExtensions
{
    public static void SetInteractable(this Selectable selectable, bool interactable)
    {
        selectable.interactable = interactable;
        UpdateColours(selectable);
    }

    public static void UpdateColours(this Selectable selectable)
    {
        // Borrowed from ObjectPool and handed back after the loop.
        List<IStyledElement> list = ObjectPool.AcquireList<IStyledElement>(0);
        selectable.GetComponentsInChildren(true, list);
        foreach (IStyledElement styledElement in list)
        {
            styledElement.UpdateColor();
        }
        ObjectPool.Release(list);
    }
}
