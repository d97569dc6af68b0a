/*
 * Holds editor-assigned materials, prefabs, colors, textures, shaders, skybox sprites and
 * materials, and light and dark themes as one ScriptableObject asset, created from the editor's
 * asset menu. Each value is exposed through an auto-property with a private setter whose backing
 * field Unity serializes, so values are set only in the inspector, and an unassigned reference
 * stays null at runtime. Other code reads them through IAssetReferencesPC, which extends
 * IAssetReferences. GlobalInstallerBuilder binds one instance of this asset to that interface. The
 * interface also supplies a default method that chooses between the two tile shaders.
 */
using UnityEngine;
using WinDocky;
using Quanovia.Runtime.Features.Annotations;
using VALVIDEX;

/// <summary>
/// References to dev-facing prefabs and materials for PC project.
/// </summary>
[CreateAssetMenu(menuName = "Sample Studio/PC Asset References", fileName = "SS - PC Asset References", order = 11)]
public class AssetReferencesPC : ScriptableObject, IAssetReferencesPC
{
    /// <summary>
    /// The field: target places the inspector header on the auto-property's backing field, where
    /// Unity reads attributes, and the header is drawn above the first serialized field that
    /// follows it.
    /// </summary>
    [field: Header("Materials")]

    [field: SerializeField]
    public Material TrimBimDefaultMaterial { get; private set; }

    [field: SerializeField]
    public Material TrimBimTransparentMaterial { get; private set; }

    [field: SerializeField]
    public Material WorkZoneMaterial { get; private set; }

    [field: SerializeField]
    public Material SurfaceAreaMeasurementMaterial { get; private set; }

    [field: SerializeField]
    public Material SubSelectionHighlightMaterialPC { get; private set; }

    /// <summary>
    /// Has no backing field, so it has no inspector slot of its own; it returns whatever is
    /// assigned to SubSelectionHighlightMaterialPC, and returns null when that is empty.
    /// </summary>
    public Material SubSelectionHighlightMaterial => SubSelectionHighlightMaterialPC;

    [field: Header("Prefabs")]

    [field: SerializeField]
    public GameObject ObjectPlacerPrefab { get; private set; }

    /// <summary>
    /// Typing the field as the PathRenderer component rather than GameObject makes the inspector
    /// accept only objects that carry that component.
    /// </summary>
    [field: SerializeField]
    public PathRenderer PathRendererPrefab { get; private set; }

    [field: SerializeField]
    public PathRenderer StreamObjectPathRendererPrefab { get; private set; }

    [field: SerializeField]
    public GameObject MeasurementPrefab { get; private set; }

    [field: SerializeField]
    public AnnotationObjectPC AnnotationPlacementMarker { get; private set; }

    [field: SerializeField]
    public MeasurementUIItem MeasurementItemPrefab { get; private set; }

    [field: SerializeField]
    public SectioningPlane SectioningPlanePrefab { get; private set; }

    [field: SerializeField]
    public AnnotationObjectBase AnnotationItemPrefab { get; private set; }

    /// <summary>
    /// Color is a struct, so an unset value is all zeros (transparent black) rather than null.
    /// </summary>
    [field: Header("Colors")]

    [field: SerializeField]
    public Color SelectionColor { get; private set; }

    [field: SerializeField]
    public Color SingleSubSelectionColor { get; private set; }

    [field: SerializeField]
    public Color MultiSubSelectionColor { get; private set; }

    [field: Header("Other")]

    [field: SerializeField]
    public LocationMarkerView LocationMarkerPrefab { get; private set; }

    [field: SerializeField]
    public Texture2D UniversalImageTarget { get; private set; }

    [field: SerializeField]
    public Texture2D PathImage { get; private set; }

    [field: Header("GIS")]

    [field: SerializeField]
    public GameObject GISTerrainMaskCameraPrefab { get; private set; }

    [field: SerializeField]
    public Shader SceneNodeTransparentShader { get; private set; }

    [field: SerializeField]
    public Shader SceneNodeOpaqueShader { get; private set; }

    [field: SerializeField]
    public Shader TileTransparentShader { get; private set; }

    /// <summary>
    /// Read by GetTileShader in the interface below, together with TileTransparentShader.
    /// </summary>
    [field: SerializeField]
    public Shader TileOpaqueShader { get; private set; }

    [field: Header("Dev")]

    [field: SerializeField]
    public DevConsoleView DevConsoleView { get; private set; }

    [field: Header("PC")]

    [field: SerializeField]
    public TELSANIA.Resources.ResourceParentIndicatorView ResourceParentIndicatorView { get; private set; }

    /// <summary>
    /// The sprites and materials below come in five parallel pairs (Default, Day, Cloudy, Stormy,
    /// Mars), matched by name.
    /// </summary>
    [field: Header("Skybox")]

    /// <summary>
    /// Default skybox sprite for button.
    /// </summary>
    [field: SerializeField]
    public Sprite DefaultSkyboxSprite { get; private set; }

