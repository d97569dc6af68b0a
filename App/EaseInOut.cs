/*
 * Maps a progress value t through the easing curve chosen by PingType in the inspector. Every
 * curve takes 0 to 0, 0.5 to 0.5 and 1 to 1.
 */
using System;
using UnityEngine;

[Serializable]
public class EaseInOut
{
    [SerializeField] private PingType PingType;

    public float GetValue(float t)
    {
        switch (this.PingType)
        {
            case PingType.InOutQuad:
                return InOutQuadBlend(t);
            case PingType.Bezier:
                return BezierBlend(t);
            case PingType.Parametric:
                return ParametricBlend(t);
            default:
                // An unknown type logs an error and falls back to linear, returning t unchanged.
                Debug.LogError($"Unhandled ping type: {this.PingType}");
                return t;
        }
    }

    private static float InOutQuadBlend(float t)
    {
        if (t <= 0.5f)
        {
            return 2f * t * t;
        }

        // The second half mirrors the first: t = 0.75 becomes 0.25 and yields 2 · 0.25 · 0.75 +
        // 0.5 = 0.875.
        t -= 0.5f;
        return 2f * t * (1f - t) + 0.5f;
    }


    private static float BezierBlend(float t)
    {
        return t * t * (3.0f - 2.0f * t);
    }

    private static float ParametricBlend(float t)
    {
        var sqt = t * t;
        return sqt / (2.0f * (sqt - t) + 1.0f);
    }
}
