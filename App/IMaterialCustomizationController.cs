using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Handles the application and reverting of custom materials to loaded objects.
/// </summary>
public interface IMaterialCustomizationController
{
    /// <summary>
    /// Raised with the object whose material changed.
    /// </summary>
    event Action<IProjectObject> OnMaterialChanged;

    /// <summary>
    /// Each set of entity IDs matches the renderer at the same index.
    /// </summary>
    void SetMaterial(IProjectObject projectObject, HashSet<int>[] entityIDsPerRenderer, MaterialData material);
}
