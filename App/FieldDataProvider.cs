/*
 * Binds one value across many source objects for an editing UI: a getter reads each source, an
 * optional setter writes back, and the combined reading is cached as a MixedValue.
 * GatherMixedValue fills that cache and the bound EventfulValue. Bind also subscribes so later
 * edits to the bound value are written to every bound source, and Unbind removes that link. The
 * static extensions run the same checks and applies over a whole set of providers.
 */
using System;
using System.Collections.Generic;
using Deets;

public static class FieldDataProviderExtensions
{
    /// <summary>
    /// Stops at the first field that reports a change; an empty field list gives false.
    /// </summary>
    public static bool HasAnyValueChanged<TSource>(this IEnumerable<IFieldDataProvider<TSource>> fields, IEnumerable<TSource> sources)
    {
        foreach (var field in fields)
        {
            if (field.HasValueChanged(sources))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True as soon as any source has any field whose bound single value differs from what the
    /// getter reads now.
    /// </summary>
    public static bool IsAnyBoundValueDifferent<TSource>(this IEnumerable<IFieldDataProvider<TSource>> fields, IEnumerable<TSource> sources)
    {
        foreach (var source in sources)
        {
            if (IsAnyBoundValueDifferent(fields, source))
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsAnyBoundValueDifferent<TSource>(this IEnumerable<IFieldDataProvider<TSource>> fields, TSource source)
    {
        foreach (var field in fields)
        {
            if (field.IsBoundValueDifferent(source))
            {
                return true;
            }
        }

        return false;
    }

    public static void GatherMixedValues<TSource>(this IEnumerable<IFieldDataProvider<TSource>> fields, IEnumerable<TSource> sources)
    {
        foreach (var field in fields)
        {
            field.GatherMixedValue(sources);
        }
    }

    /// <summary>
    /// Every field is visited rather than stopping at the first success, so each settable field
    /// gets its bound value; the result is true if at least one field applied.
    /// </summary>
    public static bool TryApplyBoundValues<TSource>(this IEnumerable<IFieldDataProvider<TSource>> fields, TSource source)
    {
        var mixed = false;

        foreach (var field in fields)
        {
            if (field.TryApplyBoundValue(source))
            {
                mixed = true;
            }
        }

        return mixed;
    }

    public static bool TryApplyMixedValues<TSource>(this IEnumerable<IFieldDataProvider<TSource>> fields, TSource source)
    {
        var mixed = false;

        foreach (var field in fields)
        {
            if (field.TryApplyMixedValue(source))
            {
                mixed = true;
            }
        }

        return mixed;
    }

    /// <summary>
    /// Applies each field's cached value to each source in turn; true if any field applied to any
    /// source.
    /// </summary>
    public static bool TryApplyMixedValues<TSource>(this IEnumerable<IFieldDataProvider<TSource>> fields, IEnumerable<TSource> sources)
    {
        var mixed = false;

        foreach (var source in sources)
        {
            if (TryApplyMixedValues(fields, source))
            {
                mixed = true;
            }
        }

        return mixed;
    }
}

public class FieldDataProvider<TSource, TValue> : IFieldDataProvider<TSource>
{
    /// <summary>
    /// A null SetValue makes every write path below skip the sources; SetValues still updates the
    /// cached value.
    /// </summary>
    public readonly Func<TSource, TValue> GetValue;
    public readonly Action<TSource, TValue> SetValue;

    private IEnumerable<TSource> _sources;
    private MixedValue<TValue> _mixedValue;

    public MixedValue<TValue> MixedValue => _mixedValue;
    public EventfulValue<MixedValue<TValue>> BoundValue { get; private set; }

    public FieldDataProvider(Func<TSource, TValue> getValue, Action<TSource, TValue> setValue = null)
    {
        GetValue = getValue;
        SetValue = setValue;
    }

    public MixedValue<TValue> GatherMixedValue(IEnumerable<TSource> sources)
    {
        // The cache is reset before combining, so values from an earlier gather never mix into
        // this one.
        _mixedValue = default;

        foreach (var source in sources)
        {
            _mixedValue.SetValue(GetValue(source));
        }

        if (BoundValue != null)
        {
            BoundValue.Value = _mixedValue;
        }

        return _mixedValue;
    }

    void IFieldDataProvider<TSource>.GatherMixedValue(IEnumerable<TSource> sources)
    {
        GatherMixedValue(sources);
    }

    public void SetValues(IEnumerable<TSource> sources, TValue value)
    {
        // The cache is updated before the null-setter check, so a read-only provider still
        // remembers the value it was given.
        _mixedValue = new MixedValue<TValue>(value);

        if (SetValue is null)
        {
            return;
        }

        foreach (var source in sources)
        {
            SetValue(source, value);
        }
    }

    public bool TrySetMixedValues(IEnumerable<TSource> sources, MixedValue<TValue> mixed)
    {
        // A MixedValue that yields no single value writes nothing and returns false.
        if (!mixed.TryGetValue(out var value))
        {
            return false;
        }

        SetValues(sources, value);
        return true;
    }

    public void Bind(IEnumerable<TSource> sources, EventfulValue<MixedValue<TValue>> value)
    {
        _sources = sources;
        BoundValue = value;

        // The subscription is added after this assignment, so filling the bound value here does
        // not write back to the sources.
        BoundValue.Value = GatherMixedValue(sources);
        BoundValue.OnValueChanged += TrySetMixedValues;
    }

    public void Unbind()
    {
        if (BoundValue != null)
        {
            BoundValue.OnValueChanged -= TrySetMixedValues;
        }

        _sources = default;
        BoundValue = default;
    }

    /// <summary>
    /// Unbind runs first so the change handler is removed before Bind adds it again with the same
    /// sources and bound value.
    /// </summary>
    public void Rebind()
    {
        if (BoundValue is null || _sources is null)
        {
            return;
        }

        var sources = _sources;
        var mixed = BoundValue;

        Unbind();
        Bind(sources, mixed);
    }

    void TrySetMixedValues()
    {
        if (BoundValue is null || _sources is null)
        {
            return;
        }

        TrySetMixedValues(_sources, BoundValue.Value);
    }

    /// <summary>
    /// Same fill as Bind, but change notifications go to the caller's action instead of writing
    /// back to the sources.
    /// </summary>
    public void BindTo(IEnumerable<TSource> sources, EventfulValue<MixedValue<TValue>> value, Action to)
    {
        _sources = sources;
        BoundValue = value;
        BoundValue.Value = GatherMixedValue(sources);
        BoundValue.OnValueChanged += to;
    }

    public bool HasValueChanged(IEnumerable<TSource> sources)
    {
        if (!_mixedValue.TryGetValue(out var oldValue))
        {
            // As long as the values aren't all the same, this hasn't changed
            return false;
        }

        foreach (var source in sources)
        {
            var newValue = GetValue(source);
            if (!EqualityComparer<TValue>.Default.Equals(oldValue, newValue))
            {
                // A value is different
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Writes the bound single value into one source and makes it the cached value; fails without a
    /// setter, without a binding, or when the bound value yields no single value.
    /// </summary>
    public bool TryApplyBoundValue(TSource source)
    {
        if (SetValue is null || BoundValue is null || !BoundValue.Value.TryGetValue(out var value))
        {
            // Can't apply
            return false;
        }

        SetValue(source, value);
        _mixedValue = value;
        return true;
    }

    /// <summary>
    /// Pushes the cached single value into one source and copies the cache back into the bound
    /// value when one is bound.
    /// </summary>
    public bool TryApplyMixedValue(TSource source)
    {
        if (SetValue is null || !_mixedValue.TryGetValue(out var value))
        {
            // Can't apply
            return false;
        }

        SetValue(source, value);

        if (BoundValue != null)
        {
            BoundValue.Value = _mixedValue;
        }

        return true;
    }

    public bool IsBoundValueDifferent(TSource source)
    {
        if (BoundValue != null && BoundValue.Value.TryGetValue(out var value))
        {
            return !EqualityComparer<TValue>.Default.Equals(value, GetValue(source));
        }

        return false;
    }

    public override string ToString()
    {
        return $"{GetType().Name}<{typeof(TSource).Name}, {typeof(TValue).Name}>(Mixed={_mixedValue}, Bound={BoundValue})";
    }
}
