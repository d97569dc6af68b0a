/*
 * Exposes a render pipeline Volume held by the implementer.
 */
using UnityEngine.Rendering;

public interface IPPVolume
{
    public Volume Volume { get; }
}
