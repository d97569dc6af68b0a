/*
 * Builds the publish confirmation dialog for an AR view and turns the user's toggle choices into
 * ArPublishSettings. Show stores the accept callback, then adds sections for unsupported models,
 * visibility sets, skipped resource assignments and location markers, followed by toggles for
 * forced conversion and deleting the source view. The Publish button is added only when the view
 * has visibility sets; it reads the toggles, invokes the callback and clears it. Cancel and
 * Dispose also clear the callback, so a cancelled or disposed dialog delivers no settings.
 */
using System;
using System.Collections.Generic;
using Deets;
using VALVIDEX.Controller;
using Object = UnityEngine.Object;

public interface IArPublishSettingsController
{
    void Show(IReadOnlyList<IProjectObject> unsupportedModels, List<ResourceTaskAssignment> skippedAssignments, ArView arView
        , Action<ArPublishSettings> onAccept);
}

public class ArPublishSettingsController : IArPublishSettingsController, IDisposable
{
    public const string
        HasUnsupportedModels = "The following Models will NOT be published:",
        UnsupportedModelsDisplay = "Unsupported Models",
        UnsupportedModelsDescription = ".TRB Models are not supported by LorsaniaMaps",
        HasVisibilitySets = "The following Models will be published:",
        NoVisibilitySets = "There are no models to Publish",
        ResourcesWithoutKeyframes = "Publishing resources without keyframes is not currently supported.\nThe following resources will NOT be published:",
        HasLocationMarkers = "The following Markers will be published:",
        NoLocationMarkers = "There are no markers to Publish",
        
        IsPrototypeDisplay = "Publish to LorsaniaXR",
        IsPrototypeDescription = "Publish the View to LorsaNiaMaps Prototype (LorsaniaXR).",
        DeleteSourceViewDisplay = "Delete Source View",
        DeleteSourceViewDescription = "Delete the source view after publishing.",
        ForceConversionDisplay = "Force Model Conversion",
        ForceConversionDescription = "Force models to be converted during the publish, even if they have been converted in the past.",
        
        PublishLabel = "Publish",
        CancelLabel = "Cancel";
    /// <summary>
    /// Prefix placed before every list entry in the dialog.
    /// </summary>
    public const string DotPoint = " - ";
    /// <summary>
    /// Set by Show; null when the view has no source GUID, because the toggle is then not added.
    /// </summary>
    private IToggleFieldView _deleteSourceViewToggle;

    public static string HeaderInfo(ArView arView) => $"Publish {arView.name}?";
    public static string UnsupportedModelInfo(IProjectObject unsupportedModel) => $"{DotPoint}" + unsupportedModel.Data.ModelFileName;
    public static string VisibilitySetInfo(VisibilitySet visibilitySet) => DotPoint + visibilitySet.projectObjectName + " [" + visibilitySet.ElementsString + " elements]";
    public static string LocationMarkerInfo(ILocationMarker locationMarker) => DotPoint + locationMarker.Name;

    public void Dispose()
    {
        ClearCallback();
    }

    public void Publish()
    {
        // The Publish button exists only when visibility sets exist, so the force-conversion
        // toggle is assigned whenever the button calls this; the delete toggle can still be null.
        var forceConversion = _forceConversionToggle.MixedValueOrDefault();
        var deleteSourceView = _deleteSourceViewToggle.MixedValueOrDefault();
        _onAccept?.Invoke(new ArPublishSettings(forceConversion, deleteSourceView));
        // Cleared after invoking, so a second Publish without a new Show invokes nothing.
        ClearCallback();
    }

    public void ClearCallback()
    {
        _onAccept = null;
    }
    
    /// <summary>
    /// Holds the pending callback between Show and Publish or Cancel; a new Show replaces it.
    /// </summary>
    private Action<ArPublishSettings> _onAccept;
    private IToggleFieldView _forceConversionToggle;

