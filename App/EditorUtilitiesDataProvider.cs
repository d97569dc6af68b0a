/*
 * Fills EditorUtilitiesData for any non-empty selection. It records the targets' runtime types
 * through a MixedValue and, when exactly one target is selected, stores that object so its own
 * fields are listed too.
 */
using System.Collections.Generic;

public class EditorUtilitiesDataProvider : IInspectorDataProvider
{
	public Feature Feature => Feature.Full;

	public void ProvideData(InspectorData data)
	{
		if (data.Targets.Count <= 0)
			return;

		var component = data.GetOrCreate<EditorUtilitiesData>();

		ProvideObjectType(component.Value, data.Targets);
		ProvideSelectObject(component.Value, data.Targets);

		if (data.Targets.TryGetOnlyOne(out var target))
		{
			component.Value.Object.Value = target;
		}
	}

	private void ProvideObjectType(EditorUtilitiesData utilities, IReadOnlyList<object> targets)
	{
		var type = new MixedValue<System.Type>();
		foreach (var target in targets)
		{
			// Each target's type is fed into one MixedValue, and its string form goes into
			// ObjectType.
			type.SetValue(target.GetType());
		}

		utilities.ObjectType.Value = type.ToString();
	}

	private void ProvideSelectObject(EditorUtilitiesData utilities, IReadOnlyList<object> targets)
	{
	}
}
