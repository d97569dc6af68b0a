/*
 * Shows an editable properties panel for a single selected material and turns each edit into a
 * MaterialDatasController.Create request. ProvideData stores the shown material in
 * _currentMaterialData, which every later callback reads. Each setter rebuilds a
 * MaterialCreateData snapshot through GetCurrentMaterialCreateData, changes one field and submits
 * it. Only materials flagged IsCopy accept edits or deletion; for other materials the fields are
 * made read-only. Colour edits are debounced through a coroutine, so a burst of changes sends only
 * the last colour once 0.1 s passes without a new one.
 */
using System.Collections;
using Deets;
using UnityEngine;
using UnityEngine.Events;

public class MaterialPropertiesDataProvider : IInspectorDataProvider
{
    public readonly IMaterialDatasController MaterialDatasController;
    public readonly IMaterialsDeleteController MaterialsDeleteController;
    public readonly ICoroutineRunner CoroutineRunner;

    private NamedAction _copyAction = new NamedAction("Create Copy");
    private NamedAction _deleteAction = new NamedAction("Delete");

    public Feature Feature { get { return Features.Materials; } }

    /// <summary>
    /// The material shown by the last ProvideData; every callback returns early while it is null.
    /// </summary>
    private MaterialData _currentMaterialData;
    /// <summary>
    /// Pending colour edit; while it is non-null a DelayedCreateCoroutine is running. The float
    /// below holds the seconds left before it is sent.
    /// </summary>
    private MaterialCreateData _delayedCreateMaterialData;
    private float _createMaterialDelay;

    public MaterialPropertiesDataProvider(IMaterialDatasController materialDatasController, IMaterialsDeleteController materialsDeleteController, ICoroutineRunner coroutineRunner)
    {
        MaterialDatasController = materialDatasController;
        MaterialsDeleteController = materialsDeleteController;
        CoroutineRunner = coroutineRunner;
    }

    public void ProvideData(InspectorData data)
    {
        if (!MaterialPreferences.MaterialsEnabled)
        {
            return;
        }

        // Reset before the target check, so a panel left from an earlier selection edits nothing.
        // Delete also stays disabled unless this material qualifies.
        _currentMaterialData = null;
        _deleteAction = _deleteAction.WithAction(null);

        MaterialData materialData;
        if (data.Targets.Count == 1 && data.Targets.TryConvertFirst(out materialData))
        {
            _currentMaterialData = materialData;

            MaterialPropertiesData settings = data.GetOrCreate<MaterialPropertiesData>().Value;

            // The initial value is set before subscribing, so filling the field does not run
            // SetName.
            settings.Name.Text.Value = _currentMaterialData.Name;
            settings.Name.Text.OnValueChangedTo += SetName;

            settings.Colour.SetSingleValue(_currentMaterialData.Color);
            settings.Colour.OnValueChangedTo += SetColour;

            settings.DoubleSided.Value = _currentMaterialData.IsDoubleSidedLocalOrGlobal;
            settings.DoubleSided.OnValueChangedTo += SetDoubleSided;

            settings.Triplanar.Value = _currentMaterialData.IsTriplanar;
            settings.Triplanar.OnValueChangedTo += SetTriplanar;

            settings.TriplanarWorldSpace.Value = _currentMaterialData.IsTriplanarWorldSpace;
            settings.TriplanarWorldSpace.OnValueChangedTo += SetTriplanarWorldSpace;

            if (_currentMaterialData.MetaData != null && !_currentMaterialData.MetaData.Tags.IsNullOrEmpty())
            {
                foreach (string tag in _currentMaterialData.MetaData.Tags)
                {
                    settings.Tags.Fields.Add(EventfulField.Create(tag, "", true));
                }
            }

            // Copy is offered for any material, while delete is offered only for copies.
            _copyAction = _copyAction.WithAction(CopyCurrentMaterial);

            if (_currentMaterialData.IsCopy)
            {
                _deleteAction = _deleteAction.WithAction(DeleteCurrentMaterial);
            }

            // If Enforce returns no overrides and the material is not a copy, a fresh override set
            // is made, so the five editable fields still become read-only. A copy with no
            // overrides from Enforce keeps its fields editable.
            ReadonlyFieldOverrides readonlyFieldOverrides = FeatureEnforcer.Enforce(Feature, settings);
            if (readonlyFieldOverrides == null && !_currentMaterialData.IsCopy)
            {
                readonlyFieldOverrides = new ReadonlyFieldOverrides(settings);
            }
            if (readonlyFieldOverrides != null)
            {
                readonlyFieldOverrides.AddReadonly(nameof(settings.Name));
                readonlyFieldOverrides.AddReadonly(nameof(settings.Colour));
                readonlyFieldOverrides.AddReadonly(nameof(settings.DoubleSided));
                readonlyFieldOverrides.AddReadonly(nameof(settings.Triplanar));
                readonlyFieldOverrides.AddReadonly(nameof(settings.TriplanarWorldSpace));
            }

            // The actions are passed by reference after being set up, so Enforce gets the final
            // say over their callbacks.
            FeatureEnforcer.Enforce(Feature, ref _copyAction);
            FeatureEnforcer.Enforce(Feature, ref _deleteAction);

            settings.Actions.SetContents(new[] { _copyAction, _deleteAction }, false);
        }
    }

