/*
 * Manages the UI panel that shows the scene camera. It keeps one static Instance, plus a static
 * main camera and render texture, so static callers can reach the active area. While it is
 * enabled, it hides the background Image of the enclosing Panel and restores it on layout changes
 * or on disable. It draws letterbox bars where the camera viewport leaves the panel uncovered. It
 * also converts screen positions into the scene-view space used by overlay input.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using WinDocky;
using Image = UnityEngine.UI.Image;

public class SceneViewArea : MonoBehaviour
{
	/// <summary>
	/// Static, so the same main camera is shared across instances; it is looked up on enable and
	/// cleared on disable.
	/// </summary>
	private static IMainCamera _camera;

	private Image _panelBackground;
	private Canvas _rootCanvas;
	private Camera _canvasCamera;

	/// <summary>
	/// Held statically so that an area enabled later can pick up a texture set while no Instance
	/// existed.
	/// </summary>
	private static RenderTexture _cameraRenderTexture;

	public static SceneViewArea Instance { get; private set; }

	[field: SerializeField]
	public RectTransform Transform { get; private set; }

	[field: SerializeField]
	public TabContent TabContent { get; private set; }

	[field: SerializeField]
	public RectTransform LeftBar { get; private set; }

	[field: SerializeField]
	public RectTransform RightBar { get; private set; }

	[field: SerializeField]
	public RectTransform TopBar { get; private set; }

	[field: SerializeField]
	public RectTransform BottomBar { get; private set; }

	public Canvas RootCanvas
	{
		get
		{
			if(_rootCanvas == null)
			{
				// Cached lazily on first use.
				_rootCanvas = Transform.GetParentCanvas().rootCanvas;
			}

			return _rootCanvas;
		}
	}

	public Camera CanvasCamera
	{
		get
		{
			if(_canvasCamera == null)
			{
				_canvasCamera = RootCanvas.GetWorldCamera();
			}

			return _canvasCamera;
		}
	}

	/// <summary>
	/// Fills in missing serialized references from the same GameObject while in the editor.
	/// </summary>
	protected virtual void OnValidate()
	{
		if(Transform == null)
		{
			Transform = GetComponent<RectTransform>();
		}

		if(TabContent == null)
		{
			TabContent = GetComponent<TabContent>();
		}
	}

	protected virtual void Awake()
	{
		TabContent.OnMaximised += _ => OnLayoutChanged();
	}

	protected virtual void OnEnable()
	{
		Instance = this;

		if(_cameraRenderTexture != null)
		{
			SetCameraRenderTexture(_cameraRenderTexture);
		}

		if(_camera == null)
		{
			// The concrete MainCamera is found in the scene and stored through its IMainCamera
			// interface.
			_camera = Object.FindObjectOfType<MainCamera>();
		}

		LayoutManager.AfterLayoutChanged += OnLayoutChanged;
		OnLayoutChanged();
		UpdateAspectRatioBars();
	}

	protected virtual void OnDisable()
	{
		if(Instance == this)
		{
			Instance = null;
		}

		LayoutManager.AfterLayoutChanged -= OnLayoutChanged;
		// Because the component is no longer active and enabled here, GetPanelBackground returns
		// null, so this call re-enables the background it had hidden.
		OnLayoutChanged();

		_camera = null;
	}

	/// <summary>
	/// Hides the new panel background and re-enables the previous one, but only when the panel
	/// differs, so repeated layout events do nothing.
	/// </summary>
	private void OnLayoutChanged()
	{
		var panelBackground = GetPanelBackground();
		if(_panelBackground == panelBackground)
		{
			return;
		}

		if(_panelBackground != null)
		{
			_panelBackground.enabled = true;
		}

		_panelBackground = panelBackground;

		if(_panelBackground != null)
		{
			_panelBackground.enabled = false;
		}
	}

	private Image GetPanelBackground()
	{
		if(!isActiveAndEnabled)
		{
			return null;
		}

		var panel = GetComponentInParent<Panel>(includeInactive: true);
		return panel == null ? null : panel.GetComponent<Image>();
	}

	public void UpdateAspectRatioBars()
	{
		// No bars are shown when there is no camera, when it is full screen, or when aspect-ratio
		// mode is off.
		if(_camera == null || _camera.Camera == null || _camera.FullScreen || _camera.AspectRatioMode == false)
		{
			SetBarsActive(false);
			return;
		}

		var scaleFactor = RootCanvas.scaleFactor;

		var uiRect = Transform.GetWorldRect();
		// The camera rect is normalised, so it is multiplied by the screen size to get pixels in
		// the same space as uiRect.
		var cameraRect = new Rect(_camera.Camera.rect.x * Screen.width, _camera.Camera.rect.y * Screen.height, _camera.Camera.rect.width * Screen.width, _camera.Camera.rect.height * Screen.height);

		// Gaps are divided by the canvas scale factor to get canvas units: a UI left edge at 100
		// px, a camera left edge at 250 px and a scale of 1.5 give a bar 100 units wide. Negative
		// gaps clamp to 0.
		UpdateBar(LeftBar, RectTransform.Edge.Left, Mathf.Max(0, (cameraRect.xMin - uiRect.xMin) / scaleFactor));
		UpdateBar(RightBar, RectTransform.Edge.Right, Mathf.Max(0, (uiRect.xMax - cameraRect.xMax) / scaleFactor));
		UpdateBar(TopBar, RectTransform.Edge.Top, Mathf.Max(0, (uiRect.yMax - cameraRect.yMax) / scaleFactor));
		UpdateBar(BottomBar, RectTransform.Edge.Bottom, Mathf.Max(0, (cameraRect.yMin - uiRect.yMin) / scaleFactor));

		SetBarsActive(true);
	}

	private void UpdateBar(RectTransform bar, RectTransform.Edge edge, float size)
	{
		// Pins the bar to the given parent edge with zero inset and the computed thickness.
		bar.SetInsetAndSizeFromParentEdge(edge, 0, size);
		bar.gameObject.SetActive(size > 0);
	}

	private void SetBarsActive(bool active)
	{
		LeftBar.gameObject.SetActive(active);
		RightBar.gameObject.SetActive(active);
		TopBar.gameObject.SetActive(active);
		BottomBar.gameObject.SetActive(active);
	}

	public static void SetCameraRenderTexture(RenderTexture renderTexture)
	{
		_cameraRenderTexture = renderTexture;

		if(Instance == null)
		{
			return;
		}

		// The fitter keeps the panel at the texture's aspect inside its parent, so 1920x1080 gives
		// a ratio of about 1.78. With no texture, the fitter is turned off and sizeDelta is reset
		// to zero.
		if(Instance.TryGetComponent(out AspectRatioFitter aspectRatioFitter))
		{
			aspectRatioFitter.enabled = renderTexture != null;
			if(aspectRatioFitter.enabled)
			{
				aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
				aspectRatioFitter.aspectRatio = (float)renderTexture.width / renderTexture.height;
			}
			else
			{
				if(Instance.TryGetComponent(out RectTransform rt))
				{
					rt.sizeDelta = Vector2.zero;
				}
			}
		}

		if(Instance.TryGetComponent(out RenderCameraToRawImage renderCameraToRawImage))
		{
			renderCameraToRawImage.SetTexture(renderTexture);
		}
	}

	public static Vector2 ScreenToSceneViewPosition(Vector2 screenPosition)
	{
		// With no area, or with a full-screen camera, screen coordinates are returned unchanged.
		if(Instance == null || (_camera != null && _camera.FullScreen))
		{
			return screenPosition;
		}

		var uiRect = Instance.Transform.GetWorldRect();
		var rootPixelRect = Instance.RootCanvas.pixelRect;
		// Rebases the point on the panel's origin and stretches it to the full root canvas. For a
		// panel at (200,100) sized 800x450 on a 1600x900 canvas, the point (600,325) becomes
		// (800,450).
		screenPosition -= uiRect.position;
		screenPosition.x *= rootPixelRect.width / uiRect.width;
		screenPosition.y *= rootPixelRect.height / uiRect.height;

		return screenPosition;
	}
}
