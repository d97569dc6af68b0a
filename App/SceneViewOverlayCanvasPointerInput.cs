/*
 * Forwards pointer input that reaches the pointer manager at middle priority to UI elements on the
 * scene view's overlay canvases. A press raycasts every child GraphicRaycaster at the
 * scene-view-mapped position and picks the first hit that handles pointer-down as the target.
 * Later up and drag events go only to that target, and only if it implements the matching
 * interface. Each forwarded event overwrites pointer.position with the mapped position and is
 * marked used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class SceneViewOverlayCanvasPointerInput : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
	private object _target;

	[Inject]
	public readonly IPointerManager PointerManager;

	[field: SerializeField]
	public GraphicRaycaster[] GraphicRaycasters { get; private set; }

	/// <summary>
	/// One static list is shared by all instances and cleared before each raycast.
	/// </summary>
	private static readonly List<RaycastResult> RaycastResults = new List<RaycastResult>();

	protected virtual void OnValidate()
	{
		GraphicRaycasters = GetComponentsInChildren<GraphicRaycaster>(includeInactive: true);
	}

	protected virtual void OnEnable()
	{
		PointerManager.AddHandler(PointerPriority.Middle, this);
	}

	protected virtual void OnDisable()
	{
		PointerManager.RemoveHandler(PointerPriority.Middle, this);
	}

	public void OnPointerDown(PointerEventData pointer)
	{
		_target = null;
		var results = Raycast(pointer);
		foreach(var result in results)
		{
			// The position has already been mapped by Raycast, so the press position is set in
			// scene-view space.
			pointer.pressPosition = pointer.position;

			if(result.gameObject.TryGetComponent<IPointerDownHandler>(out var handler))
			{
				_target = handler;
				handler.OnPointerDown(pointer);

				pointer.Use();
				return;
			}
		}
	}

	public void OnPointerUp(PointerEventData pointer)
	{
		// The target is the handler pressed last; a press that hits none clears it.
		if(_target is IPointerUpHandler handler)
		{
			TransformIntoSceneView(pointer);

			handler.OnPointerUp(pointer);

			pointer.Use();
		}
	}

	public void OnDrag(PointerEventData pointer)
	{
		if(_target is IDragHandler handler)
		{
			TransformIntoSceneView(pointer);

			handler.OnDrag(pointer);

			pointer.Use();
		}
	}

	private List<RaycastResult> Raycast(PointerEventData pointer)
	{
		// Mapping happens before the raycasters run, because their hit tests use pointer.position.
		TransformIntoSceneView(pointer);

		RaycastResults.Clear();

		foreach(var raycaster in GraphicRaycasters)
		{
			raycaster.Raycast(pointer, RaycastResults);
		}

		return RaycastResults;
	}

	private void TransformIntoSceneView(PointerEventData pointer)
	{
		pointer.position = SceneViewArea.ScreenToSceneViewPosition(pointer.position);
	}
}
