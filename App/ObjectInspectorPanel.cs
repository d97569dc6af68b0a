/*
 * Base classes for inspector panels. The non-generic class has default behaviour: it accepts any
 * target list, allows multi-select, and finds its RectTransform in OnValidate. The generic
 * subclass accepts targets only when each one yields a proxy of T. It stores them in Targets,
 * combines them into MixedValue results, and writes a value to all of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class ObjectInspectorPanel : MonoBehaviour, IObjectInspectorPanel
{
    public abstract string Name { get; }
    [field: SerializeField] public RectTransform Transform { get; private set; }
    public virtual Type TargetType => typeof(object);
    public virtual bool AllowMultiSelect => true;
    public virtual bool HasContextMenu => false;

    protected virtual void OnValidate()
    {
        if (Transform == null) Transform = GetComponent<RectTransform>();
    }

    public virtual bool TryShow(IList<object> targets) => true;
    public virtual void Hide()
    {
        // Unity's overloaded equality treats a destroyed component as null, so calling Hide after
        // destruction does nothing.
        if (this != null)
            gameObject.SetActive(false);
    }
    public void Refresh() => GetComponentInParent<InspectorView>().RefreshPanel(this);
}

/// <typeparam name="T">fields are gathered for this type as a mixed value if there are multiple targets of this type</typeparam>
public abstract class ObjectInspectorPanel<T> : ObjectInspectorPanel where T : class
{
    public override string Name => typeof(T).Name;
    public override Type TargetType => typeof(T);
    public List<T> Targets { get; private set; }
    public T Target => Targets?[0];

    public override bool TryShow(IList<object> targets)
    {
        if (!base.TryShow(targets)) return false;
        int count = targets.Count;
        // A selection of zero or several targets is rejected when the panel does not allow
        // multi-select.
        if (count != 1 && !AllowMultiSelect) return false;

        if (Targets == null)
            Targets = new List<T>();
        else
        {
            Targets.EnsureCapacity(count);
            Targets.Clear();
        }

        for (int i = 0; i < count; ++i)
        {
            // Any target without a T proxy rejects the whole selection. The targets added before
            // it stay in Targets.
            if (targets[i].TryGetProxy(out T target)) Targets.Add(target);
            else return false;
        }

        // An empty target list reaches this line with no targets added, so it is rejected.
        return Targets.Count > 0;
    }

    public override void Hide()
    {
        Targets?.Clear();
        base.Hide();
    }

    public MixedValue<TValue> GetMixedValue<TValue>(Func<T, TValue> getValue)
    {
        var mixed = new MixedValue<TValue>();
        foreach (var target in Targets)
        {
            mixed.SetValue(getValue(target));
        }
        return mixed;
    }

    public void SetValue<TValue>(Action<T, TValue> setValue, TValue value)
    {
        foreach (var target in Targets)
        {
            setValue(target, value);
        }
    }
}
