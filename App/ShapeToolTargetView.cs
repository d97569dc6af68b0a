/*
 * Moves a cursor object to the pointer hit and shows the marker for the pending click operation. A
 * change to either the hit or the operation triggers a refresh. A hit change also repositions the
 * cursor and recolours the orb by snap state. It re-evaluates the operation marker, because the
 * Select marker depends on the hit type, and shows or hides a separate marker at the nearest snap
 * candidate.
 */
using UnityEngine;
using Zenject;

public class ShapeToolTargetView : MonoBehaviour
{
    /// <summary>
    /// Read in Awake, so it must be injected before Awake runs.
    /// </summary>
    [Inject]
    public readonly IShapeToolTarget Target;
    [field:SerializeField]
    public GameObject PlaceModel { get; private set; }
    [field: SerializeField]
    public GameObject SelectModel { get; private set; }
    [field: SerializeField]
    public GameObject NearestModel { get; private set; }
    [field: SerializeField]
    public GameObject BifurcateModel { get; private set; }
    [field: SerializeField]
    public Renderer OrbRenderer { get; private set; }
    [field: SerializeField]
    public Color NotSnappedColour { get; private set; }
    [field: SerializeField]
    public Color SnappedColour { get; private set; }

    protected virtual void Awake()
    {
        // The handlers stay registered until OnDestroy, including while the object is disabled.
        Target.Target.InvokeAndRegisterOnValueChanged(OnTargetChanged);
        Target.Operation.InvokeAndRegisterOnValueChanged(OnOperationChanged);
    }

    protected virtual void OnDestroy()
    {
        Target.Target.OnValueChanged -= OnTargetChanged;
        Target.Operation.OnValueChanged -= OnOperationChanged;
    }

    private void OnTargetChanged()
    {
        var target = Target.Target.Value;
        var rotation = MathUtilities.SafeLookRotation(target.normal);

        transform.SetPositionAndRotation(target.position, rotation);
        SetColour();
        OnOperationChanged();

        // A zero vector means there is no candidate, so a candidate exactly at the world origin is
        // not shown.
        if(target.nearestPosition != default)
        {
            NearestModel.SetActive(true);
            NearestModel.transform.position = target.nearestPosition;
        }
        else if(NearestModel.activeSelf)
        {
            NearestModel.SetActive(false);
        }
    }

    private void OnOperationChanged()
    {
        switch (Target.Operation.Value)
        {
            case ShapeToolClickOperation.None:
            default:
                SetModel(null);
                break;
            case ShapeToolClickOperation.Place:
                SetModel(PlaceModel);
                break;
            case ShapeToolClickOperation.Select:
                // A Select on a face shows no select marker.
                SetModel(Target.Target.Value.type == ShapeToolRaycastHit.TargetType.Face ? null : SelectModel);
                break;
            case ShapeToolClickOperation.Bifurcate:
                SetModel(BifurcateModel);
                break;
        }
    }

    private void SetModel(GameObject model)
    {
        // Every model other than the one passed is hidden, and null hides all three. NearestModel
        // is handled separately.
        PlaceModel.SetActive(PlaceModel == model);
        SelectModel.SetActive(SelectModel == model);
        BifurcateModel.SetActive(BifurcateModel == model);
    }

    public void SetColour()
    {
        var target = Target.Target.Value;
        var materials = ObjectPool.AcquireList<Material>();

        OrbRenderer.GetMaterials(materials);

        foreach (var material in materials)
        {
            // The colour switches between snapped and not snapped while each material keeps its
            // own alpha.
            var alpha = material.color.a;
            var colour = target.isSnapped ? SnappedColour : NotSnappedColour;
            colour.a = alpha;
            material.color = colour;
        }

        ObjectPool.Release(materials);
    }

}
