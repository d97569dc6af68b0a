/*
 * Keeps a resource model and a transform for each assignment GUID string in two dictionaries. The
 * interface has methods to set either one and to remove an assignment. OnAssignmentChanged passes
 * a GUID, and OnModelDataUnused passes model data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TELSANIA.Resources
{
    public interface IResourceAssignmentModels
    {
        event Action<string> OnAssignmentChanged;
        event Action<ResourceModelData> OnModelDataUnused;
        /// <summary>
        /// Dictionary keys are unique, so each GUID maps to at most one model.
        /// </summary>
        Dictionary<string, IResourceModel> AssignmentGuidToResourceModel { get; }
        Dictionary<string, VbTransform> AssignmentGuidToTransform { get; }
        void SetAssignmentModel(string guid, IResourceModel model);
        void SetAssignmentTransform(string guid, VbTransform transform);
        void RemoveAssignment(string guid);
    }
}
