using Deets;
using UnityEngine;

/// <summary>
/// Extends a standard Sectioning/Placing tool 
/// by adding scale and translation updates
/// </summary>
public interface ISectioningPlane : ISectioningTool, IComponent
{
    /// <summary>
    /// Scales the plane for the given camera.
    /// </summary>
    void Scale(Camera camera);
    void SetTranslation(float translation);
}
