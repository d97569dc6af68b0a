/*
 * Keeps the automation-instance collection in step with the project's objects. Every
 * AutomationObjectData that is already present at construction, or is loaded later, is added to
 * it. Each one removed through the data controller is taken out again. Subscriptions are made in
 * the constructor and released in Dispose, so Dispose must be called to stop further updates.
 */
using System;

namespace Automation
{
    public class AutomationInstancesController : IDisposable
    {
        public readonly IAutomationInstances Instances;
        public readonly IEventSourcingApi EventSourcing;
        public readonly IProjectObjectDataController ProjectObjectDataController;
        public readonly IProjectObjectController ProjectObjectController;

        public AutomationInstancesController(IAutomationInstances instances,
            IEventSourcingApi eventSourcing,
            IProjectObjectDataController projectObjectDataController,
            IProjectObjectController projectObjectController)
        {
            Instances = instances;
            EventSourcing = eventSourcing;
            ProjectObjectDataController = projectObjectDataController;
            ProjectObjectController = projectObjectController;

            // Subscribing before the replay below means objects loaded after construction still
            // reach the collection.
            ProjectObjectController.OnProjectObjectLoaded += OnProjectObjectLoaded;
            ProjectObjectDataController.OnProjectObjectRemoved += OnProjectObjectRemoved;
            
            // ProjectObjects may be null when no data exists yet; then nothing is replayed and
            // only later loads are picked up.
            if (ProjectObjectDataController.ProjectObjects != null)
            {
                foreach (var data in ProjectObjectDataController.ProjectObjects.Values)
                {
                    OnProjectObjectCreated(data);
                }
            }
        }

        public virtual void Dispose()
        {
            ProjectObjectController.OnProjectObjectLoaded -= OnProjectObjectLoaded;
            ProjectObjectDataController.OnProjectObjectRemoved -= OnProjectObjectRemoved;
        }

        private void OnProjectObjectLoaded(IProjectObject projectObject)
        {
            OnProjectObjectCreated(projectObject.Data);
        }

        private void OnProjectObjectCreated(ProjectObjectData data)
        {
            // Data of any other type is ignored, both here and on removal.
            if (data is AutomationObjectData automationObjectData)
            {
                Instances.Instances.Add(automationObjectData);
            }
        }

        private void OnProjectObjectRemoved(ProjectObjectData data)
        {
            if (data is AutomationObjectData automationObjectData)
            {
                Instances.Instances.Remove(automationObjectData);
            }
        }
    }
}
