/*
 * Keeps the selection context menu in step with what is selected and carries out the chosen
 * resource actions. When the library resource selection changes, the two mobilize actions are
 * rebuilt and shown only if that selection accounts for the entire selection. Changes to the
 * programme resource selection, the resource instance selection or the active task rebuild the
 * Remove and Assign to Task actions. Every action is passed through FeatureEnforcer with its
 * feature before ContextActions.AddOrRemove. The static helpers create a programme resource from
 * library data and can also append it to a task.
 */
using System;
using System.Linq;

using VALVIDEX.Controller;

namespace TELSANIA.Resources
{
    public class ResourceMobilizationActions : IDisposable
    {
        public readonly ISelectionContextActions ContextActions;
        public readonly IResourceDataSelection Selection;
        public readonly IResourceInstantiationController ResourceInstantiationController;
        public readonly IResourceCache ResourceCache;
        public readonly IPrefabDefinitions PrefabDefinitions;
        public readonly IActiveTask ActiveTask;
        public readonly IProgrammeDataController ProgrammeDataController;
        public readonly IProgrammeResourceDeleteController ProgrammeResourceDeleteSelectionController;
        public readonly IResourceInstanceDeleteController ResourceInstanceDeleteSelectionController;
        public readonly IProgrammeResourceSelection ProgrammeResourceSelection;
        public readonly IResourceInstanceSelection ResourceInstanceSelection;

        /// <summary>
        /// Recreated on every relevant change rather than kept from construction.
        /// </summary>
        private NamedAction _mobilizeToProjectAction;
        private NamedAction _mobilizeToTaskAction;
        private NamedAction _addToTaskAction;
        private NamedAction _removeAction;

        public ResourceMobilizationActions(ISelectionContextActions contextActions, IResourceDataSelection selection, IResourceInstantiationController resourceInstantiationController, IResourceCache resourceCache, IPrefabDefinitions prefabDefinitions, IActiveTask activeTask, IProgrammeDataController programmeDataController, IProgrammeResourceDeleteController resourceDeleteSelectionController, IResourceInstanceDeleteController resourceInstanceDeleteSelectionController, IProgrammeResourceSelection programmeResourceSelection, IResourceInstanceSelection resourceInstanceSelection)
        {
            ContextActions = contextActions;
            Selection = selection;
            ResourceInstantiationController = resourceInstantiationController;
            ResourceCache = resourceCache;
            PrefabDefinitions = prefabDefinitions;
            ActiveTask = activeTask;
            ProgrammeDataController = programmeDataController;
            ProgrammeResourceDeleteSelectionController = resourceDeleteSelectionController;
            ResourceInstanceDeleteSelectionController = resourceInstanceDeleteSelectionController;
            ProgrammeResourceSelection = programmeResourceSelection;
            ResourceInstanceSelection = resourceInstanceSelection;

            Selection.OnCollectionModified += OnSelectionChanged;
            ProgrammeResourceSelection.OnCollectionModified += OnResourceSelectionChanged;
            ResourceInstanceSelection.OnCollectionModified += OnResourceSelectionChanged;
            ActiveTask.OnValueChanged += OnResourceSelectionChanged;

            // The mobilize actions are built once here. The Remove and Assign actions are first
            // built when one of their events fires.
            OnSelectionChanged();
        }

        public void Dispose()
        {
            Selection.OnCollectionModified -= OnSelectionChanged;
            ProgrammeResourceSelection.OnCollectionModified -= OnResourceSelectionChanged;
            ResourceInstanceSelection.OnCollectionModified -= OnResourceSelectionChanged;
            ActiveTask.OnValueChanged -= OnResourceSelectionChanged;
        }

