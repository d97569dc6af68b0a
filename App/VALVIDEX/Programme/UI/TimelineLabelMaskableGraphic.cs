/*
 * Draws a row of full-height vertical bars, one per colour in the list passed to SetQuads,
 * starting at the rect's left edge. The bars are rebuilt when the list is replaced or the rect is
 * resized.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VALVIDEX.Programme.UI
{
    public class TimelineLabelMaskableGraphic : MaskableGraphic
    {
        private List<Color> _parentColours = new List<Color>();

        public void SetQuads(List<Color> colors)
        {
            // Keeps the caller's list reference, so later edits to that list show only on the next
            // mesh rebuild.
            _parentColours = colors;

            SetVerticesDirty();
            SetMaterialDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            // A null or empty list draws no bars.
            if (_parentColours.IsNullOrEmpty())
                return;

            var width = rectTransform.rect.width;
            var barWidth = 3f;
            var barGap = 5f;
            var height = rectTransform.rect.height;
            // Shifts from the pivot to the bottom-left corner, so bar x positions count from the
            // rect's left edge.
            var bottomLeft = new Vector2(-rectTransform.pivot.x * width, -rectTransform.pivot.y * height);

            for (var i = 0; i < _parentColours.Count; i++)
            {
                // Bars are 3 units wide with a 5-unit gap, so bar i spans i*8 to i*8+3; the third
                // bar, i = 2, covers 16 to 19. Bars beyond the rect's width are still added.
                var leftBarX = i * (barWidth + barGap);
                var rightBarX = leftBarX + barWidth;

                AddQuad(
                    vh,
                    bottomLeft,
                    new Vector2(leftBarX, 0),
                    new Vector2(rightBarX, height),
                    new Vector2(leftBarX / width, 0),
                    new Vector2(rightBarX / width, 1),
                    _parentColours[i]);
            }
        }

        private void AddQuad(VertexHelper vh, Vector2 bottomLeft, Vector2 corner1, Vector2 corner2, Vector2 uv1,
            Vector2 uv2, Color barColor)
        {
            int vertCount = vh.currentVertCount;

            var template = new UIVertex() { color = barColor };

            // Vertex positions
            var vertexPositions = new Vector2[]
            {
                new Vector2(bottomLeft.x + corner1.x, bottomLeft.y + corner1.y),
                new Vector2(bottomLeft.x + corner1.x, bottomLeft.y + corner2.y),
                new Vector2(bottomLeft.x + corner2.x, bottomLeft.y + corner2.y),
                new Vector2(bottomLeft.x + corner2.x, bottomLeft.y + corner1.y)
            };

            // Corresponding UV coordinates
            var uvCoordinates = new Vector2[]
            {
                new Vector2(uv1.x, uv1.y),
                new Vector2(uv1.x, uv2.y),
                new Vector2(uv2.x, uv2.y),
                new Vector2(uv2.x, uv1.y)
            };

            for (var i = 0; i < 4; i++)
            {
                template.position = vertexPositions[i];
                template.uv0 = uvCoordinates[i];
                vh.AddVert(template);
            }

            // Corners run bottom-left, top-left, top-right, bottom-right, all shifted by
            // bottomLeft, so triangles 0-1-2 and 0-2-3 cover the bar with the same winding.
            vh.AddTriangle(vertCount, vertCount + 1, vertCount + 2);
            vh.AddTriangle(vertCount, vertCount + 2, vertCount + 3);
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            SetVerticesDirty();
            SetMaterialDirty();
        }
    }
}
