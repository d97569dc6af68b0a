using UnityEngine;

namespace Lorsania.Unity
{
	/// Usage: 
	/// [Layer]
	/// public int layer;
	public class LayerAttribute : PropertyAttribute
	{
    }
}
