using System.Collections.Generic;
using VALVIDEX.Unity.Channeling;
using VALVIDEX.Unity.Channels;
using UnityEngine;

public class SelectableTransformables : ISelectableTransformables
{
    /// <summary>
    /// Links each selectable to the object moved when it is transformed.
    /// </summary>
    public IDictionary<ISelectable, ITransformableObject> Pairs { get; } =
        new Dictionary<ISelectable, ITransformableObject>();
}
