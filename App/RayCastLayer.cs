using UnityEngine;

/// <summary>
/// Layer masks for scene raycasts, named by what the cast is for.
/// </summary>
public enum RayCastLayer
{
	/// <summary>
	/// Placing an annotation hits every layer that Unity raycasts by default.
	/// </summary>
	Annotation = Physics.DefaultRaycastLayers,
}
