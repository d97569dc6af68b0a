/*
 * Two maps keyed by project object hold the set opacity and the set of forcers. Every setter and
 * forcer change ends in RefreshProjectObjectTransparency, which combines both maps into one alpha
 * and writes it into each renderer material. The first time an object enters either map, Forget is
 * subscribed to its OnDestroyed so both entries are dropped with it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps each model's opacity (1 is opaque) and applies it to the alpha of the model's materials.
/// A model forced transparent by any forcer shows at most ForcedTransparentAlpha.
/// </summary>
public class ModelVisibilityController : IModelVisibilityController
{
    public const float ForcedTransparentAlpha = 0.25f;

    public event TransparencyChangedDelegate OnTransparencyChanged = (projectObject, prevAlpha, newAlpha) => { };

    public readonly IProjectObjectManager ProjectObjectManager;

    /// <summary>
    /// Set opacity per object, stored already clamped to 0..1; an absent entry reads as 1.
    /// </summary>
    private readonly Dictionary<IProjectObject, float> ObjectToAlpha = new Dictionary<IProjectObject, float>();
    /// <summary>
    /// A set can become empty after its last forcer leaves; its entry then stays until the object
    /// is destroyed.
    /// </summary>
    private readonly Dictionary<IProjectObject, HashSet<object>> ObjectToForcers = new Dictionary<IProjectObject, HashSet<object>>();

    public ModelVisibilityController(IProjectObjectManager projectObjectManager)
    {
        ProjectObjectManager = projectObjectManager;
    }

    public void SetAllModelTransparency(float transparencyValue)
    {
        foreach (var projectObject in ProjectObjectManager.ProjectObjects)
        {
            SetProjectObjectModelTransparency(projectObject, transparencyValue);
        }
    }

    public void SetProjectObjectModelTransparency(IProjectObject projectObject, float transparencyValue)
    {
        float prevAlpha = GetProjectObjectModelTransparency(projectObject);
        // Forget is subscribed only when the object is in neither map yet, so it is never attached
        // twice.
        if (!ObjectToAlpha.ContainsKey(projectObject) && !ObjectToForcers.ContainsKey(projectObject))
            projectObject.OnDestroyed += Forget;

        // Example: 1.4 is stored as 1 and -0.2 as 0.
        ObjectToAlpha[projectObject] = Mathf.Clamp01(transparencyValue);
        RefreshProjectObjectTransparency(projectObject);

        // Raised only when the stored value changes, so setting 0.5 twice reports once; forcer
        // changes never raise it.
        if (prevAlpha != ObjectToAlpha[projectObject])
            OnTransparencyChanged(projectObject, prevAlpha, ObjectToAlpha[projectObject]);
    }

    public float GetProjectObjectModelTransparency(IProjectObject projectObject)
    {
        return ObjectToAlpha.TryGetValue(projectObject, out float alpha) ? alpha : 1f;
    }

    public void RefreshProjectObjectTransparency(IProjectObject projectObject)
    {
        float alpha = GetProjectObjectModelTransparency(projectObject);
        // Example: stored 0.8 with one forcer shows 0.25, while stored 0.1 with a forcer keeps
        // 0.1.
        if (ObjectToForcers.TryGetValue(projectObject, out var forcers) && forcers.Count > 0)
            alpha = Mathf.Min(alpha, ForcedTransparentAlpha);

        foreach (var renderer in projectObject.Renderers)
        {
            if (renderer == null) continue;
            foreach (var material in renderer.materials)
            {
                if (material == null) continue;
                // Only the alpha is replaced; the material's current red, green and blue are kept.
                Color color = MaterialData.GetColorGLTF(material);
                color.a = alpha;
                TransparentRenderer.SetColorAndCheckIsTransparent(material, color, true);
            }
        }
    }

    public bool TryForceProjectObjectTransparency(IProjectObject projectObject, object forcer, bool isTransparent)
    {
        if (!ObjectToForcers.TryGetValue(projectObject, out var forcers))
        {
            // Nothing to undo for an object that no forcer holds.
            if (!isTransparent) return false;
            if (!ObjectToAlpha.ContainsKey(projectObject))
                projectObject.OnDestroyed += Forget;
            forcers = new HashSet<object>();
            ObjectToForcers[projectObject] = forcers;
        }

        // False when the forcer already holds the object, or when removing a forcer that does not
        // hold it.
        bool changed = isTransparent ? forcers.Add(forcer) : forcers.Remove(forcer);
        if (changed)
            RefreshProjectObjectTransparency(projectObject);
        return changed;
    }

    private void Forget(IProjectObject projectObject)
    {
        // It unsubscribes itself first, so an object added to the maps again gets a fresh
        // subscription.
        projectObject.OnDestroyed -= Forget;
        ObjectToAlpha.Remove(projectObject);
        ObjectToForcers.Remove(projectObject);
    }
}
