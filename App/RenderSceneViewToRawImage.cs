/*
 * Renders the scene camera into a RawImage texture whose pixel size follows the GUI scaling
 * preference and whose anti-aliasing follows the render pipeline. When the graphics mode changes,
 * it queues a re-enable so the texture is rebuilt with the new settings.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using Zenject;

public class RenderSceneViewToRawImage : RenderCameraToRawImage
{
	[Inject]
	public readonly IApplicationPreferences ApplicationPrefs;

	[Inject]
	public readonly IApplicationSettingsController ApplicationSettings;

	protected override void Awake()
	{
		base.Awake();
		// The subscription made here is removed in OnDestroy, which keeps the handler from
		// outliving the component.
		ApplicationSettings.OnGraphicsModeChanged += OnGraphicsModeChanged;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		ApplicationSettings.OnGraphicsModeChanged -= OnGraphicsModeChanged;
	}

	private void OnGraphicsModeChanged(GraphicsMode graphicsMode)
	{
		// The rebuild is deferred through DelayCall instead of running inside the settings event.
		DelayCall.AddUnique(ReEnable);
	}

	private void OnSceneQualityChanged()
	{
		DelayCall.AddUnique(ReEnable);
	}

	protected override Vector2 GetSize(Rect rect)
	{
		// Scales the UI rect into texture pixels, so a 400x300 rect at a scaling of 1.5 gives a
		// 600x450 texture.
		return rect.size * ApplicationPrefs.GUIScaling.Value;
	}

	protected override RenderTexture CreateRenderTexture(int width, int height)
	{
		var antiAliasing = RenderingPipelineUtils.GetRenderPipelineAntiAliasing();
		// Uses an sRGB colour target with a 24-bit depth and 8-bit stencil buffer, and a mip count
		// of 0.
		var renderTexture = new RenderTexture(width, height, GraphicsFormat.R8G8B8A8_SRGB, GraphicsFormat.D24_UNorm_S8_UInt, 0)
		{
			name = nameof(RenderCameraToRawImage) + " " + _imageTransform.name,
			antiAliasing = antiAliasing
		};

		return renderTexture;
	}
}
