/*
 * Scales the object uniformly by its distance to the main camera times a multiplier, keeping its
 * on-screen size roughly constant.
 */
using UnityEngine;

public class ScreenSpaceScale : MonoBehaviour
{
    [SerializeField]
    protected float _scaleMultiplier = 0.01f;

    protected virtual void LateUpdate()
    {
        var camera = Camera.main;
        if (camera == null || !camera.enabled)
            return;

        Transform t = transform;
        Vector3 position = t.position;
        Vector3 cameraPosition = camera.transform.position;
        float scale = _scaleMultiplier * Vector3.Distance(position, cameraPosition);
        // A NaN result leaves the previous scale unchanged.
        if (scale is not float.NaN)
            t.localScale = new Vector3(scale, scale, scale);
    }
}
