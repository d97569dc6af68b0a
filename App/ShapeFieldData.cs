/*
 * Holds a shape field's shape, editing flag and error text as eventful values. It starts editing
 * by asking the tool controller for a TTool that works on TShape, seeded with the current shape.
 */
using Deets;
using System;

public class ShapeFieldData<TTool, TShape> : IShapeFieldData
    where TTool : ShapeTool, new()
    where TShape : class, IShapeData, new()
{
    public EventfulValue<IShapeData> Shape { get; }
    public EventfulValue<bool> IsEditing { get; }
    public EventfulValue<string> Error { get; }

    public ShapeFieldData(IShapeData shape = null, bool isEditing = false, string error = null)
    {
        Shape = new EventfulValue<IShapeData>(shape);
        IsEditing = new EventfulValue<bool>(isEditing);
        Error = new EventfulValue<string>(error);
    }

    public void SetTool(
        IToolController toolController,
        Action<IShapeData> onDone,
        Action onCancel)
    {
        // Shape.Value as TShape passes null when the stored shape is of another type.
        toolController.SetShapeTool<TTool, TShape>(
            onDone,
            onCancel,
            Shape.Value as TShape
        );
    }
}
