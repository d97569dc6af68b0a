/*
 * Backs the inspector's Transform panel. It shows the combined position and rotation of every
 * registered provider's objects, offers copy and paste buttons over the transform clipboard, and
 * pushes typed or pasted values back through the providers. Refresh reloads the clipboard,
 * rebuilds the button lists, then calls ConfigureTransform, which reads the combined transform in
 * the static Space and rebuilds both vector fields with setters bound to the shown values. Each
 * apply runs all providers inside one UndoRedoGroup context, then reconfigures the panel from the
 * objects' new transforms.
 */
using System;
using System.Collections.Generic;
using Deets;
using VALVIDEX.Placement;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Tags a vector with the coordinate space it was read in, so the providers receive that space
/// along with the value when it is applied.
/// </summary>
public readonly struct TransformInspectorValue
{
    public readonly CoordinateSpaces Space;
    public readonly VbVector3d Value;

    public TransformInspectorValue(CoordinateSpaces space, VbVector3d value)
    {
        Space = space;
        Value = value;
    }
}

public class TransformInspectorData : IInspectorItemData, IDisposable
{

    /// <summary>
    /// The values last shown, kept so that Copy stores exactly what the panel displays, including
    /// NaN components for a mixed selection.
    /// </summary>
    [HideField] TransformInspectorValue _currentPosition;
    [HideField] TransformInspectorValue _currentRotation;
    public string PanelName => "Transform";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.Transform;

    [DisplayName("")]
    public readonly NamedActionList Actions = new NamedActionList();

    public readonly EventfulValue<BinaryToggleFieldData> CoordinateSpace = new EventfulValue<BinaryToggleFieldData>(new BinaryToggleFieldData("Grid", "Lat/Long", 140));
    /// <summary>
    /// Static, so the chosen Grid or Lat/Long space is shared by every instance rather than reset
    /// per panel.
    /// </summary>
    public static readonly EventfulValue<CoordinateSpaces> Space = new EventfulValue<CoordinateSpaces>();

    public readonly NamedActionList Position = new NamedActionList();

    [DisplayName("")]
    public readonly EventfulValue<VectorFieldData> PositionVector = new EventfulValue<VectorFieldData>();

    public readonly NamedActionList Rotation = new NamedActionList();

    [DisplayName("")]
    public readonly EventfulValue<VectorFieldData> RotationVector = new EventfulValue<VectorFieldData>();

    /// <summary>
    /// Filled by TransformablesDataProvider.ProvideData. ConfigureTransform combines all entries,
    /// and each apply is forwarded to every entry.
    /// </summary>
    [HideField] public readonly List<ITransformProvider> Providers = new List<ITransformProvider>();

    public TransformInspectorData()
    {
        // The handler sits on a static event, so this instance stays referenced until Dispose
        // removes it.
        Clipboard<TransformCopyData>.OnDataChanged += ConfigureCopyPaste;
    }

    public void Dispose()
    {
        Clipboard<TransformCopyData>.OnDataChanged -= ConfigureCopyPaste;
    }

    public void Refresh(object a)
    {
        Refresh();
    }

    public void Refresh()
    {
        Clipboard<TransformCopyData>.ReadCopyBuffer();
        ConfigureCopyPaste();

        ConfigureTransform();
    }

    void ConfigureCopyPaste()
    {
        var copyBuffer = TransformCopyData.Clipboard;
        // Paste All is enabled when either part is stored; pasting then applies only the parts
        // that exist.
        var hasData = copyBuffer.Position.HasValue || copyBuffer.Rotation.HasValue;
        var isReadOnly = !Features.Programme.CanWrite;

        // A null action is given to a Paste entry when nothing matching is stored or the programme
        // is read-only.
        Actions.SetContents(new[]
        {
            new NamedAction("Copy All", () => Copy(TransformCopyMode.All)),
            new NamedAction("Paste All", hasData && !isReadOnly ? () => Paste(TransformCopyMode.All) : (UnityAction)null)
        }, true);
        
        Position.SetContents(new[]
        {
            new NamedAction("Copy", () => Copy(TransformCopyMode.Position)),
            new NamedAction("Paste", copyBuffer.Position.HasValue && !isReadOnly ? () => Paste(TransformCopyMode.Position) : (UnityAction)null)
        }, true);
        
        Rotation.SetContents(new[]
        {
            new NamedAction("Copy", () => Copy(TransformCopyMode.Rotation)),
            new NamedAction("Paste", copyBuffer.Rotation.HasValue && !isReadOnly ? () => Paste(TransformCopyMode.Rotation) : (UnityAction)null)
        }, true);

    }

    void Copy(TransformCopyMode copyMode)
    {
        TransformCopyData.Copy(copyMode, _currentPosition, _currentRotation);
        ConfigureCopyPaste();
    }

    void Paste(TransformCopyMode copyMode)
    {
        // Paste filters only by mode, not by coordinate space; each value carries its own Space
        // into the providers.
        var data = TransformCopyData.GetData(copyMode);

        if (data.Position != null && data.Rotation != null)
        {
            ApplyPositionAndRotation(data.Position.Value, data.Rotation.Value);
        }
        else if(data.Position != null)
        {
            ApplyPosition(data.Position.Value);
        }
        else if(data.Rotation != null)
        {
            ApplyRotation(data.Rotation.Value);
        }
    }

