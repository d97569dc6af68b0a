/*
 * Fills the inspector for one selected ViewState with its editable name, screenshot thumbnail,
 * action buttons and toggles, each wired to the view-state controllers and settings. ProvideData
 * keeps the data it receives so that Refresh can rebuild it when the default state changes.
 */
using System;
using Deets;
using VALVIDEX;
using UnityEngine;
using UnityEngine.Events;

public class ViewStateInspectorDataProvider : IInspectorDataProvider
{
    public readonly IViewStateDataController DataController;
    public readonly IViewStateDeleteController DeleteController;
    public readonly IViewStateController Controller;
    public readonly IViewStateSettings Settings;

    public Feature Feature => Features.Views;

    public ViewStateInspectorDataProvider(IViewStateDataController dataController, IViewStateDeleteController deleteController, IViewStateController controller, IViewStateSettings settings)
    {
        DataController = dataController;
        DeleteController = deleteController;
        Controller = controller;
        Settings = settings;

    }

    /// <summary>
    /// One instance of each action is kept, and every GenerateActions call rebinds it to the
    /// current ViewState through WithAction.
    /// </summary>
    private NamedAction _deleteAction = new("Delete");
    private NamedAction _selectAllAction = new("Select All");
    private NamedAction _setDefaultAction = new("Set Default");
    private NamedAction _unsetDefaultAction = new("Unset Default");
    private NamedAction _updateAction = new("Update");
    /// <summary>
    /// Holds the last data passed to ProvideData. It stays null until the first call, and until
    /// then Refresh does nothing.
    /// </summary>
    private InspectorData _data;

    private void Refresh()
    {
        if (_data == null)
        {
            return;
        }

        ProvideData(_data);
    }

    public void ProvideData(InspectorData data)
    {
        _data = data;
        // Only a single target that converts to a ViewState is handled. Multiple targets or other
        // types leave the inspector data untouched.
        if (data.Targets.Count == 1 && data.Targets.TryConvertFirst(out ViewState viewState))
        {
            var inspectorData = data.GetOrCreate<ViewStateInspectorData>().Value;
            inspectorData.Name.Value.Text.Value = viewState.Name;
            inspectorData.Name.Value.Text.OnValueChangedTo += value =>
            {
                RenameViewState(viewState, value.Value);
            };
            
            // Enforce may return null, so the name is marked read-only only when it returns a
            // result.
            FeatureEnforcer.Enforce(Feature, inspectorData)
                ?.AddReadonly(nameof(ViewStateInspectorData.Name));

            // Cleared first so that a screenshot from an earlier state does not remain when this
            // state has none.
            inspectorData.Thumbnail.Value = null;

            if (Controller.Screenshots.TryGetValue(viewState.Guid, out var texture))
            {
                inspectorData.Thumbnail.Value = new ImageFieldViewData(viewState.Name, texture);
            }

            GenerateActions(inspectorData, viewState);
            GenerateToggles(inspectorData, viewState);

            inspectorData.SelectToggled = inspectorData.SelectToggled.WithAction(() => Controller.SetViewStateWithPrefs(viewState));
        }
    }

    private void GenerateToggles(ViewStateInspectorData inspectorData, ViewState viewState)
    {
        var toggles = new System.Collections.Generic.List<EventfulField>()
        {
            new EventfulField("Camera Position", Settings.CameraPosition, onClick: () => Controller.SetCameraPosition(viewState)),
            new EventfulField("Visibility Set", Settings.VisbilitySet, onClick: () => Controller.SetVisibility(viewState)),
            new EventfulField("Selected Task", Settings.Task, onClick: () => Controller.SetTask(viewState)),
            new EventfulField("Timeline Date", Settings.Date, onClick: () => Controller.SetDateTime(viewState))
        };
        
        // The Section Tool toggle is added only for states that have one, which gives four or five
        // toggles.
        if (viewState.HasSectionTool)
        {
            toggles.Add(new EventfulField("Section Tool", Settings.SectionTool, onClick: () => Controller.SetSectionTool(viewState)));
        }

        inspectorData.Toggles = toggles.ToArray();
    }

    private void GenerateActions(ViewStateInspectorData inspectorData, ViewState viewState)
    {
        _selectAllAction = _selectAllAction.WithAction(() => Controller.SetViewState(viewState));
        _setDefaultAction = _setDefaultAction.WithAction(() => SetDefaultState(viewState));
        _unsetDefaultAction = _unsetDefaultAction.WithAction(() => RemoveDefaultState());
        _updateAction = _updateAction.WithAction(() => UpdateState(viewState));
        _deleteAction = _deleteAction.WithAction(() => DeleteController.RequestDelete(viewState));

        // Only the delete and update actions pass through the feature check; select and default
        // actions are not checked here.
        FeatureEnforcer.Enforce(Feature, ref _deleteAction);
        FeatureEnforcer.Enforce(Feature, ref _updateAction);
        
        NamedActionList actions = new NamedActionList
        {
            _deleteAction,
            _updateAction,
            _selectAllAction
        };

        // If there is no default, or the default has a different Guid, Set Default is offered. If
        // this state is already the default, Unset Default takes its place.
        if (Settings.DefaultViewState.Value != null && Settings.DefaultViewState.Value.Guid == viewState.Guid)
        {
            actions.Add(_unsetDefaultAction);
        }
        else
        {
            actions.Add(_setDefaultAction);
        }


        inspectorData.Actions.SetContents(actions);
    }
    
    private void RenameViewState(ViewState viewState, string name)
    {
        DataController.RenameViewState(viewState.Guid, name);
    }

    private void UpdateState(ViewState viewState)
    {
        // Asks for confirmation in a popup, and the update runs only from its Update button.
        var promptView = IPopupFactory<IUserInputView>.Create();

        promptView.Title = "Update " + viewState.Name + "?";

        promptView.AddButton("Update", () => UpdateViewState(viewState));
        promptView.AddCancelButton("Cancel");
    }

    private void UpdateViewState(ViewState viewState)
    {
        // Updating captures a new view state under the same name and passes a callback that
        // deletes the old state by its Guid.
        Controller.CreateNewViewState(viewState.Name, () => DataController.DeleteViewState(viewState.Guid));
    }

    private void SetDefaultState(ViewState viewState)
    {
        Settings.DefaultViewState.Value = viewState;
        // Refresh rebuilds the actions so the Set or Unset Default button matches the new setting.
        Refresh();
    }

    private void RemoveDefaultState()
    {
        Settings.DefaultViewState.Value = null;
        Refresh();
    }
}
