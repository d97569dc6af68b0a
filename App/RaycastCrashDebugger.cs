/*
 * Fires random raycasts through the combined bounds of all loaded project objects, one per Update
 * call, optionally logging each ray's endpoints and drawing it in the scene view. The bounds are
 * rebuilt whenever the loaded flag turns true. Update does nothing until the bounds have a
 * non-zero size.
 */
using VALVIDEX.Placement;
using VALVIDEX.Utility;
using UnityEngine;
using Zenject;

public class RaycastCrashDebugger : MonoBehaviour
{
    public int targetFrameRate = 1;
    public bool logCoordinates = false;

    [Inject] public readonly IProjectObjectController ProjectObjectController = null;
    [Inject] public readonly IProjectObjectManager ProjectObjectManager = null;

    [Inject] public readonly ISceneRaycaster SceneRaycaster = null;
    Bounds _projectBounds;

    protected virtual void OnEnable()
    {
        ProjectObjectController.AllProjectObjectsLoaded.OnValueChanged += AllProjectObjectsLoaded;
        // Also called directly, so the bounds are built when the component is enabled after
        // loading has already finished.
        AllProjectObjectsLoaded();
    }

    protected virtual void OnDisable()
    {
        ProjectObjectController.AllProjectObjectsLoaded.OnValueChanged -= AllProjectObjectsLoaded;
    }

    void AllProjectObjectsLoaded()
    {
        if (ProjectObjectController.AllProjectObjectsLoaded.Value == false)
            return;

        _projectBounds = default;
        foreach (var obj in ProjectObjectManager.ProjectObjects)
        {
            if (HierarchyUtils.TryGetBounds(obj.Renderers, out var b))
            {
                // A default Bounds marks "nothing yet", so the first object's bounds become the
                // start instead of growing outward from the origin.
                if (_projectBounds == default)
                {
                    _projectBounds = b;
                }
                else
                {
                    _projectBounds.Encapsulate(b);
                }
            }
        }
    }

    protected virtual void Update()
    {
        // Zero size means no object yielded renderer bounds, so there is nothing to aim at.
        if (_projectBounds.size == default)
            return;

        var timer = SimpleTimer.Start();
        while (timer.ElapsedTime < 1f / targetFrameRate)
        {
            var from = GetRandomPointInBounds();
            var to = GetRandomPointInBounds();
            // Pulls the end point three quarters of the way to the centre. With to.x = 0 and
            // centre.x = 10, to.x becomes 7.5, so rays tend to pass through the middle of the
            // project.
            to = Vector3.Lerp(to, _projectBounds.center, .75f);
            if (logCoordinates)
                Debug.Log($"{from.x},{from.y},{from.z} -> {to.x},{to.y},{to.z}");

            Ray ray = new(from, to - from);
            SceneRaycaster.RayCast(ray, -5, null, false);
            Debug.DrawRay(from, to - from, Color.red, 1.0f);
            // Returning inside the loop limits each Update call to a single ray.
            return;
        }
    }

    Vector3 GetRandomPointInBounds()
    {
        var min = _projectBounds.min;
        var max = _projectBounds.max;
        var random = new Vector3(
            Random.Range(min.x, max.x),
            Random.Range(min.y, max.y),
            Random.Range(min.z, max.z)
            );

        return random;
    }
}
