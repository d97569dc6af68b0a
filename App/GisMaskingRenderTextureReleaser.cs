using UnityEngine;

/// <summary>
/// Releases the serialized render texture when it is replaced
/// or when the component is disabled, so it is not left orphaned.
/// </summary>
public class GisMaskingRenderTextureReleaser : MonoBehaviour
{
	[SerializeField] private RenderTexture _texture; 
	public RenderTexture Texture
	{
		get => _texture;
		set
		{
			// Assigning the current texture again must not release it while it is still in use.
			if (_texture == value) return;

			if(_texture) _texture.Release();

			_texture = value;
		}
	}

	/// <summary>
	/// Disabling releases the texture and drops the reference, so a later enable starts with none.
	/// </summary>
	void OnDisable() => Texture = null;
}
