/*
 * Links the task with id TaskId to named IFC products of one model.
 */
namespace ProgrammeDatabase
{
    public class TaskIfcModelProductLinks
    {
        public int TaskId;
        public string TaskName;
        public string ModelName;
        public TaskIfcBehaviourType BehaviourType;
        public string[] IfcProducts;
    }
}
