/*
 * Sets a LineRenderer's width curve each frame so the width at each vertex is proportional to its
 * distance from the main camera, keeping on-screen width roughly constant. Curve times are each
 * vertex's normalised distance along the line. The position and length buffers are static, so all
 * instances share them; they only grow, to 16 or the next power of two.
 */
using UnityEngine;

public class ScreenSpaceLineRendererWidth : MonoBehaviour
{
    [SerializeField]
    protected LineRenderer _lineRenderer;

    [SerializeField]
    protected float _widthMultiplier = 0.01f;

    private static Vector3[] _positions = System.Array.Empty<Vector3>();
    private static float[] _cumulativeLengths = System.Array.Empty<float>();

    private readonly AnimationCurve WidthCurve = new AnimationCurve();
    private Keyframe[] _keys = System.Array.Empty<Keyframe>();

    private Vector3 CameraPosition => Camera.main.transform.position;

    protected virtual void LateUpdate()
    {
        int pointCount = _lineRenderer.positionCount;
        // A width curve needs at least two vertices.
        if (pointCount <= 1) return;

        ResizeArrays(pointCount);
        UpdateKeys(pointCount);
    }

    private void ResizeArrays(int pointCount)
    {
        // Key storage is sized exactly because the whole array becomes the curve's keys.
        System.Array.Resize(ref _keys, pointCount);

        if (_positions.Length >= pointCount) return;

        const int minLength = 16;
        if (pointCount < minLength)
        {
            pointCount = minLength;
        }
        else
        {
            pointCount = Mathf.NextPowerOfTwo(pointCount);
        }

        _positions = new Vector3[pointCount];
        _cumulativeLengths = new float[pointCount];
    }

    private void UpdateKeys(int pointCount)
    {
        _lineRenderer.GetPositions(_positions);
        CalculateNormalizedCumulativeLengths(_positions, pointCount);

        Vector3 localCameraPosition = _lineRenderer.transform.InverseTransformPoint(CameraPosition);
        for (int i = 0; i < pointCount; i++)
        {
            ref Keyframe key = ref _keys[i];
            key.time = _cumulativeLengths[i];
            key.value = _widthMultiplier * Vector3.Distance(_positions[i], localCameraPosition);
        }
        WidthCurve.keys = _keys;
        _lineRenderer.widthCurve = WidthCurve;
    }

    /// <summary>
    /// Example: vertices at x = 0, 1 and 3 give running lengths 0, 1 and 3, normalised to 0, 1/3
    /// and 1. Index 0 is never written, so it stays 0.
    /// </summary>
    private void CalculateNormalizedCumulativeLengths(Vector3[] positions, int count)
    {
        if (positions.Length <= 1)
            return;

        float totalLength = 0f;
        var previousPosition = positions[0];

        for (int i = 1; i < count; i++)
        {
            var position = positions[i];
            float segmentLength = Vector3.Distance(previousPosition, position);
            totalLength += segmentLength;
            _cumulativeLengths[i] = totalLength;
            previousPosition = position;
        }

        for (int i = 0; i < count; i++)
        {
            _cumulativeLengths[i] /= totalLength;
        }
    }
}
