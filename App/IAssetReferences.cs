/*
 * Contract exposing an annotation prefab, a location marker prefab, a highlight material and
 * selection colours, with separate colours for single and multiple sub-selection.
 */
using Quanovia.Runtime.Features.Annotations;
using UnityEngine;

public interface IAssetReferences
{
    AnnotationObjectBase AnnotationItemPrefab { get; }
    Material SubSelectionHighlightMaterial { get; }
    Color SelectionColor { get; }
    Color SingleSubSelectionColor { get; }
    Color MultiSubSelectionColor { get; }
    LocationMarkerView LocationMarkerPrefab { get; }
}
