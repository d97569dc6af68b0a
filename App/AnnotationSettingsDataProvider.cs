/*
 * Connects a single selected annotation to the annotation settings panel. ProvideData hands a
 * one-annotation selection to GatherData, which binds five field providers to the panel values.
 * Each edit sends a preview copy to every bound annotation and recomputes whether Apply and Revert
 * are enabled. The last selection is kept in _currentlySelectedAnnotations so that, when the
 * inspector is rebuilt while edits are still unapplied, HandleUnselectedWithChanges can offer to
 * save or discard them. _onUpdatedAction is replaced on every ProvideData call, and it lets
 * Annotations.OnUpdated re-check only the current selection.
 */
using System.Collections.Generic;

public class AnnotationSettingsDataProvider : IInspectorDataProvider, System.IDisposable
{
    public Feature Feature => Features.Annotations;

    public readonly IAnnotations Annotations;

    readonly FieldDataProvider<AnnotationPC, string> TitleProvider;
    readonly FieldDataProvider<AnnotationPC, string> DescriptionProvider;
    readonly FieldDataProvider<AnnotationPC, bool> ScreenSpaceProvider;
    readonly FieldDataProvider<AnnotationPC, UnityEngine.Color32> ColourProvider;
    readonly FieldDataProvider<AnnotationPC, float> FontSizeProvider;
    /// <summary>
    /// Holds the five typed providers so that difference checks, gathering and applying can run
    /// over all fields at once.
    /// </summary>
    readonly IFieldDataProvider<AnnotationPC>[] FieldProviders;

    /// <summary>
    /// Set by GatherData and cleared at the start of each ProvideData, so an update to an
    /// annotation only triggers a re-check while that annotation's panel is the current one.
    /// </summary>
    System.Action<AnnotationPC> _onUpdatedAction;
    List<AnnotationPC> _currentlySelectedAnnotations = new List<AnnotationPC>();
    /// <summary>
    /// Non-null only while the unsaved-changes popup is open. The popup's OnClose handler sets it
    /// back to null.
    /// </summary>
    IUserInputView _userInputView;

    NamedAction _applyAction = new NamedAction("Apply");
    NamedAction _revertAction = new NamedAction("Revert");

    public AnnotationSettingsDataProvider(IAnnotations annotations)
    {
        Annotations = annotations;

        TitleProvider = new FieldDataProvider<AnnotationPC, string>(
            (annotation) => annotation.title,
            (annotation, value) => annotation.title = value);

        DescriptionProvider = new FieldDataProvider<AnnotationPC, string>(
            (annotation) => annotation.description,
            (annotation, value) => annotation.description = value);

        ScreenSpaceProvider = new FieldDataProvider<AnnotationPC, bool>(
            (annotation) => annotation.isScreenspace,
            (annotation, value) => annotation.isScreenspace = value);

        // The colour is converted on the way in and on the way out, so the panel works in Unity
        // Color32 while the annotation stores its own colour type.
        ColourProvider = new FieldDataProvider<AnnotationPC, UnityEngine.Color32>(
            (annotation) => annotation.color.ToColor(),
            (annotation, value) => annotation.color = value.ToVBColor32());

        FontSizeProvider = new FieldDataProvider<AnnotationPC, float>(
            (annotation) => annotation.fontSize,
            (annotation, value) => annotation.fontSize = value);

        FieldProviders = new IFieldDataProvider<AnnotationPC>[] { TitleProvider, DescriptionProvider, ScreenSpaceProvider, ColourProvider, FontSizeProvider };

        // Subscribed here and unsubscribed only in Dispose, so every created instance must be
        // disposed.
        Annotations.OnUpdated += OnUpdated;
    }

    public void Dispose()
    {
        Annotations.OnUpdated -= OnUpdated;
    }

    void OnUpdated(AnnotationPC annotation)
    {
        _onUpdatedAction?.Invoke(annotation);
    }

    /// <summary>
    /// Builds selected annotation settings in the inspector, manages refreshing
    /// data gathering in the event of an updated annotation (currently unselected
    /// or reset), creates apply/revert behaviour for annotation updates.
    /// </summary>
    public void ProvideData(InspectorData data)
    {
        // Cleared first, so that updates arriving during the rebuild are not checked against the
        // previous selection's settings.
        _onUpdatedAction = null;

        // This check still sees the previous selection, because _currentlySelectedAnnotations is
        // replaced only later, in GatherData.
        if (HaveValidChange())
        {
            HandleUnselectedWithChanges();
            _currentlySelectedAnnotations.Clear();
        }

        // Only exactly one target that converts to an annotation is shown. A multi-selection or
        // any other target type clears the selection and provides no panel.
        if (data.Targets.Count == 1 && data.Targets.TryConvertAll(out List<AnnotationPC> annotations))
        {
            GatherData(data, annotations);
        }
        else
        {
            _currentlySelectedAnnotations.Clear();
        }
    }

    bool HaveValidChange()
    {
        // True only when the feature is writable, there was a previous selection, and at least one
        // bound panel value differs from that selection's stored values.
        return Feature.CanWrite &&
            !_currentlySelectedAnnotations.IsNullOrEmpty() &&
            FieldProviders.IsAnyBoundValueDifferent(_currentlySelectedAnnotations);
    }

