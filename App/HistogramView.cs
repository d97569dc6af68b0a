/*
 * Draws the normalised histogram list as vertical bars across the graphic's rect, one bar per
 * entry. When the injected list changes or the rect is resized, it marks vertices and material
 * dirty so that Unity calls OnPopulateMesh.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class HistogramView : MaskableGraphic
{
    [Inject]
    IHistogram _histogramData;

    protected override void Start()
    {
        base.Start();

        if (_histogramData != null)
        {
            _histogramData.NormalisedList.OnCollectionModified += OnHistogramDataChanged;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (_histogramData != null)
        {
            _histogramData.NormalisedList.OnCollectionModified -= OnHistogramDataChanged;
        }
    }

    void OnHistogramDataChanged()
    {
        SetVerticesDirty();
        SetMaterialDirty();
    }

    /// <summary>
    /// Builds one bar as a quad: two vertices on the baseline and two at the top corners, offset
    /// from bottomLeft. Baseline vertices get uv y of 0, so the texture spans from the bottom up to
    /// the bar top.
    /// </summary>
    void AddQuad(VertexHelper vh, Vector2 bottomLeft, Vector2 corner1, Vector2 corner2, Vector2 uv1, Vector2 uv2)
    {
        var startIndex = vh.currentVertCount;

        var vertex = new UIVertex();
        vertex.color = color;

        vertex.position = new Vector2(bottomLeft.x + corner1.x, bottomLeft.y);
        vertex.uv0 = new Vector2(uv1.x, 0);
        vh.AddVert(vertex);

        vertex.position = bottomLeft + corner1;
        vertex.uv0 = uv1;
        vh.AddVert(vertex);

        vertex.position = bottomLeft + corner2;
        vertex.uv0 = uv2;
        vh.AddVert(vertex);

        vertex.position = new Vector2(bottomLeft.x + corner2.x, bottomLeft.y);
        vertex.uv0 = new Vector2(uv2.x, 0);
        vh.AddVert(vertex);

        vh.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
        vh.AddTriangle(startIndex, startIndex + 2, startIndex + 3);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        if (_histogramData == null)
            return;
        // An empty list returns after vh.Clear, so nothing is drawn.
        if (_histogramData.NormalisedList.IsNullOrEmpty())
            return;

        var width = rectTransform.rect.width;
        var height = rectTransform.rect.height;

        // There's a few tricky things to do with rect transforms we need to handle. The space can be anything we need predicatability
        // and the pivot of the rect can be anything that might not be what we want either
        var origin = new Vector2(0, 0) - this.rectTransform.pivot;
        // Scales the negated pivot into local units so bars start at the rect's bottom-left; with
        // pivot 0.5 and width 200, origin.x is -100.
        origin.x *= width;
        origin.y *= height;

        var count = _histogramData.NormalisedList.Count;
        // Each bar gets an equal slice of the width: 50 entries make each bar 0.02 of it.
        var inc = 1.0f / count;

        for (var i = 0; i < count; i++)
        {
            var x = i * inc;
            var x2 = (i + 1) * inc;

            var normalisedHeight = _histogramData.NormalisedList[i];

            // Both top corners share one height, giving flat-topped bars.
            var normalisedHeight2 = normalisedHeight;

            AddQuad(
                vh,
                origin,
                new Vector2(x * width, normalisedHeight * height),
                new Vector2(x2 * width, normalisedHeight2 * height),
                new Vector2(x, normalisedHeight),
                new Vector2(x2, normalisedHeight2));
        }
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        SetVerticesDirty();
        SetMaterialDirty();
    }
}
