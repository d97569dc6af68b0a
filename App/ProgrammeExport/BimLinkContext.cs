using System.Collections.Generic;
using TELSANIA;

namespace ProgrammeExport
{
    /// <summary>
    /// Used to cache of Modelinstances included in an export to share with all related exports,
    /// so that an Ifc model can export instances to both task-bim link and bim-task link files.
    /// The context is reset between exports, and instances are filtered in the export files by task id or chart paths.
    /// </summary>
    public class BimLinkContext
    {
        public readonly IExportReferences ExportReferences;
        /// <summary>
        /// One instance set per model, shared by every export until Reset.
        /// </summary>
        public Dictionary<IProjectObjectCommon, HashSet<int>> ModelToInstances = new();

        public BimLinkContext(IExportReferences exportReferences)
        {
            ExportReferences = exportReferences;
        }

        public void Reset()
        {
            ModelToInstances.Clear();
        }

        /// <summary>
        /// Copies the linked set before caching, so later edits here stay in this context.
        /// </summary>
        public HashSet<int> GetOrCreateModelInstances(IProjectObjectCommon model)
        {
            if (!ModelToInstances.TryGetValue(model, out var linkedInstances))
            {
                if (TryGetLinkedInstances(model, out linkedInstances))
                    linkedInstances = new HashSet<int>(linkedInstances);
                else
                    linkedInstances = new HashSet<int>();
                ModelToInstances.Add(model, linkedInstances);
            }
            return linkedInstances;
        }

        public bool TryGetModelInstances(IProjectObjectCommon model, out HashSet<int> linkedInstances)
            => ModelToInstances.TryGetValue(model, out linkedInstances);

        private bool TryGetLinkedInstances(IProjectObjectCommon model, out HashSet<int> linkedInstances)
            => ExportReferences.ModelHasLinkedInstances(model, out linkedInstances);
    }
}
