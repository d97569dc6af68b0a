/*
 * Owns the scene skybox. SetSkybox records the material and assigns it to RenderSettings.skybox.
 * The constructor creates two cubemap skybox materials and two solid white and black sprites for
 * the picker UI. Initialize applies the default material. Dispose restores the default before
 * destroying everything the constructor created.
 */
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;
using Zenject;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;

namespace VALVIDEX
{
    public class SkyboxController : ISkyboxController, Zenject.IInitializable, System.IDisposable
    {
        public readonly IAssetReferencesPC AssetReferences;

        public Material CurrentSkybox { get; private set; }

        public Material WhiteSkybox { get; private set; }
        public Material BlackSkybox { get; private set; }
        public Sprite WhiteSprite { get; private set; }
        public Sprite BlackSprite { get; private set; }

        public SkyboxController(IAssetReferencesPC assetReferences)
        {
            AssetReferences = assetReferences;

            // Only _Exposure is set on each material, so the white and black skyboxes differ only
            // in that value.
            WhiteSkybox = new Material(Shader.Find("Skybox/Cubemap"));
            WhiteSkybox.SetFloat("_Exposure", 8.0f);
            BlackSkybox = new Material(Shader.Find("Skybox/Cubemap"));
            BlackSkybox.SetFloat("_Exposure", 0.0f);

            WhiteSprite = Sprite.Create(CreateSolidColorTexture(100, 100, Color.white), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
            BlackSprite = Sprite.Create(CreateSolidColorTexture(100, 100, Color.black), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
        }

        public void Initialize()
        {
            SetSkybox(AssetReferences.DefaultSkyboxMaterial);
        }

        public void Dispose()
        {
            // Restoring the default first means that when White or Black is current,
            // RenderSettings no longer points at a material about to be destroyed.
            SetSkybox(AssetReferences.DefaultSkyboxMaterial);

            Object.DestroyImmediate(WhiteSkybox);
            WhiteSkybox = null;
            Object.DestroyImmediate(BlackSkybox);
            BlackSkybox = null;

            // Each texture was created separately by CreateSolidColorTexture and is its own
            // object, so it is destroyed along with its sprite.
            Object.DestroyImmediate(WhiteSprite.texture);
            Object.DestroyImmediate(WhiteSprite);
            WhiteSprite = null;
            Object.DestroyImmediate(BlackSprite.texture);
            Object.DestroyImmediate(BlackSprite);
            BlackSprite = null;
        }

        public void SetSkybox(Material material)
        {
            CurrentSkybox = material;
            RenderSettings.skybox = CurrentSkybox;
        }

        /// <summary>
        /// Fills a width × height Color32 array (100 × 100 gives 10,000 entries) with one colour.
        /// Color converts implicitly to Color32, and Apply uploads the pixels.
        /// </summary>
        private static Texture2D CreateSolidColorTexture(int width, int height, Color color)
        {
            var texture = new Texture2D(width, height);
            var colors = new Color32[width * height];

            for (var i = 0; i < colors.Length; i++)
            {
                colors[i] = color;
            }

            texture.SetPixels32(colors);
            texture.Apply();

            return texture;
        }
    }
}
