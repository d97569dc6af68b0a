/*
 * Sun item settings: observable shadows, auto, rotation and intensity, plus a constant display
 * name for manual rotation.
 */
using Deets;
using UnityEngine;

public interface ISunSettings : IItemData
{
    public const string RotationDisplayName = "Sun Manual Rotation";

    EventfulValue<bool> Shadows { get; }
    EventfulValue<bool> Auto { get; }
    EventfulValue<float> Rotation { get; }
    EventfulValue<float> Intensity { get; }
}
