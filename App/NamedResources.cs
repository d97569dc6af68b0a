using System;
using System.Collections.Generic;
using UnityEngine;
using VALVIDEX.Utility;

/// <summary>
/// Named textures, materials etc. for use in UI and other visual components.
/// </summary>
public class NamedResources : MonoBehaviour, INamedResources
{
    /// <summary>Named images collection.</summary>
    [SerializeField]
    private NamedImages _namedImages;

    /// <summary>
    /// Provides access to collection of named images.
    /// </summary>
    public NamedImages NamedImages => this._namedImages;

    /// <summary>
    /// Builds the default list of basemap names used when the component is reset in the editor.
    /// Each name should also be a key in _baseMapConfigurations, or GetBaseMapData returns an entry
    /// with an empty URL for it.
    /// </summary>
    private static NamedImages CreateDefaultImages()
    {
        // The order of this list is the order the named images are created in. Keep the spellings
        // exactly as they are in the dictionary below, because lookups compare the strings
        // exactly.
        var namedImages = new List<string>()
        {
            "Imagery",
            "Streets",
            "Topographic",
            "National Geographic",
            "Oceans",
            "Light Gray Canvas",
            "Dark Gray Canvas",
            "Imagery + POI",
            "Navigation",
            "Streets Night",
            "Terrain with Labels",
            "Outdoors",
            "OpenStreetMap",
            "Charted Territory Map",
            "Community Map",
            "Navigation (Dark)",
            "Newspaper Map",
            "Human Geography Map",
            "Human Geography Map (Dark)",
            "Modern Antique Map",
            "Mid-Century Map",
            "Nova Map",
            "Colored Pencil Map",
            "Firefly Imagery Hybrid",
            "Blueprint Map",
            "Enhanced Contrast Map",
            "Enhanced Contrast Map (Dark)",
            "Navigation Places",
            "Navigation Places (Dark)"
        };

        // With the 29 names above, this makes 29 named images.
        return new NamedImages(namedImages.ToArray());
    }

    /// <summary>
    /// Unity calls Reset when the component is first added or reset in the editor, which replaces
    /// any serialized images with the defaults. CreateTestInstance also calls it directly.
    /// </summary>
    protected virtual void Reset()
    {
        this._namedImages = CreateDefaultImages();
    }