    private void CopyCurrentMaterial()
    {
        if (_currentMaterialData == null)
        {
            return;
        }

        MaterialCreateData data = GetCurrentMaterialCreateData();
        // For example, "Brick" becomes "Brick (Copy)". The new InstanceGuid gives the copy its own
        // identity, whereas the setters keep the current Guid.
        data.Name += " (Copy)";
        data.InstanceGuid = System.Guid.NewGuid().ToString();
        MaterialDatasController.Create(data);
    }

    private void DeleteCurrentMaterial()
    {
        if (_currentMaterialData == null)
        {
            return;
        }

        if (!_currentMaterialData.IsCopy)
        {
            return;
        }

        MaterialData materialToDelete = _currentMaterialData;
        // Deletion happens only through the popup's Delete button; closing with Cancel leaves the
        // material untouched.
        IUserInputView userInput = IPopupFactory<IUserInputView>.Create();
        userInput.Title = "Delete " + materialToDelete.Name + "?";
        // The lambda uses the material captured when the popup opened, the one shown in the title.
        userInput.AddButton("Delete", () => MaterialsDeleteController.RequestDelete(materialToDelete), false, false, true);
        userInput.AddCancelButton("Cancel");
    }

    private void SetName(MixedValue<string> name)
    {
        if (_currentMaterialData == null)
        {
            return;
        }
        if (!_currentMaterialData.IsCopy)
        {
            return;
        }
        // A mixed value has no single name to apply, so nothing is sent.
        if (name.IsMixed)
        {
            return;
        }

        // The snapshot keeps the current Guid, so Create receives the existing material's identity
        // with only the name changed.
        MaterialCreateData data = GetCurrentMaterialCreateData();
        data.Name = name.Value;
        MaterialDatasController.Create(data);
    }

    private void SetColour(MixedValue<Color32> value)
    {
        if (_currentMaterialData == null)
        {
            return;
        }
        if (!_currentMaterialData.IsCopy)
        {
            return;
        }
        if (value.IsMixed)
        {
            return;
        }

        MaterialCreateData data = GetCurrentMaterialCreateData();
        data.Color = value.Value.ToVBColor32();
        // Unlike the other setters, colour goes through the debounce instead of calling Create at
        // once.
        DelayedCreate(data);
    }

    private void DelayedCreate(MaterialCreateData data)
    {
        // Each call resets the timer to 0.1 s and replaces the pending data, so only the last
        // colour in a burst is sent. A new coroutine starts only when none is already pending.
        bool wasPending = _delayedCreateMaterialData != null;
        _createMaterialDelay = 0.1f;
        _delayedCreateMaterialData = data;

        if (!wasPending)
        {
            CoroutineRunner.StartCoroutine(DelayedCreateCoroutine());
        }
    }

    private IEnumerator DelayedCreateCoroutine()
    {
        // Counts down by frame time. At 60 fps this is about six frames with no new colour before
        // the create fires.
        while (_createMaterialDelay > 0)
        {
            yield return null;
            _createMaterialDelay -= Time.deltaTime;
        }

        MaterialDatasController.Create(_delayedCreateMaterialData);
        // Cleared after sending, so the next DelayedCreate starts a new coroutine.
        _delayedCreateMaterialData = null;
    }

    private void SetDoubleSided(bool isDoubleSided)
    {
        if (_currentMaterialData == null)
        {
            return;
        }
        if (!_currentMaterialData.IsCopy)
        {
            return;
        }

        MaterialCreateData data = GetCurrentMaterialCreateData();
        data.DoubleSided = isDoubleSided;
        MaterialDatasController.Create(data);
    }

    private void SetTriplanar(bool isTriplanar)
    {
        if (_currentMaterialData == null)
        {
            return;
        }
        if (!_currentMaterialData.IsCopy)
        {
            return;
        }

        MaterialCreateData data = GetCurrentMaterialCreateData();
        data.Triplanar = isTriplanar;
        MaterialDatasController.Create(data);
    }

    private void SetTriplanarWorldSpace(bool isTriplanarWorldSpace)
    {
        if (_currentMaterialData == null)
        {
            return;
        }
        if (!_currentMaterialData.IsCopy)
        {
            return;
        }

        MaterialCreateData data = GetCurrentMaterialCreateData();
        data.TriplanarWorldSpace = isTriplanarWorldSpace;
        MaterialDatasController.Create(data);
    }

    private MaterialCreateData GetCurrentMaterialCreateData()
    {
        // A full snapshot of the current state, so each setter changes only its own field.
        // DoubleSided comes from IsDoubleSided, not from the IsDoubleSidedLocalOrGlobal value that
        // the panel displays.
        return new MaterialCreateData
        {
            Name = _currentMaterialData.Name,
            InstanceGuid = _currentMaterialData.Guid,
            SourceGuid = _currentMaterialData.MetaData.GUID,
            Color = _currentMaterialData.Color.ToVBColor32(),
            Triplanar = _currentMaterialData.IsTriplanar,
            TriplanarWorldSpace = _currentMaterialData.IsTriplanarWorldSpace,
            DoubleSided = _currentMaterialData.IsDoubleSided
        };
    }
}
