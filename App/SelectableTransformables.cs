/*
 * Holds a mutable map pairing each selectable with its transformable object.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectableTransformables : ISelectableTransformables
{
    public IDictionary<ISelectable, ITransformableObject> Pairs { get; } =
        new Dictionary<ISelectable, ITransformableObject>();
}
