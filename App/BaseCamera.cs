/*
 * Caches the Camera on the same object, filling it in the editor, and sets its event mask to 0 on
 * Awake so no layer triggers mouse events through it.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class BaseCamera : MonoBehaviour, IBaseCamera
{
	[field: SerializeField] public Camera Camera { get; private set; }

	protected virtual void
		OnValidate()
	{
		if (Camera == null) {
			Camera = GetComponent<Camera>();
		}
	}

	protected virtual void
		Awake()
	{
		Camera.eventMask = 0;
	}
}
