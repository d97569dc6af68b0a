/*
 * Interactable shape field with observable shape, editing flag and error text. SetTool passes in a
 * tool controller with done and cancel callbacks.
 */
using System;
using Deets;

public interface IShapeFieldData : IDeetsInteractableData
{
    EventfulValue<IShapeData> Shape { get; }
    EventfulValue<bool> IsEditing { get; }
    EventfulValue<string> Error { get; }

    void SetTool(IToolController toolController, Action<IShapeData> onDone, Action onCancel);
}
