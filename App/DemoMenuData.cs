/*
 * Holds inspector-set icons and sample selectables for the demo menu; the controller edits this
 * same list.
 */
using System.Collections.Generic;
using UnityEngine;

public class DemoMenuData : MonoBehaviour
{
	[field: SerializeField]
	public Texture2D[] Icons { get; private set; }

	[field: SerializeField]
	public List<DemoSelectable> Selectables { get; private set; }
}
