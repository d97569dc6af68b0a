/*
 * A view with add and select actions, each of which can be enabled or disabled.
 */
using System;
using UnityEngine;

public interface ISearchSetBimLinksView
{
    event Action OnAdd;
    event Action OnSelect;

    bool CanAdd { get; set; }
    bool CanSelect { get; set; }
}
