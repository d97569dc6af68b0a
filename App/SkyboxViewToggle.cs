/*
 * A popup toggle whose content prefab is the skybox view taken from the injected asset references.
 */
using WinDocky;
using Zenject;

public class SkyboxViewToggle : TogglePopupContent
{
	[Inject] private readonly IAssetReferencesPC _assetReferencesPC;

    public override PopupContent Prefab => _assetReferencesPC.SkyboxViewPrefab;
}
