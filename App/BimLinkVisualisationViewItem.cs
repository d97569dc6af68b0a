/*
 * Marks a style's position in the scene: either a point with a line drawn back to a default
 * position, or, for swipe styles, a direction object rescaled every frame so it keeps a steady
 * size on screen. SetStyle picks the mode and records the default position; LateUpdate then
 * rescales and moves the line's far end. It implements the selection and transform interfaces but
 * ignores transform callbacks.
 */
using UnityEngine;
using Zenject;

public class BimLinkVisualisationViewItem : MonoBehaviour, IBimLinkVisualisationViewItem
{
	[Inject] private readonly IMainCamera _mainCamera;
	private const float _scaleFactor = 0.25f;
	private Vector3 _defaultPosition;

	public Feature Feature => Features.BIMStyles;
	public ISelectable Selectable => this;
	public string SelectableName => "Visualisation Transform";
	public string SelectableType => "Visualisation";


	[field: Header("Style Objects")]
	[field: SerializeField] public GameObject PointObject { get; private set; }
	[field: SerializeField] public GameObject DirectionObject { get; private set; }

	[field: Header("Line Renderer")]
	[field: SerializeField] public LineRenderer LineRenderer { get; private set; }
	
	/// <summary>
	/// Returns the renderers of whichever style object is active, falling back to all child
	/// renderers, inactive ones included, when neither is active in the hierarchy.
	/// </summary>
	public Renderer[] Renderers => PointObject.activeInHierarchy
		? PointObject.GetComponentsInChildren<Renderer>()
		: DirectionObject.activeInHierarchy ? DirectionObject.GetComponentsInChildren<Renderer>() : transform.GetComponentsInChildren<Renderer>(true);

	protected virtual void Awake()
	{
		// The line's first point stays at the local origin; only its second point is moved, in
		// LateUpdate.
		LineRenderer.SetPosition(0, Vector3.zero);
		Hide();
	}

	public void Show() => gameObject.SetActive(true);

	public void Hide() => gameObject.SetActive(false);

	public void SetStyle(AnimatedStyleData animatedStyleData, Vector3 defaultPosition)
	{
		// Scale is reset because Scale may have changed it while the direction object was active.
		transform.localScale = Vector3.one;

		_defaultPosition = defaultPosition;
		PointObject.SetActive(animatedStyleData is not SwipeStyleData);

		DirectionObject.SetActive(animatedStyleData is SwipeStyleData);

		LineRenderer.enabled = animatedStyleData is not SwipeStyleData;
	}

	protected virtual void LateUpdate()
	{
		if (_mainCamera == null)
			return;

		if (DirectionObject.activeInHierarchy)
		{
			Scale();
		}

		if (LineRenderer.enabled)
		{
			// The stored world position is converted to local space every frame, so the line runs
			// back to that fixed point as this object moves.
			LineRenderer.SetPosition(1, transform.InverseTransformPoint(_defaultPosition));
		}
	}

	private void Scale()
	{
		var distance = Vector3.Distance(_mainCamera.Camera.transform.position, transform.position);

		// Both branches give the visible half-height times 0.25: perspective at distance 10 with a
		// 60° field of view gives 10 × tan(30°) ≈ 5.77, × 0.25 ≈ 1.44; orthographic size 5 gives
		// 1.25.
		var orthographicScale = _mainCamera.Camera.orthographic
			? _mainCamera.Camera.orthographicSize * _scaleFactor
			: distance * Mathf.Tan(_mainCamera.Camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * _scaleFactor;

		transform.localScale = Vector3.one * orthographicScale;
	}

	void ITransformableObject.BeginTransforming()
	{
		// for now visualisation can not be transformed
	}

	void ITransformableObject.EndTransforming()
	{
		// for now visualisation can not be transformed
	}

	void ITransformableObject.OnTransformed()
	{
		// for now visualisation can not be transformed
	}

	Transform IHasTransform.transform => transform;
}
