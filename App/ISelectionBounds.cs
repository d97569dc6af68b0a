/*
 * Gives the selection's bounds, returning false when there are none.
 */
using UnityEngine;

public interface ISelectionBounds
{
    bool TryGetBounds(out Bounds bounds);
}
