/*
 * Holds inspector field data for a resource's offset from its parent and, in the derived
 * ResourcePathData, for placing it along a path. The position and rotation offsets live on the
 * assigned IResourceParentMenu. Refresh mirrors them into X, Y and Z number rows whose callbacks
 * write edits straight back, and updates the Copy, Paste and Default action rows against the
 * clipboard. A change of either offset calls Refresh through handlers added when
 * ResourceParentMenu is set, and _ignoreEvents keeps writes made during a refresh from looping.
 * The menu must be assigned before Refresh runs, and Dispose must be called to drop the static
 * clipboard handler.
 */
using System.Collections.Generic;
using Deets;
using TMPro;
using LocalisationUnits;

namespace TELSANIA.Resources
{
    public abstract class ResourceParentingData
    {
        /// <summary>
        /// Re-entrancy guard. It is true while Refresh runs, so offset writes and nested Refresh
        /// calls triggered by the rebuild are dropped, and it stays true after Dispose.
        /// </summary>
        [HideField]
        private bool _ignoreEvents;

        [HideField]
        private IResourceParentMenu _resourceParentMenu;
        [HideField]
        public IResourceParentMenu ResourceParentMenu
        {
            get => _resourceParentMenu;
            // Assigning the same instance returns early so handlers are not added twice. The old
            // menu's handlers are removed before the new one's are added, and assigning null only
            // detaches.
            set
            {
                if (ReferenceEquals(_resourceParentMenu, value))
                {
                    return;
                }

                if (_resourceParentMenu != null)
                {
                    _resourceParentMenu.PositionOffset.OnValueChanged -= Refresh;
                    _resourceParentMenu.RotationOffset.OnValueChanged -= Refresh;
                }
                
                _resourceParentMenu = value;
                
                if (_resourceParentMenu != null)
                {
                    _resourceParentMenu.PositionOffset.OnValueChanged += Refresh;
                    _resourceParentMenu.RotationOffset.OnValueChanged += Refresh;
                }
            }
        }

        /// <summary>
        /// Master copies of the three actions, always in the order Copy, Paste, Default.
        /// RefreshActions addresses Paste and Default by index 1 and 2, and PositionOffset holds
        /// the versions actually shown.
        /// </summary>
        [HideField]
        private readonly NamedAction[] PositionActions;
        public readonly NamedActionList PositionOffset = new NamedActionList();
        
        [DisplayName("")]
        public readonly EventfulValue<VectorFieldData> Position = new EventfulValue<VectorFieldData>(new VectorFieldData());
        
        [HideField]
        private readonly NamedAction[] RotationActions;
        public readonly NamedActionList RotationOffset = new NamedActionList();

        [DisplayName("")] 
        public readonly EventfulValue<VectorFieldData> Rotation = new EventfulValue<VectorFieldData>(new VectorFieldData());

        /// <summary>
        /// Offset last written through ApplyPosition. Together with the row count, it decides
        /// whether ConfigurePosition must rebuild the rows.
        /// </summary>
        [HideField]
        private VbVector3d _displayPosition = VbVector3d.NaN;

        /// <summary>
        /// Offset the rotation rows were last built from or written through ApplyRotation.
        /// </summary>
        [HideField]
        private VbVector3d _displayRotation = VbVector3d.NaN;

        /// <summary>
        /// Set only through SetInteractable. It gates edits and the Default action, and decides
        /// whether real values or zeros are shown.
        /// </summary>
        private bool _hasValidMount;

        public ResourceParentingData()
        {
            // Default gets an action only if the feature could write when this object was built,
            // since CanWrite is read once here. The lambdas read _resourceParentMenu when invoked,
            // so the menu must be set by then.
            PositionActions = new []
            {
                new NamedAction("Copy", () => Copy(TransformCopyMode.Position)), 
                new NamedAction("Paste", () =>  Paste(TransformCopyMode.Position)), 
                new NamedAction("Default",  Features.ProjectResources.CanWrite ? () => _resourceParentMenu.PositionOffset.Value = default(VbVector3d) : null)
            };

            RotationActions = new[]
            {
                new NamedAction("Copy", () => Copy(TransformCopyMode.Rotation)), 
                new NamedAction("Paste", () => Paste(TransformCopyMode.Rotation)), 
                new NamedAction("Default", Features.ProjectResources.CanWrite ? () => _resourceParentMenu.RotationOffset.Value = default(VbVector3d) : null)
            };
            
            PositionOffset.SetContents(PositionActions);
            RotationOffset.SetContents(RotationActions);
            
            // A static event subscription that keeps this instance reachable until Dispose removes
            // it.
            Clipboard<TransformCopyData>.OnDataChanged += RefreshActions;
        }

