/*
 * Exposes a NamedImages collection through one read-only property.
 */
using UnityEngine;

public interface INamedResources
{
    NamedImages NamedImages { get; }
}
