/*
 * Scene sun component with intensity, temperature, filter colour, shadows and position, plus a
 * manual rotation setter.
 */
using UnityEngine;

public interface ISun : IComponent, IHasTransform
{
    float Intensity { get; set; }
    float Temperature { get; set; }
    Color Filter { get; set; }
    bool Shadows { get; set; }
    SunPosition.Position Position { get; set; }

    void SetManualRotation(float rotation);
}
