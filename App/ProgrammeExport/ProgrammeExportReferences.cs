using System.Collections.Generic;

namespace ProgrammeExport
{
    /// <summary>
    /// Answers the exporter from the loaded scene: models by name from the project object manager,
    /// and the instances each model has linked to tasks from task visibility.
    /// </summary>
    public class ProgrammeExportReferences : IExportReferences
    {
        public readonly IProjectObjectManager ProjectObjectManager;
        public readonly ITaskVisibility TaskVisibility;

        public ProgrammeExportReferences(IProjectObjectManager projectObjectManager, ITaskVisibility taskVisibility)
        {
            ProjectObjectManager = projectObjectManager;
            TaskVisibility = taskVisibility;
        }

        /// <summary>
        /// The closest loaded model: the same file name first, else the same bare name.
        /// </summary>
        public bool ModelExists(string modelName, out IProjectObjectCommon projectObject)
        {
            using var name = ModelName.Acquire(modelName);
            var found = ProjectObjectManager.TryFindProjectObject(name, out var match);
            projectObject = found ? match : null;
            return found;
        }

        public bool ModelHasLinkedInstances(IProjectObjectCommon projectObject, out HashSet<int> linkedInstances)
            => TaskVisibility.ModelLinkedInstances.TryGetValue(projectObject, out linkedInstances);
    }
}
