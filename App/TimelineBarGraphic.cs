/*
 * Draws a bar cut into segments at normalised x positions. The segments alternate between full
 * height and a thin middle band, and the first segment is full height when startIsActive is true.
 * SetData stores the flag and the caller's list, then marks the graphic for a rebuild.
 * OnPopulateMesh adds one quad for each pair of neighbouring values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TimelineBarGraphic : MaskableGraphic
{
    /// <summary>
    /// Runtime state only, kept out of Unity serialization.
    /// </summary>
    [System.NonSerialized] private bool _startIsActive;
    [System.NonSerialized] private List<float> _normalisedValues;

    public void SetData(bool startIsActive, List<float> normalisedValues)
    {
        _startIsActive = startIsActive;
        _normalisedValues = normalisedValues;
        SetVerticesDirty();
        SetMaterialDirty();
    }

    private void AddQuad(VertexHelper vh, Vector2 min, Vector2 max, Vector2 uvMin, Vector2 uvMax)
    {
        var currentIndex = vh.currentVertCount;
        var vert = new UIVertex { color = color };

        vert.position = min;
        vert.uv0 = uvMin;
        vh.AddVert(vert);
            
        vert.position = new Vector2(min.x, max.y);
        vert.uv0 = new Vector2(uvMin.x, uvMax.y);
        vh.AddVert(vert);

        vert.position = max;
        vert.uv0 = uvMax;
        vh.AddVert(vert);

        vert.position = new Vector2(max.x, min.y);
        vert.uv0 = new Vector2(uvMax.x, uvMin.y);
        vh.AddVert(vert);

        vh.AddTriangle(currentIndex, currentIndex + 1, currentIndex + 2);
        vh.AddTriangle(currentIndex, currentIndex + 2, currentIndex + 3);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        var values = _normalisedValues;
        // With fewer than two values there are no boundary pairs, so one segment covering 0..1 is
        // drawn.
        if (values == null || values.Count < 2)
        {
            values = new List<float> { 0, 1 };
        }

        vh.Clear();
        var width = rectTransform.rect.width;
        var height = rectTransform.rect.height;
        var bottomLeft = - rectTransform.pivot;
        bottomLeft.x *= width;
        bottomLeft.y *= height;

        var listLength = values.Count;
        var isStart = _startIsActive;
        // Values [0, 0.3, 1] with startIsActive true give a full-height block over 0..0.3, then a
        // 0.4..0.6 band over 0.3..1.
        for (var i = 0; i < listLength - 1; i++)
        {
            var prevX = values[i];
            var prevY = isStart ? 0f : 0.4f;
            var nextX = values[i + 1];
            var nextY = isStart ? 1f : 0.6f;
            var min = bottomLeft + new Vector2(prevX * width, prevY * height);
            var max = bottomLeft + new Vector2(nextX * width, nextY * height);
            // The UVs equal the normalised coordinates, so a texture spans the whole rect and is
            // not stretched per segment.
            AddQuad(vh, min, max, new Vector2(prevX, prevY), new Vector2(nextX, nextY));
            isStart = !isStart;
        }
    }

    /// <summary>
    /// Vertex positions scale with the rect's size, so any resize needs a rebuild.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        SetVerticesDirty();
        SetMaterialDirty();
    }
}
