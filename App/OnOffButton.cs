/*
 * Shows one of two graphics to reflect an on/off state and exposes the wrapped button's click
 * event. IsOn is read back from whether the on graphic is active, so it reads false when no on
 * graphic is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnOffButton : MonoBehaviour
{
	[field: SerializeField] public Button Button { get; private set; }
	[field: SerializeField] public Graphic OnGraphic { get; private set; }
	[field: SerializeField] public Graphic OffGraphic { get; private set; }

	public Button.ButtonClickedEvent onClick => Button.onClick;

	public bool IsOn
	{
		get => OnGraphic?.gameObject.activeSelf ?? false;
		set
		{
			OnGraphic?.gameObject.SetActive(value);
			OffGraphic?.gameObject.SetActive(!value);
		}
	}
}
