/*
 * A selectable marker on a path that stores a timestamp and its owning object. Each frame it
 * scales with distance from the main camera, so its on-screen size stays about the same.
 */
using System;
using UnityEngine;

public class StreamObjectPathKeyframe : MonoBehaviour, ISceneSelectable
{
    [field: SerializeField] public float Size { get; private set; } = 0.7f;
    [field: SerializeField] public Transform Transform { get; private set; }
    [field: SerializeField] public Renderer Renderer { get; private set; }
    
    public DateTime DateTime { get; private set; }
    public ISelectable Owner { get; private set; }
    
    public string SelectableType => "Stream Data";

    public void Set(Vector3 localPosition, DateTime dateTime, ISelectable owner, Material[] materials)
    {
        Transform.localPosition = localPosition;
        // Scale stays zero until LateUpdate sets it from the camera distance.
        Transform.localScale = Vector3.zero;
        DateTime = dateTime;
        Owner = owner;
        Renderer.sharedMaterials = materials;
        gameObject.layer = LorsaniaLayers.Shapes;
    }

    protected virtual void LateUpdate()
    {
        var camera = Camera.main.transform;
        // Example: Size 0.7 at 10 units from the camera gives a uniform scale of 7.
        var scale = Size * Vector3.Distance(Transform.position, camera.position);
        Transform.localScale = scale * Vector3.one;
    }
}