    /// <summary>
    /// Day skybox sprite for button.
    /// </summary>
    [field: SerializeField]
    public Sprite DaySkyboxSprite { get; private set; }

    /// <summary>
    /// Cloudy skybox sprite for button.
    /// </summary>
    [field: SerializeField]
    public Sprite CloudySkyboxSprite { get; private set; }

    /// <summary>
    /// Stormy skybox sprite for button.
    /// </summary>
    [field: SerializeField]
    public Sprite StormySkyboxSprite { get; private set; }
    
    /// <summary>
    /// Mars skybox sprite for button.
    /// </summary>
    [field: SerializeField]
    public Sprite MarsSkyboxSprite { get; private set; }


    /// <summary>
    /// Default skybox material.
    /// </summary>
    [field: SerializeField]
    public Material DefaultSkyboxMaterial { get; private set; }

    /// <summary>
    /// Day skybox material.
    /// </summary>
    [field: SerializeField]
    public Material DaySkyboxMaterial { get; private set; }

    /// <summary>
    /// Cloudy skybox material.
    /// </summary>
    [field: SerializeField]
    public Material CloudySkyboxMaterial { get; private set; }

    /// <summary>
    /// Stormy skybox material.
    /// </summary>
    [field: SerializeField]
    public Material StormySkyboxMaterial { get; private set; }

    /// <summary>
    /// Mars skybox material.
    /// </summary>
    [field: SerializeField]
    public Material MarsSkyboxMaterial { get; private set; }

    /// <summary>
    /// Two ThemeData assets, one for the light theme and one for the dark theme.
    /// </summary>
    [field: Header("Theme")]

    [field: SerializeField]
    public ThemeData LightTheme { get; private set; }

    [field: SerializeField]
    public ThemeData DarkTheme { get; private set; }

    [field: Header("Toggle Prefabs")]

    [field: SerializeField]
    public PopupContent SkyboxViewPrefab { get; private set; }
}

/// <summary>
/// Read-only contract for the asset above, so consumers depend on this interface and never see the
/// private setters. Zenject binds the asset under this interface and under IAssetReferences, which
/// it extends.
/// </summary>
public interface IAssetReferencesPC : IAssetReferences
{
    Material TrimBimDefaultMaterial { get; }

    Material TrimBimTransparentMaterial { get; }

    Material WorkZoneMaterial { get; }

    Material SurfaceAreaMeasurementMaterial { get; }

    GameObject ObjectPlacerPrefab { get; }

    PathRenderer PathRendererPrefab { get; }
    
    PathRenderer StreamObjectPathRendererPrefab { get; }
    
    GameObject MeasurementPrefab { get; }

    AnnotationObjectPC AnnotationPlacementMarker { get; }

    MeasurementUIItem MeasurementItemPrefab { get; }

    SectioningPlane SectioningPlanePrefab { get; }

    GameObject GISTerrainMaskCameraPrefab { get; }

    Shader SceneNodeTransparentShader { get; }

    Shader SceneNodeOpaqueShader { get; }

    Shader TileTransparentShader { get; }

    Shader TileOpaqueShader { get; }

    DevConsoleView DevConsoleView { get; }

    TELSANIA.Resources.ResourceParentIndicatorView ResourceParentIndicatorView { get; }

    Sprite DefaultSkyboxSprite { get; }

    /// <summary>
    /// Title: Day.
    /// </summary>
    Sprite DaySkyboxSprite { get; }

    /// <summary>
    /// Title: Cloudy.
    /// </summary>
    Sprite CloudySkyboxSprite { get; }

    /// <summary>
    /// Title: Stormy.
    /// </summary>
    Sprite StormySkyboxSprite { get; }

    /// <summary>
    /// Title: Mars.
    /// </summary>
    Sprite MarsSkyboxSprite { get; }

    Material DefaultSkyboxMaterial { get; }

    /// <summary>
    /// Title: Day.
    /// </summary>
    Material DaySkyboxMaterial { get; }

    /// <summary>
    /// Title: Cloudy.
    /// </summary>
    Material CloudySkyboxMaterial { get; }

    /// <summary>
    /// Title: Stormy.
    /// </summary>
    Material StormySkyboxMaterial { get; }

    /// <summary>
    /// Title: Mars.
    /// </summary>
    Material MarsSkyboxMaterial { get; }

    ThemeData LightTheme { get; }

    ThemeData DarkTheme { get; }

    Texture2D UniversalImageTarget { get; }

    Texture2D PathImage { get; }

    PopupContent SkyboxViewPrefab { get; }

    /// <summary>
    /// This is a default interface method, so implementers get it without writing it. A true
    /// argument returns TileTransparentShader and false returns TileOpaqueShader; the result is
    /// null if the chosen shader was never assigned in the asset.
    /// </summary>
    public Shader GetTileShader(bool isTransparent) => isTransparent ? TileTransparentShader : TileOpaqueShader;
}
