/*
 * Keeps one pooled keyframe marker per path position, parented to this object, and turns their
 * renderers on or off together.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Utility;
using UnityEngine;

public class StreamObjectPathKeyframes : MonoBehaviour
{
    [field:SerializeField] public StreamObjectPathKeyframe KeyframeTemplate { get; private set; }
    private readonly ActivePrefabPool<StreamObjectPathKeyframe> Keyframes = new();

    /// <summary>
    /// Entry i of positions and dates goes to marker i, so dates needs at least as many entries as
    /// positions. Markers beyond positions.Count are released: 5 markers and then 3 positions
    /// releases 2.
    /// </summary>
    public void SetKeyframes(List<Vector3> positions, List<DateTime> dates, ISelectable owner, Material[] materials)
    {
        Keyframes.Prefab = KeyframeTemplate;
        var parent = transform;
        for (int i = 0; i < positions.Count; i++)
        {
            var position = positions[i];
            var keyframe = Keyframes.GetOrAcquire(i, parent);
            keyframe.Set(position, dates[i], owner, materials);
        }
        Keyframes.ReleaseExcess(positions.Count);
    }

    public void SetRendererEnabled(bool isOn)
    {
        foreach (var activeItem in Keyframes.ActiveItems)
        {
            activeItem.Renderer.enabled = isOn;
        }
    }
}
