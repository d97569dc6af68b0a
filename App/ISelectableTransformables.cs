/*
 * Exposes a dictionary that pairs selectables with transformable objects.
 */
using System.Collections.Generic;

public interface ISelectableTransformables
{
    IDictionary<ISelectable, ITransformableObject> Pairs { get; }
}