    void ConfigureTransform()
    {
        var space = Space.Value;

        void SetGridMode(MixedValue<bool> isOn)
        {
            // Turning the toggle on casts to enum value 1 and off to 0, while SetValue below turns
            // it on when Space is Grid, so these two mappings must agree.
            Space.Value = (CoordinateSpaces)(isOn.Value ? 1 : 0);
            ConfigureTransform();
        }

        // The handler is detached while the toggle is synced from Space, so updating the display
        // does not call SetGridMode and recurse. Removing it before adding keeps exactly one
        // subscription across repeated calls.
        CoordinateSpace.Value.Value.OnValueChangedTo -= SetGridMode;
        CoordinateSpace.Value.Value.SetValue(Space.Value == CoordinateSpaces.Grid);
        CoordinateSpace.Value.Value.OnValueChangedTo += SetGridMode;

        // Components that differ between objects come back as NaN. Rotations are rounded to 3
        // decimals, and a component of 360 becomes 0, so 359.999999999999 is shown as 0.
        TransformUtils.GetPositionAndRotation(Providers, space, out var position, out var rotation);

        ConfigurePosition(space, position);
        ConfigureRotation(space, rotation);
    }

    void ConfigurePosition(CoordinateSpaces space, VbVector3d position)
    {
        _currentPosition = new TransformInspectorValue(space, position);
        var x = "X";
        var y = "Y";
        var z = "Z";

        switch (space)
        {
            case CoordinateSpaces.Coordinates:
                x = "Latitude";
                y = "Longitude";
                z = "Altitude";
                break;
        }

        // These captured components let each axis setter rebuild the full vector, replacing only
        // its own axis with the typed value.
        var _x = position.x;
        var _y = position.y;
        var _z = position.z;

        var valuesVec = new VectorFieldData();
        var decimalDegrees = NamedNumber.OptionalUnitsDecimalPlaces(space == CoordinateSpaces.Grid,5);
        valuesVec.SetValues(
            new NamedNumber(x, position.x, (a) => ApplyPosition(space, a, _y, _z), unitsDecimalPlaces: decimalDegrees),
            new NamedNumber(y, position.y, (a) => ApplyPosition(space, _x, a, _z), unitsDecimalPlaces: decimalDegrees),
            new NamedNumber(z, position.z, (a) => ApplyPosition(space, _x, _y, a), unitsDecimalPlaces: decimalDegrees)
        );
        valuesVec.GridVisualOverride.Value = space == CoordinateSpaces.Grid;

        PositionVector.Value = valuesVec;
    }

    void ConfigureRotation(CoordinateSpaces space, VbVector3d rotation)
    {
        _currentRotation = new TransformInspectorValue(space, rotation);
        var x = "X";
        var y = "Y";
        var z = "Z";

        switch (space)
        {
            case CoordinateSpaces.Coordinates:
                x = "Pitch";
                y = "Heading";
                z = "Roll";
                break;
        }

        var _x = rotation.x;
        var _y = rotation.y;
        var _z = rotation.z;

        var valuesVec = new VectorFieldData();
        valuesVec.SetValues(
            new NamedNumber(x, rotation.x, (a) => ApplyRotation(space, a, _y, _z)),
            new NamedNumber(y, rotation.y, (a) => ApplyRotation(space, _x, a, _z)),
            new NamedNumber(z, rotation.z, (a) => ApplyRotation(space, _x, _y, a))
        );
        valuesVec.GridVisualOverride.Value = space == CoordinateSpaces.Grid;

        RotationVector.Value = valuesVec;
    }

    void ApplyPosition(CoordinateSpaces space, double x, double y, double z)
    {
        ApplyPosition(new TransformInspectorValue(space, new VbVector3d(x, y, z)));
    }

    void ApplyRotation(CoordinateSpaces space, double x, double y, double z)
    {
        ApplyRotation(new TransformInspectorValue(space, new VbVector3d(x, y, z)));
    }

    void ApplyPositionAndRotation(TransformInspectorValue pos, TransformInspectorValue rot)
    {
        // Opened before any provider writes and disposed when the method returns, so every
        // provider's change falls inside the same undo group.
        using var _ = UndoRedoGroup.OpenFirstContext();
        
        foreach (var provider in Providers)
        {
            provider.ApplyPositionAndRotation(pos, rot);
        }

        // Re-reads the transforms after writing, so the fields show the rounded values the objects
        // actually took.
        ConfigureTransform();
    }

    void ApplyPosition(TransformInspectorValue pos)
    {
        using var _ = UndoRedoGroup.OpenFirstContext();
        
        foreach (var provider in Providers)
        {
            provider.ApplyPosition(pos);
        }

        ConfigureTransform();
    }

    void ApplyRotation(TransformInspectorValue rot)
    {
        using var _ = UndoRedoGroup.OpenFirstContext();
        
        foreach (var provider in Providers)
        {
            provider.ApplyRotation(rot);
        }

        ConfigureTransform();
    }
}
