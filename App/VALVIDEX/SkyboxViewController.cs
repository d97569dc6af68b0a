/*
 * Fills the skybox view with seven choices, each pairing a sprite with a callback that applies the
 * matching material through the controller. Each default flag compares that item's material with
 * CurrentSkybox when the constructor runs. As a result, the item whose material is already applied
 * starts toggled on: the Default item if SkyboxController.Initialize ran first.
 */
namespace VALVIDEX
{
    public class SkyboxViewController
    {
        public readonly ISkyboxView View;
        public readonly ISkyboxController SkyboxController;
        public readonly IAssetReferencesPC AssetReferences;

        public SkyboxViewController(ISkyboxView view, ISkyboxController skyboxController, IAssetReferencesPC assetReferences)
        {
            View = view;
            SkyboxController = skyboxController;
            AssetReferences = assetReferences;

            // The lambdas read the material when the toggle fires, not when the item is added.
            View.AddItem("Default", AssetReferences.DefaultSkyboxSprite, () => this.SkyboxController.SetSkybox(AssetReferences.DefaultSkyboxMaterial) , this.SkyboxController.CurrentSkybox == AssetReferences.DefaultSkyboxMaterial);
            View.AddItem("Day", AssetReferences.DaySkyboxSprite, () => this.SkyboxController.SetSkybox(AssetReferences.DaySkyboxMaterial), this.SkyboxController.CurrentSkybox == AssetReferences.DaySkyboxMaterial);
            View.AddItem("Cloudy", AssetReferences.CloudySkyboxSprite, () => this.SkyboxController.SetSkybox(AssetReferences.CloudySkyboxMaterial),  this.SkyboxController.CurrentSkybox == AssetReferences.CloudySkyboxMaterial);
            View.AddItem("Stormy", AssetReferences.StormySkyboxSprite, () => this.SkyboxController.SetSkybox(AssetReferences.StormySkyboxMaterial), this.SkyboxController.CurrentSkybox == AssetReferences.StormySkyboxMaterial);
            View.AddItem("Mars", AssetReferences.MarsSkyboxSprite, () => this.SkyboxController.SetSkybox(AssetReferences.MarsSkyboxMaterial), this.SkyboxController.CurrentSkybox == AssetReferences.MarsSkyboxMaterial);
            // White and Black use the controller's generated sprites and materials, not entries
            // from the asset references.
            View.AddItem("White", this.SkyboxController.WhiteSprite, () => this.SkyboxController.SetSkybox(this.SkyboxController.WhiteSkybox), this.SkyboxController.CurrentSkybox == this.SkyboxController.WhiteSkybox);
            View.AddItem("Black", this.SkyboxController.BlackSprite, () => this.SkyboxController.SetSkybox(this.SkyboxController.BlackSkybox), this.SkyboxController.CurrentSkybox == this.SkyboxController.BlackSkybox);
        }
    }
}
