/*
 * Applies a named static Features entry to this GameObject when it is enabled, destroying the
 * object when the feature calls for hiding and switching off its Toggle.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class FeatureBehaviour : MonoBehaviour
{
	[Delayed]
	public string FeatureName;

	public bool HideOnReadonly;

	public Toggle Toggle;

	/// <summary>
	/// Looks the name up among the public static fields of Features; if none matches, it logs an
	/// error and returns null.
	/// </summary>
	private Feature GetFeature()
	{
		FieldInfo field = typeof(Features).GetField(FeatureName, BindingFlags.Public | BindingFlags.Static);
		if (field == null)
		{
			Debug.LogError("Features does not contain a feature with name '" + FeatureName + "' for '" + base.name + "'.", base.gameObject);
			return null;
		}
		return field.GetValue(null) as Feature;
	}

	protected virtual void OnEnable()
	{
		Feature feature = typeof(Features).GetField(FeatureName).GetValue(null) as Feature;
		feature.Enforce(base.gameObject, HideOnReadonly);
		// Object.Destroy takes effect at the end of the frame, so the toggle can still be switched
		// off here.
		if (Toggle != null && (feature.Level == FeatureLevel.Hide || (HideOnReadonly && feature.Level == FeatureLevel.Read)))
		{
			Toggle.isOn = false;
		}
	}
}
