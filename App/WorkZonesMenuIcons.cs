/*
 * Serializable set of three textures, one per work zone shape, used by the work-zones menu to
 * choose item icons.
 */
using UnityEngine;
using Deets;

[System.Serializable]
public class WorkZonesMenuIcons
{
	[field: SerializeField] public TextureFieldData Box { get; private set; }
	[field: SerializeField] public TextureFieldData Cylinder { get; private set; }
	[field: SerializeField] public TextureFieldData Polygon { get; private set; }
}