    public void Show(IReadOnlyList<IProjectObject> unsupportedModels, List<ResourceTaskAssignment> skippedAssignments, ArView arView
        , Action<ArPublishSettings> onAccept)
    {
        _onAccept = onAccept;
        
        var dialog = IPopupFactory<IUserInputView>.Create();
        dialog.Title = HeaderInfo(arView);

        var hasVisibilitySets = !arView.VisibilitySets.IsNullOrEmpty();
        // Unsupported models are listed only when there is something to publish; without
        // visibility sets, the dialog only says that there are no models.
        if(hasVisibilitySets && unsupportedModels is not null && unsupportedModels.Count > 0)
        {
            var unsupportedModelInfo = new string[unsupportedModels.Count];
            for (var i = 0; i < unsupportedModels.Count; i++)
            {
                var model = unsupportedModels[i];
                unsupportedModelInfo[i] = UnsupportedModelInfo(model);
            }
            // Every entry shares the same prefix, so sorting orders by file name; for example, " -
            // b.ifc" and " - a.ifc" end up with a.ifc first.
            Array.Sort(unsupportedModelInfo);
            var textField =dialog.AddMultiLineTextField(HasUnsupportedModels).Set(unsupportedModelInfo);
            dialog.AddToolTip(textField, UnsupportedModelsDisplay, UnsupportedModelsDescription);
        }

        if (hasVisibilitySets)
        {
            var visibilitySets = arView.VisibilitySets;
            var visibilitySetInfo = new string[visibilitySets.Count];
            for (var i = 0; i < visibilitySets.Count; i++)
            {
                var visibilitySet = visibilitySets[i];
                visibilitySetInfo[i] = VisibilitySetInfo(visibilitySet);
            }
            // Sorted as above, here by project object name.
            Array.Sort(visibilitySetInfo);
            dialog.AddMultiLineTextField(HasVisibilitySets).Set(visibilitySetInfo);
        }
        else dialog.AddLabel(NoVisibilitySets);

        // Skipped assignments are reported whether or not there are visibility sets.
        AddSkippedAssignmentsMessage(dialog, skippedAssignments);
        if (hasVisibilitySets)
        {
            // The marker section, including its "none" label, appears only when there are models
            // to publish.
            if (arView.locationMarkers is not null && arView.locationMarkers.Count > 0)
            {
                var locationMarkers = arView.locationMarkers;
                var locationMarkerInfo = new string[locationMarkers.Count];
                for (var i = 0; i < locationMarkers.Count; i++)
                {
                    var locationMarker = locationMarkers[i];
                    locationMarkerInfo[i] = LocationMarkerInfo(locationMarker);
                }
                Array.Sort(locationMarkerInfo);
                dialog.AddMultiLineTextField(HasLocationMarkers).Set(locationMarkerInfo);
            }
            else dialog.AddLabel(NoLocationMarkers);
        }

        if (hasVisibilitySets)
        {
            _forceConversionToggle = dialog.AddToggleField(ForceConversionDisplay).Set(false, null);
            dialog.AddToolTip(_forceConversionToggle, ForceConversionDisplay, ForceConversionDescription);
        }
        else
        {
            _forceConversionToggle = null;
        }

        // The delete option depends only on the view having a source GUID, not on visibility sets.
        if (string.IsNullOrEmpty(arView.sourceGUID))
        {
            _deleteSourceViewToggle = null;
        }
        else
        {
            _deleteSourceViewToggle = dialog.AddToggleField(DeleteSourceViewDisplay).Set(false, null);
            dialog.AddToolTip(_deleteSourceViewToggle, DeleteSourceViewDisplay, DeleteSourceViewDescription);
        }

        if (hasVisibilitySets)
        {
            // Without visibility sets only Cancel is offered, so the stored callback can never run
            // from this dialog.
            dialog.AddButton(PublishLabel, Publish);
        }

        // Cancelling drops the callback, so nothing is published.
        dialog.AddCancelButton(CancelLabel, ClearCallback);
    }

    private void AddSkippedAssignmentsMessage(IUserInputView dialog, List<ResourceTaskAssignment> skippedAssignments)
    {
        // Null or empty input adds no field.
        if (skippedAssignments.IsNullOrEmpty()) return;
        var sb = new System.Text.StringBuilder().Append(ResourcesWithoutKeyframes);
        foreach (var assignment in skippedAssignments)
        {
            // Each assignment adds a line such as " - 3 x Crane in Excavation", where 3 is the
            // instance count. A null resource or task appends nothing for that name.
            sb.AppendLine().Append(DotPoint)
                .Append(assignment.Instances.Count).Append(" x ").Append(assignment.Resource?.Name)
                .Append(" in ").Append(assignment.Task?.Name);
        }
        // The whole message is passed as the field's only argument, without the Set call that
        // other fields use.
        dialog.AddMultiLineTextField(sb.ToString());
    }
}
