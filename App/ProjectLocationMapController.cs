/*
 * Keeps a screen-space marker over the map's project location every frame, and while the project
 * data view is enabled, lets a click on the map move that location. After each accepted click, the
 * new latitude and longitude are written to the project menu view's fields. At Start they are
 * written too, and the camera is moved there.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class ProjectLocationMapController : MonoBehaviour, IPointerUpHandler, IProjectLocationMapController
{
	[SerializeField] private RectTransform _projectLocationMarker;

	[Inject] public readonly IPointerManager PointerManager;
	[Inject] public readonly IProjectLocationMap Map;
	[Inject] public readonly IProjectMenuView ProjectMenuView;

	public bool ClickToSetLocation { get; private set; } = false;
	public bool IsShowingLocationMarker
	{
		get => _projectLocationMarker.gameObject.activeSelf;
		set => _projectLocationMarker.gameObject.SetActive(value);
	}

	protected virtual void Start()
	{
		ShowPositionInFields(moveCamera: true);
		PointerManager.AddHandler(PointerPriority.Foreground, this);
	}
	protected virtual void OnDestroy()
	{
		PointerManager.RemoveHandler(PointerPriority.Foreground, this);
	}
	protected virtual void Update()
	{
		Map.GetProjectLocation(out Vector3 mapPosition);
		var screenPosition = Map.Camera.WorldToScreenPoint(mapPosition);
		var localPosition = _projectLocationMarker.parent.InverseTransformPoint(screenPosition);
		_projectLocationMarker.anchoredPosition = localPosition;
	}

	void IPointerUpHandler.OnPointerUp(PointerEventData pointer)
	{
		// Pointer releases that end a drag are ignored, so dragging does not move the location.
		if (pointer.dragging || !ClickToSetLocation)
			return;

		var ray = Map.Camera.ScreenPointToRay(pointer.position);
		if (Map.SetProjectLocation(ray))
		{
			ShowPositionInFields(moveCamera: false);
			// The event is marked used only when the ray hit the map.
			pointer.Use();
		}
	}

	public void OnProjectDataViewEnabled(bool enabled)
	{
		ClickToSetLocation = enabled;
		IsShowingLocationMarker = enabled;
	}
	private void ShowPositionInFields(bool moveCamera)
	{
		Map.GetProjectLocation(out double latitude, out double longitude);
		ProjectMenuView.SetLocation(latitude, longitude, moveCamera);
	}
}
