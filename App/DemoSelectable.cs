/*
 * Serializable sample selectable whose name, groups and availability are set in the inspector;
 * groups default to "Default" and ToString returns the name.
 */
using System;
using UnityEngine;

[Serializable]
public class DemoSelectable : ISelectable
{
	public bool IsAvailable;

	public string GroupName = "Default";
	public string SubGroupName = "Default";

	[field: SerializeField]
	public string SelectableName { get; set; }

	public string SelectableType => "Demo Object";

	#region Other

	public override string ToString()
	{
		return SelectableName;
	}

	#endregion
}
