/*
 * Deletes selected shapes by calling Remove on each one, and words the confirmation title with a
 * fixed plural.
 */
using System.Collections.Generic;
using System.Linq;
using Deets;

public class ShapeDeleteController : DeleteHandler<IShapeData>, IShapeDeleteController
{
    public override DeletePriority Priority => DeletePriority.Shapes;
    public override Feature Feature => Features.Shapes;

    public ShapeDeleteController(IDeleteManager deleteManager, IShapeSelection shapeSelection) : base(deleteManager, shapeSelection)
    {
    }

    protected override void OnDelete(IEnumerable<IShapeData> shapes)
    {
        foreach (var shape in shapes)
        {
            shape.Remove();
        }
    }

    /// <summary>
    /// Example: one shape named Zone gives "Delete Zone?", and four shapes give "Delete 4 Shapes?",
    /// whatever type name the first item reports.
    /// </summary>
    protected override string GetDeleteConfirmationTitle(IEnumerable<ISelectable> filteredItems)
    {
        var list = filteredItems.ToList();
        if (list.Count == 1)
        {
            return $"{DeleteVerb} {list[0].SelectableName}?";
        }

        return $"{DeleteVerb} {list.Count} Shapes?";
    }
}
