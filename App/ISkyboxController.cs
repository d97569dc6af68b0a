/*
 * Current skybox, white and black skybox materials with matching sprites, and a setter for the
 * skybox.
 */
using UnityEngine;

public interface ISkyboxController
{
	Material CurrentSkybox { get; }
	Material WhiteSkybox { get; }
	Material BlackSkybox { get; }
	Sprite WhiteSprite { get; }
	Sprite BlackSprite { get; }
	void SetSkybox(Material material);
}