    void GatherData(InspectorData data, List<AnnotationPC> annotations)
    {
        // Stored so that a later ProvideData can detect unapplied edits for this selection.
        _currentlySelectedAnnotations = annotations;

        var settings = data.GetOrCreate<AnnotationSettingsData>().Value;

        // Each of the five bindings uses the same callback. It previews a copy carrying the panel
        // values on every annotation, then refreshes Apply and Revert.
        TitleProvider.BindTo(annotations, settings.Title.Value.Text, () =>
        {
            foreach (var annotation in annotations)
            {
                annotation.InvokeOnPreview(GetPayload(annotation));
            }

            CheckForDifferences(settings, annotations);
        });

        DescriptionProvider.BindTo(annotations, settings.Description.Value.Text, () =>
        {
            foreach (var annotation in annotations)
            {
                annotation.InvokeOnPreview(GetPayload(annotation));
            }

            CheckForDifferences(settings, annotations);
        });

        ScreenSpaceProvider.BindTo(annotations, settings.ScreenSpace, () =>
        {
            foreach (var annotation in annotations)
            {
                annotation.InvokeOnPreview(GetPayload(annotation));
            }

            CheckForDifferences(settings, annotations);
        });

        ColourProvider.BindTo(annotations, settings.Colour, () =>
        {
            foreach (var annotation in annotations)
            {
                annotation.InvokeOnPreview(GetPayload(annotation));
            }

            CheckForDifferences(settings, annotations);
        });

        FontSizeProvider.BindTo(annotations, settings.FontSize.Value.Value, () =>
        {
            foreach (var annotation in annotations)
            {
                annotation.InvokeOnPreview(GetPayload(annotation));
            }

            CheckForDifferences(settings, annotations);
        });

        // Marks all five fields read-only through the object Enforce returns. When Enforce returns
        // null, nothing is marked.
        FeatureEnforcer.Enforce(Feature, settings)?.AddReadonly("Title").AddReadonly("Description").AddReadonly("ScreenSpace").AddReadonly("Colour").AddReadonly("FontSize");

        _onUpdatedAction = annotation =>
        {
            if (annotations.Contains(annotation)) CheckForDifferences(settings, annotations);
        };

        // Runs once right after binding, so Apply and Revert start out disabled when the panel
        // matches the annotation.
        CheckForDifferences(settings, annotations);
    }

    void CheckForDifferences(AnnotationSettingsData settings, List<AnnotationPC> annotations)
    {
        var changed = FieldProviders.IsAnyBoundValueDifferent(annotations);

        // When nothing differs, the action is given a null callback. WithAction's result is stored
        // back so that later calls build on the current action.
        _applyAction = _applyAction.WithAction(changed ? () => Apply(annotations) : null);
        FeatureEnforcer.Enforce(Feature, ref _applyAction);

        _revertAction = _revertAction.WithAction(changed ? () => Revert(annotations) : null);
        FeatureEnforcer.Enforce(Feature, ref _revertAction);

        settings.Actions.SetContents(new[] { _applyAction, _revertAction });
    }

    /// <summary>
    /// Only annotations whose stored values differ from the panel receive OnApply, and each
    /// receives a fresh payload copy.
    /// </summary>
    void Apply(List<AnnotationPC> annotations)
    {
        foreach (var annotation in annotations)
        {
            if (FieldProviders.IsAnyBoundValueDifferent(annotation))
            {
                annotation.InvokeOnApply(GetPayload(annotation));
            }

        }
    }

    void Revert(List<AnnotationPC> annotations)
    {
        // Values are re-gathered from the annotations before the reset, which puts the panel back
        // to the stored values.
        FieldProviders.GatherMixedValues(annotations);
        foreach (var annotation in annotations)
        {
            annotation.InvokeOnReset();
        }
    }

    /// <summary>
    /// The annotation is copied and the bound panel values are applied only to the copy, so the
    /// original stays unchanged until OnApply handles the payload.
    /// </summary>
    AnnotationPC GetPayload(AnnotationPC annotation)
    {
        var copy = new AnnotationPC();
        copy.CopyFrom(annotation);
        FieldProviders.TryApplyBoundValues(copy);
        return copy;
    }

    // if an annotation is unselected with unsaved changes,
    // show a popup to ask the user if they'd like to save their changes or not
    void HandleUnselectedWithChanges()
    {
        // While a popup is already open, no second popup is created for this deselection.
        if (_userInputView != null)
        {
            return;
        }

        // Payloads are captured now, when the annotation is deselected, so the Save button applies
        // the edits as they were then, not later panel state.
        var pendingAnnotations = new Dictionary<AnnotationPC, AnnotationPC>();
        foreach (AnnotationPC a in _currentlySelectedAnnotations)
        {
            pendingAnnotations.Add(a, GetPayload(a));
        }

        _userInputView = IPopupFactory<IUserInputView>.Create();
        _userInputView.Title = "Unsaved Annotation Changes";
        _userInputView.AddMultiLineTextField("Do you want to save your changes?");
        _userInputView.AddButton("Save", () =>
        {
            foreach (var pendingAnnotation in pendingAnnotations)
            {
                pendingAnnotation.Key.InvokeOnApply(pendingAnnotation.Value);
            }
        });
        _userInputView.AddButton("Discard", () =>
        {
            foreach (var pendingAnnotation in pendingAnnotations)
            {
                pendingAnnotation.Key.InvokeOnReset();
            }
        });
        _userInputView.OnClose += () =>
        {
            _userInputView = null;
        };
    }
}