        private void OnSelectionChanged()
        {
            // The mobilize actions appear only when the selection is made up entirely of library
            // resources.
            var hasResources = Selection.ContainsEntireSelection;

            _mobilizeToProjectAction = new NamedAction("Mobilize Resource to Project", MobilizeToProject);
            FeatureEnforcer.Enforce(Features.LibraryResources, ref _mobilizeToProjectAction);
            ContextActions.AddOrRemove(hasResources, _mobilizeToProjectAction);

            _mobilizeToTaskAction = new NamedAction("Mobilize Resource to Task", MobilizeToTask);
            FeatureEnforcer.Enforce(Features.LibraryResources, ref _mobilizeToTaskAction);
            ContextActions.AddOrRemove(hasResources, _mobilizeToTaskAction);
        }

        private void OnResourceSelectionChanged()
        {
            // Remove is offered when either instances or programme resources are selected.
            var removeCanExecute = !ResourceInstanceSelection.IsNullOrEmpty() || !ProgrammeResourceSelection.IsNullOrEmpty();
            _removeAction = new NamedAction("Remove Resource", DestorySelected);
            FeatureEnforcer.Enforce(Features.ProjectResources, ref _removeAction);
            ContextActions.AddOrRemove(removeCanExecute, _removeAction);

            // Assign to Task needs an active task and at least one selected programme resource not
            // yet assigned to it. For example, with two selected resources where one is already on
            // the task, the action is still offered.
            var addToTaskCanExecute = ActiveTask.Value != null && ProgrammeResourceSelection.Any(res => res.GetTaskAssignment(ActiveTask.Value) == null);
            _addToTaskAction = new NamedAction("Assign to Task", AssignToTask);
            FeatureEnforcer.Enforce(Features.ProjectResources, ref _addToTaskAction);
            ContextActions.AddOrRemove(addToTaskCanExecute, _addToTaskAction);
        }

        /// <summary>
        /// Instances take priority: if both selections are non-empty, only the instances are sent
        /// for deletion in this call.
        /// </summary>
        private void DestorySelected()
        {
            if (!ResourceInstanceSelection.IsNullOrEmpty())
            {
                ResourceInstanceDeleteSelectionController.RequestDelete(ResourceInstanceSelection);
            }
            else if (!ProgrammeResourceSelection.IsNullOrEmpty())
            {
                ProgrammeResourceDeleteSelectionController.RequestDelete(ProgrammeResourceSelection);
            }
        }

        private void MobilizeToProject()
        {
            foreach (var resource in Selection)
            {
                // The created programme resource is not needed here, so the return value is
                // discarded.
                _ = AssignResourceToProject(ProgrammeDataController, resource, ActiveTask.Value);
            }
        }

        private void MobilizeToTask()
        {
            foreach (var resource in Selection)
            {
                AssignResourceToTask(ProgrammeDataController, resource, ActiveTask.Value);
            }
        }

        private void AssignToTask()
        {
            // Resources already assigned to the active task are skipped, so only missing
            // assignments are appended.
            foreach (var res in ProgrammeResourceSelection)
            {
                if (res.GetTaskAssignment(ActiveTask.Value) is null)
                {
                    ProgrammeDataController.TaskAppendResource(ActiveTask.Value, res, out _);
                }
            }
        }

        /// <summary>
        /// The create data object is built from the library resource and task, passed to
        /// CreateResource, and then returned as the new programme resource.
        /// </summary>
        public static ProgrammeResource AssignResourceToProject(IProgrammeDataController programmeDataController, ResourceData resource, ProgrammeTask task)
        {
            var data = new ProgrammeResourceCreateData(resource, task);
            programmeDataController.CreateResource(data);
            return data;
        }

        /// <summary>
        /// The resource is first created at project level, and the returned programme resource is
        /// then appended to the task.
        /// </summary>
        public static void AssignResourceToTask(IProgrammeDataController programmeDataController, ResourceData resource, ProgrammeTask task)
        {
            var progRes = AssignResourceToProject(programmeDataController, resource, task);
            programmeDataController.TaskAppendResource(task, progRes, out _);
        }
    }
}
