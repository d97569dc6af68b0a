using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class RenderCameraToRawImage : UIBehaviour
{
  [SerializeField]
  protected Camera _camera;

  [SerializeField]
  protected RawImage _image;

  protected RectTransform _imageTransform;

  protected RenderTexture _renderTexture;

  /// <summary>
  /// Get or set the target camera.
  /// The new camera will render to a new render texture.
  /// Will set the target texture to null.
  /// </summary>
  public Camera Camera
  {
    get { return _camera; }
    set
    {
      // Detach the old camera first, then point the new one at the existing texture.
      SetCameraTexture(null);
      _camera = value;
      SetCameraTexture(_renderTexture);
    }
  }

  /// <summary>
  /// Get or set the target image.
  /// Sets its texture to the render texture and uses the its rect size as the render texture size.
  /// The new image will use a new render texture.
  /// The old image will be set no null.
  /// </summary>
  public RawImage Image
  {
    get { return _image; }
    set
    {
      // Clearing the old image also hides it.
      SetImageTexture(null);
      _image = value;
      if (_image != null)
      {
        _image.TryGetComponent(out _imageTransform);
        // The new texture is sized from the new image's rect.
        RecreateRenderTexture();
      }
    }
  }

  protected override void Awake()
  {
    base.Awake();

    if (_camera == null)
    {
      _camera = Camera.main;
    }

    if (_image != null)
    {
      _image.TryGetComponent(out _imageTransform);
    }
  }

  /// <summary>
  /// Override to render at a size other than the image rect; the default uses the rect's size in
  /// local units.
  /// </summary>
  protected virtual Vector2 GetSize(Rect rect)
  {
    return rect.size;
  }

  protected override void OnEnable()
  {
    base.OnEnable();

    if (_imageTransform == null)
      return;

    var size = GetSize(_imageTransform.rect);
    // Reuse the texture only when its size matches the rect exactly; otherwise build a new one.
    if (_renderTexture == null || _renderTexture.width != size.x || _renderTexture.height != size.y)
    {
      RecreateRenderTexture();
      return;
    }
    SetTexture(_renderTexture);
  }

  protected override void OnRectTransformDimensionsChange()
  {
    base.OnRectTransformDimensionsChange();

    // OnRectTransformDimensionsChange is called 5 to 7 times every frame that image changes size, multiple seconds of lag...
    // Only recreate the render texture at the end of the frame.
    DelayCall.AddUnique(ReEnable);
  }

  // infuriatingly needed to get rendering to work!
  protected void ReEnable()
  {
    // The delayed call can arrive after destruction, which this Unity null check catches. Toggling
    // runs OnDisable then OnEnable, which re-sizes or reassigns the texture.
    if (this == null || !enabled) return;
    enabled = false;
    enabled = true;
  }

  private void RecreateRenderTexture()
  {

    // Free the old texture first; a rect with a zero or negative side leaves no texture at all.
    Destroy(_renderTexture);

    if (_imageTransform == null)
      return;

    var size = GetSize(_imageTransform.rect);
    if (size.x <= 0 || size.y <= 0)
      return;
    // Rounded up and capped per side, e.g. a 300.4 x 9000 rect gives a 301 x 8192 texture.
    var width = Mathf.Min(Mathf.CeilToInt(size.x), 8192);
    var height = Mathf.Min(Mathf.CeilToInt(size.y), 8192);
    _renderTexture = CreateRenderTexture(width, height);
    SetTexture(_renderTexture);
  }
  protected virtual RenderTexture CreateRenderTexture(int width, int height)
  {
    return new RenderTexture(width, height, ColorFormat, DepthStencilFormat, MipCount)
    {
      name = "RenderCameraToRawImage " + _imageTransform.name,
    };
  }

  protected override void OnDisable()
  {
    base.OnDisable();

    // While disabled the camera renders to its default target and the image is hidden.
    SetTexture(null);
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();

    // The render texture belongs to this component and is freed here.
    Destroy(_renderTexture);
  }

  public void SetTexture(RenderTexture texture)
  {
    SetCameraTexture(texture);
    SetImageTexture(texture);
  }

  private void SetCameraTexture(RenderTexture texture)
  {
    if (_camera == null)
      return;

    _camera.targetTexture = texture;

    // URP stacked cameras get the same target so the whole stack draws into one texture.
    if (_camera.TryGetComponent<UniversalAdditionalCameraData>(out var test))
    {
      foreach (var cam in test.cameraStack)
      {
        if (cam != null)
        {
          cam.targetTexture = texture;
        }
      }
    }
  }
  private void SetImageTexture(Texture texture)
  {
    if (_image != null)
    {
      _image.texture = texture;
      // The image is shown only while it has a texture.
      _image.enabled = texture != null;
    }
  }

  public const GraphicsFormat ColorFormat = GraphicsFormat.R8G8B8A8_SRGB;
  public const GraphicsFormat DepthStencilFormat = GraphicsFormat.D24_UNorm_S8_UInt;
  public const int MipCount = 0;
}
