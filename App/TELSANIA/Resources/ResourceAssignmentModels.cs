/*
 * Keeps two maps keyed by the same assignment guid, one for the model and one for the transform,
 * and raises OnAssignmentChanged with the guid after every set or remove. When an assignment's
 * model is replaced by a different one, or the assignment is removed, ReportIfUnused checks the
 * models still held and raises OnModelDataUnused only if none of them shares the old model's data.
 */
using System;
using System.Collections.Generic;

namespace TELSANIA.Resources
{
    /// <summary>
    /// The loaded model and the transform of each placed resource assignment, keyed by assignment
    /// guid. A model data that no assignment uses any more is reported through OnModelDataUnused.
    /// </summary>
    public class ResourceAssignmentModels : IResourceAssignmentModels
    {
        public event Action<string> OnAssignmentChanged;
        public event Action<ResourceModelData> OnModelDataUnused;

        public Dictionary<string, IResourceModel> AssignmentGuidToResourceModel { get; } = new Dictionary<string, IResourceModel>();
        public Dictionary<string, VbTransform> AssignmentGuidToTransform { get; } = new Dictionary<string, VbTransform>();

        public void SetAssignmentModel(string guid, IResourceModel model)
        {
            // For a new guid, previous stays null, so a first set reports nothing; setting the
            // same model again reports nothing either.
            AssignmentGuidToResourceModel.TryGetValue(guid, out var previous);
            AssignmentGuidToResourceModel[guid] = model;
            if (previous != null && previous != model)
            {
                ReportIfUnused(previous.ModelData);
            }
            OnAssignmentChanged?.Invoke(guid);
        }

        public void SetAssignmentTransform(string guid, VbTransform transform)
        {
            AssignmentGuidToTransform[guid] = transform;
            OnAssignmentChanged?.Invoke(guid);
        }

        public void RemoveAssignment(string guid)
        {
            AssignmentGuidToTransform.Remove(guid);
            // Only a guid that had a model can report unused data; a guid with only a transform
            // still raises OnAssignmentChanged.
            if (AssignmentGuidToResourceModel.Remove(guid, out var model))
            {
                ReportIfUnused(model.ModelData);
            }
            OnAssignmentChanged?.Invoke(guid);
        }

        private void ReportIfUnused(ResourceModelData modelData)
        {
            // Runs after the map already holds the change, so the replaced or removed model is not
            // counted; e.g. with two assignments sharing one model data, replacing one leaves the
            // other and no event is raised.
            foreach (var model in AssignmentGuidToResourceModel.Values)
            {
                if (model.ModelData == modelData)
                {
                    return;
                }
            }
            OnModelDataUnused?.Invoke(modelData);
        }
    }
}
