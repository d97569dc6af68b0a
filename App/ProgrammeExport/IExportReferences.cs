/*
 * Declares two try-style lookups: a project object for a model name, and that object's linked
 * instances as an int set.
 */
using System.Collections.Generic;


namespace ProgrammeExport
{
    public interface IExportReferences
    {
        bool ModelExists(string modelName, out IProjectObjectCommon projectObject);


        bool ModelHasLinkedInstances(
            IProjectObjectCommon projectObject, out HashSet<int> linkedInstances);
    }
}
