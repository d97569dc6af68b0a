/*
 * Placed on each instantiated stream model, this component keeps the GameObject on the map at its
 * StreamObject's current datum. Awake puts the hierarchy on the shapes layer, gives each renderer
 * a mesh collider and registers the component as the StreamObject's model, so StreamObject must be
 * set before the GameObject becomes active. While enabled, it follows Current, moves and rotates
 * the ArcGIS location, and raises OnTransformed in the next LateUpdate.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.HPFramework;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using UnityEngine;

public class StreamModel : MonoBehaviour, ISceneSelectable, IHasMesh
{
    ISelectable ISceneSelectable.Selectable => StreamObject;
    string ISelectable.SelectableType => StreamObject.SelectableType;

    public StreamObject StreamObject { get; set; }
    public Renderer[] Renderers { get; private set; }
    public Collider[] Colliders { get; private set; }
    public event Action OnTransformed = () => { };

    private HPTransform _hpTransform;
    private ArcGISLocationComponent _location;

    private bool _hasFallbackPosition;

    protected virtual void Awake()
    {
        SetLayerRecursive(transform, LorsaniaLayers.Shapes);
        AddColliders();
        StreamObject.StreamModel = this;
    }

    public static void SetLayerRecursive(Transform transform, int layer)
    {
        transform.gameObject.layer = layer;
        foreach (Transform child in transform)
        {
            SetLayerRecursive(child, layer);
        }
    }

    protected virtual void OnDestroy()
    {
        // Clears the link only if no newer model has replaced this one on the StreamObject.
        if (StreamObject.StreamModel == this)
        {
            StreamObject.StreamModel = null;
        }
    }

    private void AddColliders()
    {
        // Runs once, so colliders follow only the renderers found at that moment.
        if (Renderers.IsNullOrEmpty() == false)
        {
            return;
        }
        Renderers = GetComponentsInChildren<Renderer>();
        Colliders = new Collider[Renderers.Length];
        for (int i = 0; i < Renderers.Length; i++)
        {
            Colliders[i] = Renderers[i].gameObject.GetOrAddComponent<MeshCollider>();
        }
    }

    protected virtual void OnEnable()
    {
        transform.SetHPParent(worldPositionStays: false);
        _hpTransform = gameObject.GetOrAddComponent<HPTransform>();
        _location = gameObject.GetOrAddComponent<ArcGISLocationComponent>();
        _location.SurfacePlacementMode = ArcGISSurfacePlacementMode.DrapeRecalculateGeographic;
        // Subscribes and applies the current datum right away, so a re-enabled model jumps to the
        // latest position.
        StreamObject.Current.InvokeAndRegisterOnValueChangedTo(OnCurrentEvent);
    }

    protected virtual void OnDisable()
    {
        StreamObject.Current.OnValueChangedTo -= OnCurrentEvent;
    }

    private void OnCurrentEvent(LorsaniaSensGridInstrument.Datum currentEvent)
    {
        // Null and static alert data carry no position to follow, so the model stays where it is.
        if (currentEvent == null || currentEvent is LorsaniaSensGridInstrument.StaticAlertDatum)
        {
            return;
        }
        _hasFallbackPosition = currentEvent.Altitude != 0d;
        if (_location.Position != currentEvent.PositionArcGis)
        {
            _location.Position = currentEvent.PositionArcGis;
            var rotation = VbRotation.Default.ToArcGISRotation();
            // The heading comes from a "bearing" field, or else a "degreesbearing" field, matched
            // case-insensitively and parsed with invariant culture, so "1,234.5" reads as 1234.5.
            // Otherwise the default rotation is kept.
            if (currentEvent.RawDatum.TryGetValue("bearing", StringComparison.OrdinalIgnoreCase, out var token) ||
                currentEvent.RawDatum.TryGetValue("degreesbearing", StringComparison.OrdinalIgnoreCase, out token))
            {
                if (float.TryParse(token.Value<string>(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var headingFloat))
                {
                    rotation.Heading = headingFloat;
                }
            }
            _location.Rotation = rotation;
            _location.StartSync(ArcGISLocationComponent.SyncAction.SurfaceAlignedYawRespected);
            _hpTransform.UpdateUnityTransformWorldSpace();
            // OnTransformed fires from LateUpdate, so several moves in one frame raise it only
            // once.
            sendLateUpdate = true;
        }
    }

    bool sendLateUpdate;
    void LateUpdate()
    {
        if (sendLateUpdate)
        {
            sendLateUpdate = false;
            OnTransformed();
        }
    }
}
