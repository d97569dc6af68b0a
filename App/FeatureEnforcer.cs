/*
 * Extension methods that limit UI elements, actions and data providers to what a feature's level
 * permits. A level below Full makes things read-only or non-interactive. Hide, or Read when asked,
 * destroys GameObjects, and providers and transformables come back null when their feature's level
 * is too low.
 */
using UnityEngine;
using UnityEngine.UI;
using WinDocky;

public static class FeatureEnforcer
{
	/// <summary>
	/// Keeps the action's name but drops its callback.
	/// </summary>
	public static void Enforce(this Feature feature, ref NamedAction namedAction)
	{
		if (feature.Level < FeatureLevel.Full)
		{
			namedAction = namedAction.WithAction(null);
		}
	}

	public static void Enforce(this Feature feature, GameObject gameObject, bool hideOnReadonly = false)
	{
		if (feature.Level == FeatureLevel.Hide || (hideOnReadonly && feature.Level == FeatureLevel.Read))
		{
			Object.Destroy(gameObject);
		}
	}

	/// <summary>
	/// Rebuilds the field with isReadOnly set to true, copying its other members.
	/// </summary>
	public static void Enforce(this Feature feature, ref Deets.EventfulField eventfulField)
	{
		if (feature.Level < FeatureLevel.Full)
		{
			eventfulField = new Deets.EventfulField(eventfulField.Name, eventfulField.Value, isReadOnly: true, eventfulField.OnClick, eventfulField.ViewTypeHint);
		}
	}

	public static void Enforce(this Feature feature, Selectable selectable)
	{
		feature.Level.Enforce(selectable);
	}

	public static void Enforce(this FeatureLevel feature, Selectable selectable)
	{
		if (feature < FeatureLevel.Full)
		{
			// TBToggleBinary is matched first so that its own SetInteractable is called.
			if (selectable is TBToggleBinary toggleBinary)
			{
				toggleBinary.SetInteractable(interactable: false);
			}
			else
			{
				selectable.SetInteractable(interactable: false);
			}
		}
	}

	public static void Enforce(this Feature feature, Deets.FieldView fieldView)
	{
		if (feature.Level < FeatureLevel.Full)
		{
			fieldView.FieldIsInteractable = false;
		}
	}

	/// <summary>
	/// Returns overrides built from the item data when the level is below Full, and null otherwise.
	/// </summary>
	public static Deets.ReadonlyFieldOverrides Enforce(this Feature feature, Deets.IItemData itemData)
	{
		if (feature.Level < FeatureLevel.Full)
		{
			return new Deets.ReadonlyFieldOverrides(itemData);
		}
		return null;
	}

	/// <summary>
	/// Providers need at least Read, while transformables below need Full.
	/// </summary>
	public static IInspectorDataProvider Enforce(this IInspectorDataProvider provider)
	{
		if (provider.Feature.Level < FeatureLevel.Read)
		{
			return null;
		}
		return provider;
	}

	public static ITransformableObject Enforce(this ITransformableObject transformable)
	{
		if (transformable.Feature.Level < FeatureLevel.Full)
		{
			return null;
		}
		return transformable;
	}
}
