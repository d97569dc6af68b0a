/*
 * Draws a timeline row as one UI mesh. Callers fill a list of Bar records between BeginAddBars and
 * EndAddBars, and EndAddBars marks the graphic dirty so Unity later calls OnPopulateMesh to
 * rebuild the vertices. Each bar's area is multiplied by the rect width, so it is a horizontal
 * fraction of the row. A bar is drawn as a flag when it has no length, as an inset nine-slice quad
 * when it is a mob bar, and otherwise through AddBar with an optional selection outline, parent
 * fangs and edit handles. The static quad helpers append vertices and triangles straight to the
 * VertexHelper, and the drawing order relies on later triangles covering earlier ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimelineBarMaskableGraphic : MaskableGraphic
{
    /// <summary>
    /// Vertical insets from the row's bottom and top edges in local units: ordinary bars use
    /// YPadding, WBS bars UnselectedYPadding, mob bars MobYPadding and edit handles EditYPadding.
    /// FangHeight is how far parent fangs reach below the row's bottom edge.
    /// </summary>
    private const float YPadding = 1;
    private const float EditYPadding = 3;
    private const float UnselectedYPadding = 6;
    private const float MobYPadding = 7;
    private const float FangHeight = 3.5f;
    /// <summary>
    /// SelectedColor fills the enlarged quad behind a selected bar and the outline behind its
    /// fangs, so it shows as a border SelectedPadding wide; HandleColour fills the two edit
    /// handles.
    /// </summary>
    private static readonly Color SelectedColor = new Color32(77, 177, 73, 255);
    private static readonly Color HandleColour = new Color32(255, 183, 124, 255);
    /// <summary>
    /// Both are set by BeginAddBars and read while the mesh is built, so they apply to every bar of
    /// the current batch.
    /// </summary>
    private bool _isEditing;
    private float _pixelTolerance;
    /// <summary>
    /// Extra size added on each side of a selected bar for its outline quad, and the outward offset
    /// used for the fang outlines.
    /// </summary>
    [field: SerializeField] public float SelectedPadding { get; private set; } = 2;
    [field: SerializeField] public Sprite Sprite { get; private set; }
    /// <summary>
    /// Without a sprite the white texture is used, so each quad shows its vertex colour as a flat
    /// fill.
    /// </summary>
    public override Texture mainTexture => Sprite != null ? Sprite.texture : Texture2D.whiteTexture;

    /// <summary>
    /// The order of this list is the drawing order, apart from the first selected ranged bar, which
    /// OnPopulateMesh moves to the end.
    /// </summary>
    private readonly System.Collections.Generic.List<Bar> Bars = new();
    
    public struct Bar
    {
        /// <summary>
        /// Start and end as fractions of the row width; drawing multiplies them by the rect width
        /// to get local x.
        /// </summary>
        public Range<double> area;
        public bool isSelected;
        public bool isWBS;
        public bool isEditable;
        public bool isMob;
        public bool isSelectable;
        public bool isParent;
        public Color color;
        /// <summary>
        /// False only for a task whose area has zero size; such bars are drawn as a flag at their
        /// midpoint instead of a bar.
        /// </summary>
        public bool hasRange;

        public Bar(TaskTimelineBar task)
        {
            isWBS = task.IsWBS;
            isMob = false;
            area = task.TaskRange;
            isSelected = task.IsSelected;
            isEditable = task.IsEditable;
            isSelectable = task.IsSelectable;
            isParent = task.IsParent;
            color = task.Color;
            hasRange = area.Size() > 0;
        }

        /// <summary>
        /// Resource bars are never editable and are always selectable and ranged; this is the only
        /// constructor that can set isMob to true.
        /// </summary>
        public Bar(ResourceTimelineBar resource)
        {
            isWBS = resource.IsWBS;
            isMob = resource.IsMob;
            area = resource.Area;
            isSelected = resource.IsSelected;
            isEditable = false;
            isSelectable = true;
            isParent = resource.IsParent;
            color = resource.Color;
            hasRange = true;
        }

        /// <summary>
        /// Stream bars are plain ranged bars: never WBS, mob, parent or editable.
        /// </summary>
        public Bar(StreamTimelineBar stream)
        {
            isWBS = false;
            isMob = false;
            area = stream.Area;
            isSelected = stream.IsSelected;
            isEditable = false;
            isSelectable = true;
            isParent = false;
            color = stream.Color;
            hasRange = true;
        }
    }

    /// <summary>
    /// Starts a new batch by clearing earlier bars and fixing the edit mode and handle width for
    /// every bar added until EndAddBars.
    /// </summary>
    public void BeginAddBars(bool isEditing = false, float pixelTolerance = 0)
    {
        _isEditing = isEditing;
        _pixelTolerance = pixelTolerance;
        Bars.Clear();
    }

    public void AddBar(Bar bar)
    {
        Bars.Add(bar);
    }

    /// <summary>
    /// Marks vertices and material dirty so the mesh is rebuilt from the new list. Bars added
    /// without this call stay hidden until the graphic is dirtied again.
    /// </summary>
    public void EndAddBars()
    {
        SetVerticesDirty();
        SetMaterialDirty();
    }

    /// <summary>
    /// Returns the live list rather than a copy, so it reflects later BeginAddBars and AddBar
    /// calls.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Bar> GetBars()
    {
        return Bars;
    }
    
    /// <summary>
    /// The mesh is always cleared first, so with no bars the row is left empty.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        if (Bars.IsNullOrEmpty()) return;
        
        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;
        
        // Pivot times negative size gives the bottom-left corner relative to the pivot, which is
        // the origin of the vertex space. For example, pivot (0.5, 0.5) on a 200 by 20 rect gives
        // (-100, -10).
        Vector2 bottomLeftCorner = rectTransform.pivot;
        bottomLeftCorner.x *= -width;
        bottomLeftCorner.y *= -height;

        // Only the first selected bar among ranged non-mob bars is deferred, so its outline is
        // drawn over neighbouring bars; any further selected bars are drawn in list order.
        int indexOfBarToPlaceLast = -1;
        for (int i = 0; i < Bars.Count; i++)
        {
            var bar = Bars[i];
            if (!bar.hasRange)
            {
                // The flag is centred at the area's midpoint and half the row height, with a pole
                // three quarters of the row height. For example, an area of 0.4 to 0.4 on a 500
                // wide row puts it at x 200.
                AddFlag(
                    vh, 
                    bottomLeftCorner + Double2((bar.area.min + bar.area.max) * width / 2, height / 2f), 
                    height * 0.75f, 
                    3f,
                    bar.color);
            }
            else if (bar.isMob)
            {
                // Mob bars skip selection, fangs and handles and are inset by MobYPadding at top
                // and bottom.
                Add9SliceQuad(vh, Sprite, 
                    bottomLeftCorner + Double2(bar.area.min * width, MobYPadding),
                    bottomLeftCorner + Double2(bar.area.max * width, height - MobYPadding), 
                    bar.color);
            }
            else
            {
                if (indexOfBarToPlaceLast == -1 && bar.isSelected)
                    indexOfBarToPlaceLast = i;
                else
                    AddBar(vh, width, height, bottomLeftCorner, bar);
            }
        }

        if (indexOfBarToPlaceLast >= 0)
        {
            AddBar(vh, width, height, bottomLeftCorner, Bars[indexOfBarToPlaceLast]);
        }
    }

    private void AddBar(VertexHelper vh, float width, float height, Vector2 bottomLeftCorner, Bar bar)
    {
        // WBS bars are thinner, inset 6 instead of 1 from top and bottom.
        float yPadding = bar.isWBS ? UnselectedYPadding : YPadding;

        // The outline is drawn first and is larger by SelectedPadding on every side, so the main
        // bar drawn last covers its middle and leaves a border.
        if (bar.isSelected)
        {
            Add9SliceQuad(vh, Sprite, 
                local(bar.area.min * width - SelectedPadding, yPadding - SelectedPadding), 
                local(bar.area.max * width + SelectedPadding, height - yPadding + SelectedPadding), 
                SelectedColor);
        }

        // Fangs start FangHeight below the row's bottom edge and rise to mid height at both ends
        // of the bar.
        if (bar.isParent)
            AddFangs(vh, 
                local(bar.area.min * width, -FangHeight), 
                local(bar.area.max * width, height * 0.5f), height, 
                bar.color,
                bar.isSelected);

        if (bar.isEditable && _isEditing)
        {
            // extensionWidth converts _pixelTolerance local units into a fraction of the row, so
            // multiplying back by width gives a handle _pixelTolerance wide. For example, a
            // tolerance of 8 on a 400 wide row gives 0.02, which is 8 units left of min and right
            // of max.
            float barExtentionPixelCount = 1f / rectTransform.rect.width;
            float extensionWidth = _pixelTolerance * barExtentionPixelCount;

            Add9SliceQuad(vh, Sprite, 
                local((bar.area.min - extensionWidth) * width, EditYPadding),
                local((bar.area.min) * width, height - EditYPadding),
                HandleColour);

            Add9SliceQuad(vh, Sprite, 
                local((bar.area.max) * width, EditYPadding),
                local((bar.area.max + extensionWidth) * width, height - EditYPadding),
                HandleColour);
        }

        // The main bar is added last so it covers the outline's middle and the upper part of the
        // fangs; the handles lie outside it.
        Add9SliceQuad(vh, Sprite,
            local(bar.area.min * width, yPadding), 
            local(bar.area.max * width, height - yPadding), 
            bar.color
        );

        // Offsets a position from the bottom-left corner and narrows the doubles to floats.
        Vector2 local(double x, double y) => bottomLeftCorner + Double2(x, y);
    }

    /// <summary>
    /// Appends the corners in the order corner1, (corner1.x, corner2.y), corner2, (corner2.x,
    /// corner1.y) with matching UVs, joined as two triangles that share the corner1 to corner2
    /// diagonal. index is read first so the triangles point at the four new vertices even when the
    /// helper already holds other shapes.
    /// </summary>
    public static void AddQuad(VertexHelper vh, Vector2 corner1, Vector2 corner2, Vector2 uv1, Vector2 uv2, Color color)
    {
        int index = vh.currentVertCount;

        vh.AddVert(new UIVertex { position = corner1, uv0 = uv1, color = color });
        vh.AddVert(new UIVertex { position = new Vector3(corner1.x, corner2.y), uv0 = new Vector4(uv1.x, uv2.y), color = color });
        vh.AddVert(new UIVertex { position = corner2, uv0 = uv2, color = color });
        vh.AddVert(new UIVertex { position = new Vector3(corner2.x, corner1.y), uv0 = new Vector4(uv2.x, uv1.y), color = color });

        vh.AddTriangle(index, index + 1, index + 2);
        vh.AddTriangle(index, index + 2, index + 3);
    }

    /// <summary>
    /// Splits the rect into nine quads so the sprite's border strips keep their size in local units
    /// while only the middle stretches. border holds left, bottom, right and top in texture pixels.
    /// </summary>
    public static void Add9SliceQuad(VertexHelper vh, Sprite sprite, Vector2 corner1, Vector2 corner2, Color color)
    {
        // Without a sprite, a single quad with the full 0 to 1 UV range is drawn.
        if (sprite == null)
        {
            AddQuad(vh, corner1, corner2, Vector2.zero, Vector2.one, color);
            return;
        }

        Vector4 border = sprite.border;

        Vector2 innerMin = corner1;
        innerMin.x += border.x;
        innerMin.y += border.y;
        Vector2 innerMax = corner2;
        innerMax.x -= border.z;
        innerMax.y -= border.w;
        
        // When the borders exceed the size, the inner edges collapse onto the centre so the corner
        // pieces meet instead of overlapping. For example, a 10 wide quad with 8 unit left and
        // right borders puts both inner x edges at corner1.x + 5.
        if (innerMin.x > innerMax.x)
        {
            innerMin.x = innerMax.x = (corner1.x + corner2.x) * 0.5f;
        }
        
        if (innerMin.y > innerMax.y)
        {
            innerMin.y = innerMax.y = (corner1.y + corner2.y) * 0.5f;
        }
        
        Texture2D texture = sprite.texture;
        Vector2 innerUVMin = new Vector2(0, 0);
        Vector2 innerUVMax = new Vector2(1, 1);
        
        // Inner UVs are the borders as fractions of the whole texture, measured inward from 0 and
        // from 1.
        innerUVMin.x += border.x / texture.width;
        innerUVMin.y += border.y / texture.height;
        innerUVMax.x -= border.z / texture.width;
        innerUVMax.y -= border.w / texture.height;
        
        // With corner1 as the lower-left, the quads are drawn in this order: centre, then the
        // bottom-left, bottom-right, top-left and top-right corners, then the bottom, top, left
        // and right edge strips.
        AddQuad(vh, innerMin, innerMax, innerUVMin, innerUVMax, color);
        AddQuad(vh, corner1, innerMin, Vector2.zero, innerUVMin, color);
        AddQuad(vh, new Vector2(innerMax.x, corner1.y), new Vector2(corner2.x, innerMin.y), new Vector2(innerUVMax.x, 0), new Vector2(1, innerUVMin.y), color);
        AddQuad(vh, new Vector2(corner1.x, innerMax.y), new Vector2(innerMin.x, corner2.y), new Vector2(0, innerUVMax.y), new Vector2(innerUVMin.x, 1), color);
        AddQuad(vh, innerMax, corner2, innerUVMax, Vector2.one, color);
        AddQuad(vh, new Vector2(innerMin.x, corner1.y), new Vector2(innerMax.x, innerMin.y), new Vector2(innerUVMin.x, 0), new Vector2(innerUVMax.x, innerUVMin.y), color);
        AddQuad(vh, new Vector2(innerMin.x, innerMax.y), new Vector2(innerMax.x, corner2.y), new Vector2(innerUVMin.x, innerUVMax.y), new Vector2(innerUVMax.x, 1), color);
        AddQuad(vh, new Vector2(corner1.x, innerMin.y), new Vector2(innerMin.x, innerMax.y), new Vector2(0, innerUVMin.y), new Vector2(innerUVMin.x, innerUVMax.y), color);
        AddQuad(vh, new Vector2(innerMax.x, innerMin.y), new Vector2(corner2.x, innerMax.y), new Vector2(innerUVMax.x, innerUVMin.y), new Vector2(1, innerUVMax.y), color);
    }

    public void AddFangs(VertexHelper vh, Vector2 corner1, Vector2 corner2, float height, Color color, bool isSelected)
    {
        Vector2 uv = new Vector2(0.5f, 0.5f);
        // Fang width is half the row height, capped at the bar's width so a fang never passes the
        // opposite end. For example, a height of 20 on a 6 wide bar gives 6.
        float fangWidth = Mathf.Min(height * 0.5f, corner2.x - corner1.x);

        // Each fang has a vertical edge at the bar end from corner1.y up to corner2.y, a flat top
        // at corner2.y reaching fangWidth inward, and a slanted edge between them.
        AddFangTriangle(vh, corner1, new Vector2(corner1.x, corner2.y), new Vector2(corner1.x + fangWidth, corner2.y), uv, color, isSelected);
        AddFangTriangle(vh, new Vector2(corner2.x, corner1.y), corner2, new Vector2(corner2.x - fangWidth, corner2.y), uv, color, isSelected);
    }

    void AddFangTriangle(VertexHelper vh, Vector2 one, Vector2 two, Vector2 center, Vector2 uv, Color color, bool isSelected)
    {
        if (isSelected)
        {
            // xSign is -1 for the left fang and +1 for the right, so the signed padding pushes the
            // outline outward on both sides.
            float xSign = Mathf.Sign(one.x - center.x);
            float outerSelectedPadding = xSign * SelectedPadding;
            Vector2 outerOne = two;
            Vector2 outerCenter = center;
            // outerVector is the slanted edge turned a quarter turn. Moving center along it by the
            // signed padding shifts a copy of that edge outward.
            Vector2 fangVector = one - center;
            Vector2 outerVector = new Vector2(fangVector.y, -fangVector.x).normalized;
            outerOne.x += outerSelectedPadding;
            outerCenter += outerVector * outerSelectedPadding;
            // Passes the vertical line through outerOne and the shifted slanted edge through
            // outerCenter along fangVector, each as two points, to get the third outline vertex.
            Vector2 outerOther = VALVIDEX.Utility.Trigonometry.CalculateLineIntersect2D(outerOne, outerOne + Vector2.down, outerCenter, outerCenter + fangVector);
            // The outline is added before the fang, so the fang in bar colour covers all of it
            // except the padded rim.
            AddSingleFangTriangle(vh, outerOther, outerOne, outerCenter, uv, SelectedColor);
        }

        AddSingleFangTriangle(vh, one, two, center, uv, color);
    }

    private void AddSingleFangTriangle(VertexHelper vh, Vector2 one, Vector2 two, Vector2 center, Vector2 uv, Color color)
    {
        // Indices are taken before the vertices are appended and refer to the three vertices added
        // right after. All three share one UV at the texture centre.
        int vi = vh.currentVertCount;

        vh.AddTriangle(vi, vi + 1, vi + 2);
        vh.AddVert(new UIVertex { position = one, uv0 = uv, color = color });
        vh.AddVert(new UIVertex { position = two, uv0 = uv, color = color });
        vh.AddVert(new UIVertex { position = center, uv0 = uv, color = color });
    }
    
    private void AddFlag(VertexHelper vh, Vector2 position, float poleHeight, float poleWidth, Color flagColor)
    {
        Vector2 uv = new Vector2(0.5f, 0.5f);
        
        // position is the flag's centre. With y growing upward, topLeft holds the pole's
        // lower-left corner and bottomRight its upper-right.
        Vector2 topLeft = new Vector2(position.x, position.y - poleHeight / 2);
        Vector2 bottomRight = new Vector2(position.x + poleWidth, position.y + poleHeight / 2 );
        
        var halfPoleWidth = poleWidth * 0.5f;
        
        int vi =  vh.currentVertCount;
        
        // The pennant has two vertices on the pole's centre line, at its top and its middle, and a
        // tip poleHeight left of the pole's right edge at the height between them. For example,
        // position (100, 10) with a 15 by 3 pole gives (101.5, 17.5), (101.5, 10) and (88, 13.75).
        vh.AddVert(new UIVertex { position = new Vector2(bottomRight.x - halfPoleWidth, bottomRight.y), color = flagColor, uv0 = uv});
        vh.AddVert(new UIVertex { position = new Vector2(bottomRight.x - halfPoleWidth, bottomRight.y - poleHeight / 2), color = flagColor, uv0 = uv});

        var height = (bottomRight.y + (bottomRight.y - poleHeight/2)) / 2;
        vh.AddVert(new UIVertex { position = new Vector2(bottomRight.x - poleHeight, height), color = flagColor, uv0 = uv});
        
        vh.AddTriangle(vi, vi + 1, vi + 2);

        // The pole quad uses the graphic's own color, not flagColor, with one UV at the texture
        // centre.
        AddQuad(vh, topLeft, bottomRight, uv, uv, color);
    }

    /// <summary>
    /// Swaps each axis on its own, so min ends up with the smaller x and the smaller y.
    /// </summary>
    public static void MinMaxCorners(ref Vector2 min, ref Vector2 max)
    {
        if (min.x > max.x) {(min.x, max.x) = (max.x, min.x);}
        if (min.y > max.y) {(min.y, max.y) = (max.y, min.y);}
    }

    public static Vector2 Double2(double x, double y) => new Vector2((float) x, (float) y);
    /// <summary>
    /// Bar x positions scale with the rect width, so a resize dirties the mesh through EndAddBars
    /// to redraw the same bars at the new size.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        EndAddBars();
    }
}