    /// <summary>
    /// Hard-coded dictionary mapping basemap thumbnails/item names to URLs
    /// </summary>
    private static readonly Dictionary<string, BaseLayerData> _baseMapConfigurations = new()
    {
        { "Imagery", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://basemapstyles-api.arcgis.com/arcgis/rest/services/styles/v2/webmaps/arcgis/imagery/standard" } },
        { "Streets", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://basemapstyles-api.arcgis.com/arcgis/rest/services/styles/v2/webmaps/arcgis/streets" } },
        { "Topographic", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://basemapstyles-api.arcgis.com/arcgis/rest/services/styles/v2/webmaps/arcgis/topographic" } },
        { "National Geographic", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISImageLayer, Url = "https://services.arcgisonline.com/ArcGIS/rest/services/NatGeo_World_Map/MapServer" } },
        { "Oceans", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://basemapstyles-api.arcgis.com/arcgis/rest/services/styles/v2/webmaps/arcgis/oceans" } },
        { "Light Gray Canvas", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://basemapstyles-api.arcgis.com/arcgis/rest/services/styles/v2/webmaps/arcgis/light-gray" } },
        { "Dark Gray Canvas", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://basemapstyles-api.arcgis.com/arcgis/rest/services/styles/v2/webmaps/arcgis/dark-gray" } },
        { "Imagery + POI", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://basemapstyles-api.arcgis.com/arcgis/rest/services/styles/v2/webmaps/arcgis/imagery" } },
        { "Navigation", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=78c096abedb9498380f5db1922f96aa0" } },
        { "Streets Night", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=b22e146f927e413c92f75b5e4614354a" } },
        { "Terrain with Labels", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=2ef1306b93c9459ca7c7b4f872c070b9" } },
        { "Outdoors", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=2e8a3ccdfd6d42a995b79812b3b0ebc6" } },
        { "OpenStreetMap", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=695aef1564e84c06833542eb4d8c02d3" } },
        { "Charted Territory Map", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=303e75b27af043fd835c981ab9accf84" } },
        { "Community Map", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=184f5b81589844699ca1e132d007920e" } },
        { "Navigation (Dark)", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=459cc334740944d38580455a0a777a24" } },
        { "Newspaper Map", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=e3c062eedf8b487b8bb5b9b08db1b7a9" } },
        { "Human Geography Map", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=3582b744bba84668b52a16b0b6942544" } },
        { "Human Geography Map (Dark)", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=4f2e99ba65e34bb8af49733d9778fb8e" } },
        { "Modern Antique Map", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=b69f2876ce4c4e9db185cdc857fcebc7" } },
        { "Mid-Century Map", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=52d6a28f09704f04b33761ba7c4bf93f" } },
        { "Nova Map", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=90f86b329f37499096d3715ac6e5ed1f" } },
        { "Colored Pencil Map", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=826498a48bd0424f9c9315214f2165d4" } },
        { "Firefly Imagery Hybrid", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=9e557abc61ce41c9b8ec8b15800c20d3" } },
        { "Blueprint Map", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=46a87c20f09e4fc48fa3c38081e0cae6" } },
        { "Enhanced Contrast Map", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=084291b0ecad4588b8c8853898d72445" } },
        { "Enhanced Contrast Map (Dark)", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=3e23478909194c54992eaaee78b5f754" } },
        { "Navigation Places", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=d0b60b0ca45249b1a40e933993282850" } },
        { "Navigation Places (Dark)", new BaseLayerData { BaseMapLayerType = BaseMapLayerType.ArcGISBaseMapLayer, Url = "https://www.arcgis.com/home/item.html?id=50dde540835946c6a37e54d008c3bbf4" } },
    };
    
    /// <summary>
    /// Gets the basemap configuration data for a specific basemap name.
    /// </summary>
    /// <param name="baseMap">The name of the basemap (e.g., "Imagery", "Streets", etc.).</param>
    /// <returns>
    /// A <see cref="Lorsania.Common.BaseLayerData"/> instance containing the configuration for the specified basemap.
    /// If the basemap name is not found, returns a default configuration with an empty URL.
    /// </returns>
    public static BaseLayerData GetBaseMapData(string baseMap)
    {
        // The lookup is case-sensitive and exact, so "streets" does not find "Streets". A null
        // name throws from TryGetValue instead of falling back.
        if (!_baseMapConfigurations.TryGetValue(baseMap, out var config))
        {
            // Unknown basemap names get a configuration with an empty URL.
            return new BaseLayerData { Url = "" };
        }
        
        // This returns the shared static instance, not a copy, so changing its fields changes what
        // every later caller gets for that name.
        return config;
    }

    /// <summary>
    /// Allocates test fixture.
    /// </summary>
    /// <param name="objectsToDestroyAfterTest">Collection of objects to destroy after test finished.</param>
    public static NamedResources CreateTestInstance(ICollection<UnityEngine.Object> objectsToDestroyAfterTest)
    {
        // The holder object is registered for destruction so the test can tear it down; the caller
        // owns that collection.
        var instance = HierarchyUtils.CreateComponentHolder<NamedResources>();
        objectsToDestroyAfterTest.Add(instance.gameObject);

        // Reset fills in the default names, since a fresh component has no serialized images.
        instance.Reset();
        // One 1x1 texture is shared by every image. It is registered once, so it is destroyed once
        // after the test.
        var texture = new Texture2D(1, 1);
        objectsToDestroyAfterTest.Add(texture);
        foreach (var image in instance._namedImages)
        {
            image.item = texture;
        }

        return instance;
    }
}

/// <summary>
/// Helper class containing colours as defined in Web UI style guide
/// </summary>
public static class ColourHelper
{
    #region Main Webtool Colors

    //-- Setup/edit/review flow --//
    
    /// <summary>
    /// Setup mode color
    /// </summary>
    public static readonly Color SetupColour = new Color32(87, 167, 115, 255); // Green
    
    /// <summary>
    /// Edit mode color
    /// </summary>
    public static readonly Color EditColour = new Color32(0, 137, 255, 255); // Blue
    
    /// <summary>
    /// Review mode color
    /// </summary>
    public static readonly Color ReviewColour = new Color32(244, 132, 36, 255); // Orange
    
    
    //-- Grays and Light Colors --//
    
    /// <summary>
    /// Primary darker color
    /// </summary>
    public static readonly Color DarkColour = new Color32(32, 61, 86, 255); // Dark grey
    
    /// <summary>
    /// Secondary darker color
    /// </summary>
    public static readonly Color SemiDarkColour = new Color32(96, 125, 134, 255); // Less dark grey
    
    /// <summary>
    /// Primary light/white color
    /// </summary>
    public static readonly Color LightColour = new Color32(255, 255, 255, 255); // White

    /// <summary>
    /// Primary background color
    /// </summary>
    public static readonly Color BackgroundColour = new Color32(241, 241, 241, 255); // White-ish grey (US default)
    
    /// <summary>
    /// Secondary background color
    /// </summary>
    public static readonly Color MiddlegroundColour = new Color32(249, 249, 249, 255);
    
    /// <summary>
    /// slightly lighter grey color, used for small items over the main background colour
    /// </summary>
    public static readonly Color ForegroundColour = new Color32(255, 255, 255, 255);


    //-- Other Lorsania Colors --//
    
    /// <summary>Used for warning messages.</summary>
    public static readonly Color WarningColour = new Color32(193, 132, 16, 255); // Mustard orange
    
    /// <summary>Used for error messages.</summary>
    public static readonly Color ErrorColour = new Color32(217, 50, 38, 255); // Red
    
    /// <summary>
    /// Link colour (default)
    /// </summary>
    public static readonly Color LinkColor = new Color32(89, 145, 255, 255);

    /// <summary>
    /// Link hover colour
    /// </summary>
    public static readonly Color LinkColorHover = new Color32(175, 206, 255, 255);

    /// <summary>
    /// Link press colour
    /// </summary>
    public static readonly Color LinkColorClick = new Color32(157, 189, 227, 255);
    
    /// <summary>
    /// Lightest Lorsania colour
    /// </summary>
    public static readonly Color LorsaniaMapsLightColour = new Color32(247, 247, 247, 255);
    
    /// <summary>
    ///  Dark grey
    /// </summary>
    public static readonly Color LorsaniaMapsDarkColour = new Color32(45, 45, 45, 255);
    
    /// <summary>
    ///  Light grey
    /// </summary>
    public static readonly Color LorsaniaMapsSubDarkColour = new Color32(63, 65, 70, 255);
    
    /// <summary>
    /// Main mariner orange colour
    /// </summary>
    public static readonly Color LorsaniaMapsMainColour = new Color32(242, 160, 91, 255);
    
    /// <summary>
    /// Sunset orange colour
    /// </summary>
    public static readonly Color LorsaniaMapsSubColour = new Color32(246, 201, 162, 255);
    
    /// <summary>
    /// Green colour (desert storm)
    /// </summary>
    public static readonly Color LorsaniaMapsGreen = new Color32(212, 177, 73, 255);
    
    /// <summary>
    /// Red colour (punch)
    /// </summary>
    public static readonly Color LorsaniaMapsRed = new Color32(233, 35, 21, 255);
    
    /// <summary>
    /// Yellow colour (school bus)
    /// </summary>
    public static readonly Color LorsaniaMapsYellow = new Color32(255, 198, 45, 255);
    
    #endregion

    #region Pay Now - IDD Flow Colors
    
    /// <summary>
    /// Orange used in Information Delivery Hub
    /// </summary>
    public static readonly Color IDDOrange = new Color32(244, 132, 36, 255);

    /// <summary>
    /// Purple used in Information Delivery Hub
    /// </summary>
    public static readonly Color IDDPurple = new Color32(50, 44, 124, 255);
    #endregion
    
    /// <summary>
    /// Makes alpha not lower than minimum (clamps).
    /// </summary>
    /// <param name="minAlpha">Alpha is set to this value if smaller.</param>
    public static VBColor32 ClampMinAlpha(this VBColor32 color, byte minAlpha)
    {
        // Only raises alpha. For example, with minAlpha 128, an alpha of 40 becomes 128 and an
        // alpha of 200 stays 200.
        color.a = (byte)Mathf.Clamp(color.a, minAlpha, byte.MaxValue);
        return color;
    }

    /// <summary>
    /// Converts color to grayscale with alpha
    /// </summary>
    /// <returns> Returns output color </returns>
    public static Color Desaturate(this Color color)
    {
        Color.RGBToHSV(color, out float h, out float s, out float v);
        // Keeps 5% of the saturation, so the result is nearly grey but not fully grey. Hue and
        // value stay the same, and alpha is lost because HSVToRGB returns an opaque colour.
        return Color.HSVToRGB(h, s * 0.05f, v);
    } 
}