        public virtual void Dispose()
        {
            // Never reset, so a disposed instance ignores any later Refresh and offset edits.
            _ignoreEvents = true;

            Clipboard<TransformCopyData>.OnDataChanged -= RefreshActions;
            if (_resourceParentMenu != null)
            {
                _resourceParentMenu.PositionOffset.OnValueChanged -= Refresh;
                _resourceParentMenu.RotationOffset.OnValueChanged -= Refresh;
            }
        }
        
        public virtual void Refresh()
        {
            if (_ignoreEvents)
            {
                return;
            }
            _ignoreEvents = true;
            
            // The clipboard is read before RefreshActions so Paste availability matches its
            // current contents.
            Clipboard<TransformCopyData>.ReadCopyBuffer();
            RefreshActions();

            ConfigureTransform();

            _ignoreEvents = false;
        }
        
        private void Copy(TransformCopyMode copyMode)
        {
            TransformCopyData.Copy(copyMode,
                new TransformInspectorValue(CoordinateSpaces.Grid, _resourceParentMenu.PositionOffset),
                new TransformInspectorValue(CoordinateSpaces.Grid, _resourceParentMenu.RotationOffset));
            // Re-evaluated so the matching Paste becomes usable right after a copy.
            RefreshActions();
        }

        private void Paste(TransformCopyMode copyMode)
        {
            // Only the parts the clipboard holds are written. Each write raises that offset's
            // change event and so a Refresh.
            TransformCopyData data = TransformCopyData.GetData(copyMode, CoordinateSpaces.Grid);

            if (data.Position.HasValue)
            {
                _resourceParentMenu.PositionOffset.Value = data.Position.Value.Value;
            }
            if (data.Rotation.HasValue)
            {
                _resourceParentMenu.RotationOffset.Value = data.Rotation.Value.Value;
            }
        }
    
        private void ConfigureTransform()
        {
            ConfigurePosition();
            ConfigureRotation();
        }

        private void ConfigurePosition()
        {
            // The interactivity flags are updated on every call, even when the number rows below
            // are kept.
            Position.Value.DataIsInteractable.Value = _hasValidMount;
            Position.Value.GridVisualOverride.Value = _hasValidMount;
            
            VbVector3d value = _resourceParentMenu.PositionOffset.Value;
            // The rows are kept when the offset matches the last written value and all three rows
            // exist; otherwise they are rebuilt.
            if (_displayPosition == value && Position.Value.Values.Count == 3)
            {
                return;
            }

            // Axes are captured when the rows are built, so each row's callback changes one axis
            // and keeps the other two. Example: with offset (1, 2, 3), editing Y to 5 calls
            // ApplyPosition(1, 5, 3).
            double x = value.x;
            double y = value.y;
            double z = value.z;
            int decimals = 5;
            // Without a valid mount the rows show zeros instead of the stored offset.
            Position.Value.SetValues(new NamedNumber("X", _hasValidMount ? value.x : 0f, newX => ApplyPosition(newX, y, z), unitsDecimalPlaces: decimals),
                new NamedNumber("Y", _hasValidMount ? value.y : 0f, newY => ApplyPosition(x, newY, z), unitsDecimalPlaces: decimals),
                new NamedNumber("Z", _hasValidMount ? value.z : 0f, newZ => ApplyPosition(x, y, newZ), unitsDecimalPlaces: decimals));
            Position.InvokeOnValueChanged();
        }
    
        private void ConfigureRotation()
        {
            Rotation.Value.DataIsInteractable.Value = _hasValidMount;
            Rotation.Value.GridVisualOverride.Value = _hasValidMount;
            
            VbVector3d value = _resourceParentMenu.RotationOffset.Value;
            if (_displayRotation == value && Rotation.Value.Values.Count == 3)
            {
                return;
            }
            // Recording the shown value lets the next call skip the rebuild when the offset has
            // not changed.
            _displayRotation = value;
            double x = value.x;
            double y = value.y;
            double z = value.z;
            Rotation.Value.SetValues(new NamedNumber("X", _hasValidMount ? value.x : 0f, newX => ApplyRotation(newX, y, z), "0.###", -1),
                new NamedNumber("Y", _hasValidMount ? value.y : 0f, newY => ApplyRotation(x, newY, z), "0.###", -1),
                new NamedNumber("Z", _hasValidMount ? value.z : 0f, newZ => ApplyRotation(x, y, newZ), "0.###", -1));
            Rotation.InvokeOnValueChanged();
        }
    
        private void ApplyPosition(double x, double y, double z)
        {
            // Edits are ignored during a Refresh, after Dispose, and when there is no valid mount.
            if (_ignoreEvents == false && _hasValidMount)
            {
                // _displayPosition is assigned before the offset. The Refresh raised by the offset
                // change therefore finds a match and keeps the row being edited in place.
                _resourceParentMenu.PositionOffset.Value = _displayPosition = new VbVector3d(x, y, z);
            }
        }

