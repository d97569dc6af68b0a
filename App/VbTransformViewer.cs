/*
 * Copies the transform into the serialized VbTransform when enabled and every frame, and writes
 * inspector edits to that field back onto the transform.
 */
using UnityEngine;


public class VbTransformViewer : MonoBehaviour
{
    public VbTransform vbTransform;

    protected virtual void OnValidate()
    {
        vbTransform.Apply(transform);
    }

    protected virtual void OnEnable()
    {
        vbTransform = VbTransformExtensions.From(transform);
    }

    protected virtual void Update()
    {
        OnEnable(); // for properties
    }
}
