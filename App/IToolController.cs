/// <summary>
/// Holds the current shape tool and an edit mode flag. SetShapeTool picks a tool type with a
/// parameterless constructor and a shape class, with done and cancel callbacks, optional initial
/// data and an on flag. CancelTool or CompleteTool ends it.
/// </summary>
public interface IToolController
{
	ShapeTool CurrentTool { get; }
	bool EditMode { get; }

	void CancelTool();
	void CompleteTool(IShapeData result);
	void SetShapeTool<TTool, TShape>(System.Action<TShape> onDone, System.Action onCancel = null, TShape initialData = null, bool isOn = true) where TTool : ShapeTool, new() where TShape : class, IShapeData, new();
}