        private void ApplyRotation(double x, double y, double z)
        {
            if (_ignoreEvents == false && _hasValidMount)
            {
                _resourceParentMenu.RotationOffset.Value = _displayRotation = new VbVector3d(x, y, z);
            }
        }

        public virtual void SetInteractable(bool hasValidMount)
        {
            _hasValidMount = hasValidMount;
            // Refresh reapplies the new flag to the rows and the actions.
            Refresh();
        }

        private void RefreshActions()
        {
            TransformCopyData data = TransformCopyData.GetData(CoordinateSpaces.Grid);

            // Paste at index 1 is usable only if the clipboard holds a position and the field is
            // interactable; Copy and Default pass through the loop unchanged. Example: a clipboard
            // holding only a rotation strips the position Paste.
            bool canPasteData = data.Position.HasValue && Position.Value.DataIsInteractable.Value;
            for (var i = 0; i < PositionActions.Length; i++)
            {
                bool canPasteAction = i != 1 || canPasteData;

                PositionOffset[i] = PositionActions[i].WithoutActionIf(!canPasteAction);
            }
            // Default is set again after the loop and needs both a valid mount and write access.
            PositionOffset[2] = PositionActions[2].WithoutActionIf(!_hasValidMount || !Features.ProjectResources.CanWrite);

            canPasteData = data.Rotation.HasValue && Rotation.Value.DataIsInteractable.Value;
            for (var i = 0; i < RotationActions.Length; i++)
            {
                bool canPasteAction = i != 1 || canPasteData;

                RotationOffset[i] = RotationActions[i].WithoutActionIf(!canPasteAction);
            }
            RotationOffset[2] = RotationActions[2].WithoutActionIf(!_hasValidMount || !Features.ProjectResources.CanWrite);
        }
    }
    
    /// <summary>
    /// Adds a path picker, the selected path, a dismount button, the distance sliders and a
    /// closest-point action to the inherited offset fields.
    /// </summary>
    public class ResourcePathData : ResourceParentingData, IInspectorItemData
    {
        public string PanelName => "Resource Path";
        public InspectorPanelPriority PanelPriority => InspectorPanelPriority.ResourcePath;

        public IEnumerator<EventfulField> GetFields()
        {
            // Read on every call, so a change of units applies the next time the fields are
            // listed.
            LocalisationUnits.Options option = LocalisationPrefs.Units.Value;

            if (option != LocalisationUnits.Options.Metric)
            {
                // Units other than metric switch only the distance label to feet; the value is
                // converted by the provider.
                return GetFieldsImperial();
            }
            
            return EventfulField.GetFields(this).GetEnumerator();
        }

        public IEnumerator<EventfulField> GetFieldsImperial()
        {
            foreach (EventfulField field in EventfulField.GetFields(this))
            {
                EventfulField result = field;
                // Only the field named "Distance (m)" is renamed. Its value, read-only flag, click
                // action and view hint carry over unchanged.
                if (result.Name == "Distance (m)")
                {
                    result = new EventfulField("Distance (ft)", result.Value, result.IsReadOnly,
                        result.OnClick, result.ViewTypeHint);
                }
                yield return result;
            }
        }
        
        [FieldDisplayIndex(0)]
        public readonly EventfulValue<ObjectSelectorFieldViewData> PickFromMenu = new EventfulValue<ObjectSelectorFieldViewData>(new ObjectSelectorFieldViewData());
        
        [FieldDisplayIndex(1)]
        public readonly EventfulValue<NamedAction> SelectedPath = new EventfulValue<NamedAction>();
        
        [DisplayName("")]
        [FieldDisplayIndex(2)]
        public readonly EventfulValue<NamedAction> Dismount = new EventfulValue<NamedAction>();
        
        /// <summary>
        /// Holds the progress along the path as a percentage from 0 to 100.
        /// </summary>
        [DisplayName("Distance (%)")]
        [FieldDisplayIndex(3)]
        public readonly SliderData DistancePercent = new SliderData(0, 100, 0f, SliderWrapMode.Looping, false);

        /// <summary>
        /// The provider replaces Max with the path length in display units whenever progress
        /// arrives.
        /// </summary>
        [DisplayName("Distance (m)")]
        [FieldDisplayIndex(4)]
        public readonly SliderData DistanceLinear = new SliderData(0, 100, 0f, SliderWrapMode.Looping, false);

        /// <summary>
        /// Shows the closest point's progress and distance. The provider gives it an action only
        /// when a closest point exists.
        /// </summary>
        [FieldDisplayIndex(5)]
        public readonly EventfulValue<NamedAction> Closest = new EventfulValue<NamedAction>();
        
        public ResourcePathData()
        {

        }
    }
}
