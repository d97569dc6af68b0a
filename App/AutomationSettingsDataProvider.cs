/*
 * Builds the inspector panel for the selected automation, either a new one from its definition
 * alone or an existing instance, with a name field, a shape editor and one typed field per
 * definition parameter. Each field edit runs a shared change callback that enables Generate only
 * when a non-blank name and a finished shape exist, and that arms Revert. While Revert is armed or
 * the shape is being edited, selection changes are flagged as blocked and a discard popup is
 * shown. Clear detaches the callback from the stored fields and runs before fields are rebuilt,
 * which ProvideData, Revert and Generate each ensure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Automation;
using Deets;
using TMPro;
using UnityEngine;

public class AutomationSettingsDataProvider : IInspectorDataProvider, IDisposable
{
    public readonly IAutomationGenerator Generator;
    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly ISelection Selection;
    public readonly IAutomationSelection AutomationSelection;

    /// <summary>
    /// These are the fields the shared _onChange callback is subscribed to, kept so that Clear can
    /// unsubscribe from them.
    /// </summary>
    InputFieldData _nameFieldData;
    IShapeFieldData _shapeFieldData;
    Action _onChange;

    /// <summary>
    /// Non-null while a discard popup is open, which stops BlockSelectionChange from opening
    /// another.
    /// </summary>
    IUserInputView _userInputView;

    public Feature Feature => Features.Automations;

    NamedAction _generateAction = new NamedAction("Generate");
    NamedAction _revertAction = new NamedAction("Revert");

    public AutomationSettingsDataProvider(IAutomationGenerator generator, IProjectObjectManager projectObjectManager,
        ISelection selection, IAutomationSelection automationSelection)
    {
        Generator = generator;
        ProjectObjectManager = projectObjectManager;
        Selection = selection;
        AutomationSelection = automationSelection;

        // Subscribed for the provider's lifetime; Dispose removes it.
        Selection.OnCollectionChangeBlocked += BlockSelectionChange;
    }

    public void Dispose() => Selection.OnCollectionChangeBlocked -= BlockSelectionChange;

    public void ProvideData(InspectorData data)
    {
        // Detaches handlers from the previous panel's fields before anything new is bound.
        Clear();

        if (AutomationSelection.TryGetDefinitionAndInstance(out var definition, out var instance))
        {
            // An instance the project object manager does not know produces no panel; a null
            // instance means a new automation built from the definition alone.
            if (instance is not null && !ProjectObjectManager.TryGetProjectObject(instance, out var projectObject))
                return;

            GatherData(data.GetOrCreate<AutomationSettingsData>(), definition, instance);
        }
    }

    void Clear()
    {
        if (_nameFieldData is not null)
        {
            _nameFieldData.Text.OnValueChanged -= _onChange;
            _nameFieldData = null;
        }

        if (_shapeFieldData is not null)
        {
            _shapeFieldData.Shape.OnValueChanged -= _onChange;
            // Ends any shape editing in progress, since an active edit also blocks selection
            // changes.
            _shapeFieldData.IsEditing.Value = false;
            _shapeFieldData = null;
        }

        _onChange = null;

        // Nulling both actions disarms selection blocking in BlockSelectionChange until the next
        // edit.
        _generateAction = _generateAction.WithAction(null);
        _revertAction = _revertAction.WithAction(null);
    }

    void SetActions(AutomationSettingsData settings)
    {
        settings.NamedActions.SetContents(new[] { _revertAction, _generateAction }, true);
    }

    void GatherData(
        EventfulValue<AutomationSettingsData> eventfulSettings,
        AutomationDefinition definition,
        AutomationObjectData instance)
    {
        var settings = eventfulSettings.Value;

        // Created on each gather, so every handler attached below calls the callback bound to this
        // definition and instance.
        _onChange = () => CheckCanApply(eventfulSettings, definition, instance);

        _nameFieldData = settings.Name.Value;
        // A new automation starts with the definition's name.
        _nameFieldData.Text.Value = instance?.SelectableName ?? definition.Name;
        _nameFieldData.Text.OnValueChanged += _onChange;

        var shape = definition.Shape;
        var shapeData = instance.CreateShapeData(shape);
        // Line, Box and Polygon each get their own tool and data type for the shape editor.
        settings.Shape.Value = _shapeFieldData = shape switch
        {
            AutomationShape.Line => new ShapeFieldData<PathTool<IPathToolView>, PathData>(shapeData, false),
            AutomationShape.Box => new ShapeFieldData<BoxTool, BoxZoneData>(shapeData, false),
            AutomationShape.Polygon => new ShapeFieldData<PolygonTool, PolygonZoneData>(shapeData, false),
            _ => null,
        };

        _shapeFieldData.Shape.OnValueChanged += _onChange;

        // Both collections are emptied first because Revert reruns this method on the same
        // settings object.
        settings.Parameters.Clear();
        settings.ParameterValues.Clear();

        var instanceParameters = instance?.Parameters;

        foreach (var parameter in definition.Parameters)
        {
            var name = parameter.Name;
            var type = parameter.Type;
            var units = parameter.Units;

            var label = type.GetLabelForUnits(parameter.DisplayName, units);

            // A parameter missing from the instance, or any parameter of a new automation, starts
            // from the type's default string.
            if (instanceParameters is null || !instanceParameters.TryGetValue(name, out var value))
            {
                value = type.GetDefaultValueString();
            }

            IEventfulValue fieldValue = null;

            switch (type)
            {
                case AutomationParameterType.Float:

                    if (type.IsMetres(units))
                    {
                        // Parsed with the invariant culture to match how values are written back;
                        // on a failed parse TryParse leaves 0.
                        float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var floatValue);

                        var metresData = new InputMetresData(floatValue);
                        metresData.Metres.OnValueChangedTo += mixed =>
                        {
                            // Only a definite value is written back, while the change callback
                            // runs either way. Writes use the invariant culture, e.g. 2.5 metres
                            // is stored as "2.5" whatever the user's locale.
                            if (mixed.TryGetValue(out var change))
                                settings.ParameterValues[name] = change.ToString(CultureInfo.InvariantCulture);

                            _onChange();
                        };
                        fieldValue = new EventfulValue<InputMetresData>(metresData);
                    }
                    else
                    {
                        var decimalData = new InputFieldData(value, null, TMP_InputField.ContentType.DecimalNumber);
                        decimalData.Text.OnValueChangedTo += mixed =>
                        {
                            if (mixed.TryGetValue(out var change))
                                settings.ParameterValues[name] = change;

                            _onChange();
                        };
                        fieldValue = new EventfulValue<InputFieldData>(decimalData);
                    }

                    break;
                case AutomationParameterType.Int:
                    var integerData = new InputFieldData(value, null, TMP_InputField.ContentType.IntegerNumber);
                    integerData.Text.OnValueChangedTo += mixed =>
                    {
                        if (mixed.TryGetValue(out var change))
                            settings.ParameterValues[name] = change;

                        _onChange();
                    };
                    fieldValue = new EventfulValue<InputFieldData>(integerData);
                    break;
                case AutomationParameterType.String:
                    var stringFieldData = new InputFieldData(value);
                    stringFieldData.Text.OnValueChangedTo += mixed =>
                    {
                        if (mixed.TryGetValue(out var change))
                            settings.ParameterValues[name] = change;

                        _onChange();
                    };
                    fieldValue = new EventfulValue<InputFieldData>(stringFieldData);
                    break;
                case AutomationParameterType.Options:
                    var options = parameter.Options;
                    var index = options.IndexOf(value);
                    // A stored value that is not among the options falls back to the first option,
                    // and that option becomes the recorded value.
                    if (index < 0)
                    {
                        index = 0;
                        value = options[index];
                    }

                    var dropdownData = new DropdownFieldData(index, options, "No Value");
                    dropdownData.SelectedIndex.OnValueChangedTo += selectedIndex =>
                    {
                        // The dropdown index is translated back to the option string before
                        // storing.
                        settings.ParameterValues[name] = options[selectedIndex];

                        _onChange();
                    };
                    fieldValue = new EventfulValue<DropdownFieldData>(dropdownData);
                    break;
                default:
                    // An unhandled parameter type gets a warning and no field, so it is also left
                    // out of ParameterValues.
                    Debug.LogWarning(type.GetUnhandledMessage()
                        + $"\n- Definition: {definition}"
                        + $"\n- Instance: {instance}");
                    break;
            }

            if (fieldValue is not null)
            {
                var field = new EventfulField(label, fieldValue);
                Feature?.Enforce(ref field);
                settings.Parameters.Add(field);
                // Dictionary.Add throws on a repeated key, so parameter names within a definition
                // must be distinct.
                settings.ParameterValues.Add(name, value);
            }
        }

        Feature?.Enforce(settings)?.AddReadonly(nameof(AutomationSettingsData.Name))
            .AddReadonly(nameof(AutomationSettingsData.Shape));

        SetActions(settings);
    }

    void CheckCanApply(
        EventfulValue<AutomationSettingsData> eventfulSettings,
        AutomationDefinition definition,
        AutomationObjectData instance)
    {
        var settings = eventfulSettings.Value;

        // Generate is enabled only with a non-blank name and a shape that has positions and is not
        // being edited; e.g. a polygon that is still being drawn keeps it disabled.
        var hasName = _nameFieldData.Text.Value.TryGetValue(out var name) && !string.IsNullOrWhiteSpace(name);
        var shape = _shapeFieldData.Shape.Value;
        var hasShape = !_shapeFieldData.IsEditing.Value && shape is not null && !shape.Positions.IsNullOrEmpty();

        var generate = hasName && hasShape;

        _generateAction = _generateAction.WithAction(generate
            ? () => Generate(eventfulSettings, definition, instance)
            : null);

        Feature?.Enforce(ref _generateAction);

        // Revert is armed on every change, and an armed Revert is what makes BlockSelectionChange
        // start blocking.
        _revertAction = _revertAction.WithAction(() => Revert(eventfulSettings, definition, instance));

        Feature?.Enforce(ref _revertAction);

        SetActions(settings);
    }

    void BlockSelectionChange(ref bool block)
    {
        // Blocks while an edit is pending or the shape is being edited; the OR-assignment never
        // clears a block set by another handler.
        var shouldBlock = _revertAction.Action is not null || _shapeFieldData?.IsEditing.Value is true;
        block |= shouldBlock;

        // At most one popup is open at a time, and none is opened when nothing is pending.
        if (!shouldBlock || _userInputView is not null)
        {
            return;
        }

        _userInputView = IPopupFactory<IUserInputView>.Create();
        _userInputView.Title = "Discard Automation Settings?";

        var generate = _generateAction.Action is not null;
        // Without a valid name and shape the popup only explains why and offers Discard or Cancel.
        if (!generate)
        {
            _userInputView.AddMultiLineTextField("Unable to generate automation because required details are missing.");
        }

        if (generate) _userInputView.AddButton(_generateAction.Name, _generateAction.Action.Invoke);

        _userInputView.AddButton("Discard", () =>
        {
            // Discarding drops the pending edits and clears the selection itself.
            Clear();
            Selection.Clear();
            _userInputView = null;
        });

        _userInputView.AddCancelButton("Cancel", () => _userInputView = null);
    }

    void Generate(EventfulValue<AutomationSettingsData> eventfulSettings, AutomationDefinition definition,
        AutomationObjectData instance)
    {
        var settings = eventfulSettings.Value;
        var name = _nameFieldData.Text.Value.Value;
        var shape = _shapeFieldData.Shape.Value;

        // Copied before Clear or Revert, because Revert rebuilds the panel and empties
        // settings.ParameterValues.
        var parameterValues = new Dictionary<string, string>(settings.ParameterValues);

        IProjectObject projectObject;
        // An existing instance is deselected after clearing; otherwise the form is reset to the
        // definition's defaults and a null project object is passed to the generator.
        if (instance is not null && ProjectObjectManager.TryGetProjectObject(instance, out projectObject))
        {
            Clear();
            Selection.Remove(projectObject);
        }
        else
        {
            projectObject = null;
            Revert(eventfulSettings, definition, instance);
        }

        Generator.Generate(definition, name, parameterValues, shape, projectObject);
    }

    void Revert(EventfulValue<AutomationSettingsData> eventfulSettings, AutomationDefinition definition,
        AutomationObjectData instance)
    {
        Clear();
        GatherData(eventfulSettings, definition, instance);
        // Listeners of the panel data are told that it was rebuilt.
        eventfulSettings.InvokeOnValueChanged();
    }
}
