/*
 * Cross-fades a loading-screen image to a new random background loaded from Resources every 30
 * seconds. When the countdown runs out, Update copies the current texture and aspect into a second
 * fade-out image, loads a new background into the main one, and lowers the fade-out image's alpha
 * over one second. A missing texture disables the component, which stops further changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Manages a background graphic for loading screen that can be faded between random background images. These images are located in a resource folder on the unity project.
/// </summary>
public class LoadingScreenBackground : MonoBehaviour
{
	public const int BackgroundCount = 5;
	public const string ResourcePath = "LoadingScreenBackgrounds/Background";

	public const float ChangeDelay = 30f;
	public const float ChangeFadeDuration = 1f;


	[field: SerializeField] public RawImage Background { get; private set; }
	[field: SerializeField] public AspectRatioFitter BackgroundAspect { get; private set; }

	[field: SerializeField] public RawImage FadeOutBackground { get; private set; }
	[field: SerializeField] public AspectRatioFitter FadeOutBackgroundAspect { get; private set; }

	private bool _isFading;
	private float _changeCountdown;

	protected virtual void OnEnable()
	{
		FadeOutBackground.enabled = false;
		_changeCountdown = ChangeDelay;
		AssignRandomBackground(Background, BackgroundAspect);
	}

	private void AssignRandomBackground(RawImage image, AspectRatioFitter aspect)
	{
		var newBg = GetRandomBackground();
		if (newBg == null)
		{
			enabled = false;
			return;
		}

		image.color = Color.white;
		image.texture = newBg;
		aspect.aspectRatio = (float)newBg.width / newBg.height;
	}

	/// <summary>
	/// Allows getting a background image directly.
	/// </summary>
	public static Texture2D GetRandomBackground()
	{
		// Integer Random.Range excludes its upper bound, so this draws 0 to 3. A repeat of the
		// last index becomes 4, e.g. last 2 and a draw of 2 gives 4, so two backgrounds in a row
		// never match.
		var backgroundIndex = UnityEngine.Random.Range(0, 4);
		if (backgroundIndex == LastBackgroundIndex.Value)
		{
			backgroundIndex = 4;
		}
		LastBackgroundIndex.Value = backgroundIndex;
		return Resources.Load<Texture2D>($"{ResourcePath}{backgroundIndex}");
	}

	/// <summary>
	/// Stored in LocalPrefs under a fixed key and shared by all instances, starting at 0.
	/// </summary>
	private static readonly LocalPrefs.Int LastBackgroundIndex = LocalPrefs.Int.Get("LoadingScreenBackground.LastBackgroundIndex", 0);

	protected virtual void Update()
	{
		_changeCountdown -= Time.deltaTime;
		if (_changeCountdown > 0)
		{
			// Covers a re-enable in the middle of a fade, where OnEnable has restarted the
			// countdown but the old overlay is still shown.
			if (_isFading)
			{
				_isFading = false;
				FadeOutBackground.enabled = false;
			}
			return;
		}

		if (!_isFading)
		{
			_isFading = true;
		
			FadeOutBackground.texture = Background.texture;
			FadeOutBackgroundAspect.aspectRatio = BackgroundAspect.aspectRatio;
			FadeOutBackground.enabled = true;
		
			AssignRandomBackground(Background, BackgroundAspect);
		}

		// Once the countdown passes zero, its negative value is the time spent fading. At -0.25
		// the overlay's alpha is 0.75, and at -1 the fade ends and the 30-second countdown
		// restarts.
		var fadeTime = -_changeCountdown;
		if (fadeTime < ChangeFadeDuration)
		{
			var fade = fadeTime / ChangeFadeDuration;
			var color = FadeOutBackground.color;
			color.a = 1 - fade;
			FadeOutBackground.color = color;
		}
		else
		{
			_changeCountdown = ChangeDelay;
			_isFading = false;
			FadeOutBackground.enabled = false;
		}
	}
}
