/*
 * Base for inspector providers that expose a selection of transformable objects to the shared
 * Transform panel. ProvideData drops any previous binding and asks the subclass for its objects.
 * On success it registers itself in the panel's Providers, subscribes to selection and transform
 * events, refreshes the panel, and sets field interactivity from the provider's Feature. The panel
 * then pulls transforms through GetPositionAndRotation and pushes edits through the Apply methods.
 * Each Apply method skips destroyed objects and wraps each write in BeginTransforming and
 * EndTransforming.
 */
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Placement;
using UnityEngine;

public abstract class TransformablesDataProvider : ITransformProvider, IInspectorDataProvider
{
    public readonly ITransformableController TransformableController;
    protected IEnumerable<ITransformableObject> _transformables;
    protected TransformInspectorData _transformData;

    public abstract Feature Feature { get; }

    public TransformablesDataProvider(ITransformableController transformableController)
    {
        TransformableController = transformableController;
    }

    public void ProvideData(InspectorData data)
    {
        // Unbinding has to happen while _transformData still points at the old panel, because the
        // Refresh delegate being removed belongs to that instance.
        if (_transformData != null)
        {
            UnbindRefreshCallbacks();
        }

        _transformData = null;
        _transformables = null;
        
        if (!TryGetTransformables(data, out var transformables))
        {
            return;
        }

        // Several providers can add themselves to the same panel's Providers list, and the panel
        // combines values across all of them.
        _transformData = data.GetOrCreate<TransformInspectorData>().Value;
        _transformables = transformables;
        BindRefreshCallbacks();

        _transformData.Providers.Add(this);
        _transformData.Refresh();

        // Set after Refresh, because Refresh replaces PositionVector and RotationVector with new
        // field data; setting the flag earlier would be lost.
        _transformData.PositionVector.Value.DataIsInteractable.Value = Feature.CanWrite;
        _transformData.RotationVector.Value.DataIsInteractable.Value = Feature.CanWrite;
    }
    
    protected abstract bool TryGetTransformables(InspectorData data, out IEnumerable<ITransformableObject> transformables);

    protected virtual void BindRefreshCallbacks()
    {
        TransformableController.OnSelectedTransformChanged += _transformData.Refresh;
        TransformableUtils.OnTransformed += OnTransformableTransformed;
    }

    protected virtual void UnbindRefreshCallbacks()
    {
        TransformableController.OnSelectedTransformChanged -= _transformData.Refresh;
        TransformableUtils.OnTransformed -= OnTransformableTransformed;
    }

    protected virtual void OnTransformableTransformed(ITransformableObject transformable)
    {
        // Only transforms of objects in this provider's own list trigger a refresh; Contains scans
        // the sequence linearly.
        if (_transformables.IsNullOrEmpty() || !_transformables.Contains(transformable))
        {
            return;
        }

        _transformData.Refresh();
    }

    protected void Refresh()
    {
        _transformData?.Refresh();
    }

    /// <summary>
    /// Enumerated lazily, so destroyed objects are filtered at read time. _transformables must
    /// already be set, which ProvideData does only on success.
    /// </summary>
    public System.Collections.Generic.IEnumerable<(VbVector3d, VbVector3d)> GetPositionAndRotation(CoordinateSpaces space)
    {
        foreach (var transformableObject in _transformables)
        {
            if (transformableObject.IsNullOrDestroyed())
            {
                continue;
            }
            
            TransformManipulation.GetPositionAndRotation(transformableObject.transform, space, out var pos, out var rot);
            yield return (pos, rot);
        }
    }

    public virtual void ApplyPosition(TransformInspectorValue pos)
    {
        foreach (var transformableObject in _transformables)
        {
            if (transformableObject.IsNullOrDestroyed())
            {
                continue;
            }
            
            transformableObject.BeginTransforming();
            TransformManipulation.SetPosition(transformableObject.transform, pos.Space, pos.Value);
            transformableObject.EndTransforming();
        }
    }

    public virtual void ApplyRotation(TransformInspectorValue rot)
    {
        foreach (var transformableObject in _transformables)
        {
            if (transformableObject.IsNullOrDestroyed())
            {
                continue;
            }
            
            transformableObject.BeginTransforming();
            TransformManipulation.SetRotation(transformableObject.transform, rot.Space, rot.Value);
            transformableObject.EndTransforming();
        }
    }

    public virtual void ApplyPositionAndRotation(TransformInspectorValue pos, TransformInspectorValue rot)
    {
        foreach (var transformableObject in _transformables)
        {
            if (transformableObject.IsNullOrDestroyed())
            {
                continue;
            }
            
            transformableObject.BeginTransforming();
            TransformManipulation.SetPositionAndRotation(transformableObject.transform, pos.Space, pos.Value, rot.Space, rot.Value);
            transformableObject.EndTransforming();
        }
    }
}
