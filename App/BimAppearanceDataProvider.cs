/*
 * Drives the Appearance panel for one or more selected project objects. Opacity reads and writes
 * each object's model transparency through the visibility controller, and a transparency change on
 * a selected object triggers a refresh. A mixed selection shows NaN, which the setter ignores. Cut
 * Terrain is bound through a field data provider and rebound whenever the terrain-cutting
 * collection changes; enabling it first asks for confirmation in a popup. ProvideData unbinds the
 * previous toggle before binding the new selection.
 */
using System;
using Deets;
using System.Collections.Generic;
using System.Linq;
using Lorsania;
using UnityEngine;

public class BimAppearanceDataProvider : IInspectorDataProvider, IDisposable
{
    public readonly IModelVisibilityController ModelVisibilityController;
    public readonly ITerrainCutting TerrainCutting;

    public Feature Feature => Features.BIM;

    readonly FieldDataProvider<IProjectObject, float> OpacityDataProvider;
    readonly FieldDataProvider<IProjectObject, bool> CutTerrainDataProvider;

    List<IProjectObject> _projectObjects;

    BimAppearanceData _data;

    public BimAppearanceDataProvider(IModelVisibilityController modelVisibilityController, ITerrainCutting terrainCutting)
    {
        ModelVisibilityController = modelVisibilityController;
        TerrainCutting = terrainCutting;
        OpacityDataProvider = new FieldDataProvider<IProjectObject, float>(GetOpacity, SetOpacity);

        CutTerrainDataProvider = new FieldDataProvider<IProjectObject, bool>(GetTerrainCutting, AskToSetTerrainCutting);

        // The toggle is rebound on every collection modification so it reflects which objects
        // currently cut terrain.
        TerrainCutting.OnCollectionModified += CutTerrainDataProvider.Rebind;
        
        ModelVisibilityController.OnTransparencyChanged += OnModelTransparencyChanged;
    }

    public void Dispose()
    {
        TerrainCutting.OnCollectionModified -= CutTerrainDataProvider.Rebind;
        ModelVisibilityController.OnTransparencyChanged -= OnModelTransparencyChanged;
    }

    public void ProvideData(InspectorData data)
    {
        // Unbound even when the new targets are not project objects, so the toggle stops tracking
        // the old selection.
        CutTerrainDataProvider.Unbind();
        
        if (data.Targets.TryConvertAll(out _projectObjects))
        {
            GatherLinks(data, _projectObjects);
        }
    }

    void GatherLinks(InspectorData data, List<IProjectObject> projectObjects)
    {
        _data = data.GetOrCreate<BimAppearanceData>().Value;

        Feature?.Enforce(_data)?.AddReadonly(nameof(BimAppearanceData.CutTerrain));

        InitialiseOpacity(projectObjects, _data.Opacity);
        CutTerrainDataProvider.Bind(projectObjects, _data.CutTerrain);
    }

    void InitialiseOpacity(List<IProjectObject> projectObjects, SliderData data)
    {
        RefreshOpacity();
        data.Value.OnValueChanged += () => 
        {
            // The slider's normalised value is passed, together with the whole selection, to the
            // opacity setter.
            OpacityDataProvider.SetValues(projectObjects, data.NormalizedValue);
        };
    }

    void OnModelTransparencyChanged(IProjectObject projectObject, float prevAlpha, float newAlpha)
    {
        // Only transparency changes on a selected object matter, and the refresh is deferred
        // through DelayCall.AddUnique instead of running inline.
        if (_projectObjects != null && _projectObjects.Contains(projectObject))
            DelayCall.AddUnique(RefreshOpacity);
    }
    
    void RefreshOpacity()
    {
        if (_projectObjects.IsNullOrEmpty())
            return;

        OpacityDataProvider.GatherMixedValue(_projectObjects);
        // ValueOrNaN turns an opacity that differs across the selection into NaN for the slider.
        _data.Opacity.NormalizedValue = OpacityDataProvider.MixedValue.ValueOrNaN();
    }

    float GetOpacity(IProjectObject projectObject)
    {
        return ModelVisibilityController.GetProjectObjectModelTransparency(projectObject);
    }

    void SetOpacity(IProjectObject projectObject, float opacity)
    {
        // NaN is skipped so that a mixed slider value does not overwrite each object's own
        // transparency.
        if (!float.IsNaN(opacity))
        {
            ModelVisibilityController.SetProjectObjectModelTransparency(projectObject, opacity);
        }
    }

    bool GetTerrainCutting(IProjectObject projectObject)
    {
        return TerrainCutting.Contains(projectObject);
    }

    void AskToSetTerrainCutting(IProjectObject projectObject, bool cut)
    {
        // Acts only for the first selected object, so applying one value across the selection
        // raises the dialog, or disables cutting, once for all of them.
        if (_projectObjects == null
            || _projectObjects.Count == 0
            || _projectObjects[0] != projectObject)
            return;

        if (cut)
        {
            SetupTerrainCuttingDialog();
        }
        else
        {
            DisableTerrainCutting();
        }
    }

    void DisableTerrainCutting()
    {
        foreach (var targetObject in _projectObjects)
        {
            SetTerrainCutting(targetObject, false);
        }
    }

    void SetupTerrainCuttingDialog()
    {
        var userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "Enable Terrain Cutting?";
        userInputView.AddLabel("Terrain cutting can impact performance");

        foreach (var modelObject in _projectObjects)
        {
            userInputView.AddLabel(modelObject.Data.ModelFileName);
        }

        userInputView.AddButton("Enable", () =>
        {
            foreach (var targetObject in _projectObjects)
            {
                SetTerrainCutting(targetObject, true);
            }
        });

        // Cancel rebinds so the toggle returns to the objects' actual cutting state.
        userInputView.AddCancelButton("Cancel", () => CutTerrainDataProvider.Rebind());
    }

    void SetTerrainCutting(IProjectObject projectObject, bool cut)
    {
        // Objects already in the requested state are left alone.
        if (cut == TerrainCutting.Contains(projectObject))
            return;

        projectObject.References.SetTerrainCutting(projectObject, cut);
    }
}
