using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Editor data for local layers and layer groups
/// </summary>
public class GisLayer {
    public string Name;
    public string Source;
    public int Order;
    public bool IsUrl;
    public bool IsSecure;

    /// <summary>
    /// Guess is resolved on first read from Source and then stored. Later changes to Source do not
    /// re-guess.
    /// </summary>
    private VBLayerTypes _layerType = VBLayerTypes.Guess;

    public VBLayerTypes LayerType {
        get {
            if (_layerType == VBLayerTypes.Guess) {
                if (Source.Contains(".slpk", StringComparison.OrdinalIgnoreCase) || Source.Contains("SceneServer", StringComparison.OrdinalIgnoreCase)) {
                    _layerType = VBLayerTypes.ArcGISIntegratedMeshLayer;
                } else if (Source.Contains(".vtpk", StringComparison.OrdinalIgnoreCase) || Source.Contains("VectorTileServer", StringComparison.OrdinalIgnoreCase)) {
                    _layerType = VBLayerTypes.ArcGISVectorTileLayer;
                } else {
                    _layerType = VBLayerTypes.ArcGISImageLayer;
                }
            }
            return _layerType;
        }
        set {
            _layerType = value;
        }
    }

    /// <summary>
    /// Indicates if we even know how to control the opacity of this layer type
    /// </summary>
    [JsonIgnore]
    public bool CanControlOpacity {
        get {
            // Point Clouds don't have opacity
            return LayerType != VBLayerTypes.ArcGISPointCloudLayer;
        }
    }

    // cached hashing instance. not serialized
    private static readonly MD5 _md5 = MD5.Create();

    [JsonIgnore]
    private string _guid = null;

    /// <summary>
    /// Gets the GUID string of this layer, hashing with the input source.
    /// If the current source is empty or null then the GUID is an empty string.
    /// </summary>
    [JsonIgnore]
    public string GUID {
        get {
            // Computed once and cached. The 16-byte MD5 of the UTF-8 Source bytes forms the Guid,
            // so equal sources give equal GUIDs, and later changes to Source do not change it.
            if (_guid == null) {
                if (string.IsNullOrEmpty(Source)) {
                    _guid = string.Empty;
                } else {
                    var hash = _md5.ComputeHash(Encoding.UTF8.GetBytes(Source));
                    _guid = new Guid(hash).ToString();
                }
            }

            return _guid;
        }
    }

    [JsonIgnore]
    public float Opacity = 1f;

    [JsonIgnore]
    public bool Visible = true;

    private GisLayer() { }

    public GisLayer(string name, string source, int order, bool isUrl, bool isSecure, VBLayerTypes layerType) {
        Name = name;
        Source = source;
        Order = order;
        IsUrl = isUrl;
        IsSecure = isSecure;
        LayerType = layerType;
    }
    /// <summary>
    /// Opacity and Visible are not copied and reset to 1 and true. The GUID is recomputed from the
    /// copied Source.
    /// </summary>
    public GisLayer(GisLayer other) {
        Name = other.Name;
        Source = other.Source;
        Order = other.Order;
        IsUrl = other.IsUrl;
        IsSecure = other.IsSecure;
        LayerType = other.LayerType;
    }
}
