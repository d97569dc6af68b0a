/*
 * One named PDS field value belonging to the task TaskId.
 */
namespace ProgrammeDatabase
{
    public class TaskPdsField
    {
        public int TaskId;
        public string Name;
        public string Value;
    }
}
