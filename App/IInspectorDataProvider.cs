/// <summary>
/// Supplies inspector data for the Feature it names.
/// </summary>
public interface IInspectorDataProvider {
	Feature Feature { get; }
	void ProvideData(InspectorData data);
}
