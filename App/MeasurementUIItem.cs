/*
 * Label for a measurement value. The text is prefixed with a tilde and shown next to an axis
 * letter, with a red, green or blue background for X, Y or Z.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class MeasurementUIItem : MonoBehaviour, IMeasurementUIItem
{
	[SerializeField]
	private Image backgroundImage = null;

	[SerializeField]
	private TMP_Text labelText = null;

	[SerializeField]
	private TMP_Text axisCharacter = null;


	public void SetText(SnapAxis axis, string text)
	{
		labelText.text = "~" + text;
		
		if (axis == SnapAxis.None)
		{
			// With no axis the letter is D and the background keeps whatever colour it had before.
			axisCharacter.text = "D";
			return;
		}
		axisCharacter.text = axis.ToString();

		switch (axis)
		{
			case SnapAxis.X:
				backgroundImage.color = Color.red;
				return;

			case SnapAxis.Y:
				backgroundImage.color = Color.green;
				return;

			case SnapAxis.Z:
				backgroundImage.color = Color.blue;
				return;
		}
	}

	/// <summary>
	/// A custom label always uses the blue background.
	/// </summary>
	public void SetText(string label, string text)
	{
		labelText.text = "~" + text;
		backgroundImage.color = Color.blue;
		axisCharacter.text = label;
	}
}
