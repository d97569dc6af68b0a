/*
 * Lets an inspector byte drive the flag bits of a SubObjectRenderFlags texture on this mesh, with
 * every vertex pointing at one instance.
 */
using UnityEngine;

public class SubObjectRenderFlagsTest : MonoBehaviour
{
	public byte flag;
	SubObjectRenderFlags _flags;
	byte _lastFlag;

	private void Awake()
	{
		_flags = new SubObjectRenderFlags(128 * 128);

		var mesh = GetComponent<MeshFilter>().mesh;
		var meshData = new Vector2[mesh.vertexCount];
		for (int i = 0; i < mesh.vertexCount; i++)
		{
			//And try changing the instance id
			meshData[i] = _flags.InstanceIdToUv(0);
		}

		mesh.uv2 = meshData;

		var meshRenderer = GetComponent<MeshRenderer>();
		var material = meshRenderer.material;
		_flags.ApplyToMaterial(material);

	}

	private void Update()
	{
		// Clears the old bits on all instances before setting the new ones, so only the current
		// value stays applied.
		if (_lastFlag != flag)
		{
			if (_lastFlag > 0)
				_flags.RemoveFlag(_lastFlag);
			if (flag > 0)
				_flags.AddFlag(flag);
			_lastFlag = flag;
		}
	}
}
