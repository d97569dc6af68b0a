/*
 * Pairs a task's numeric TaskId with its string UniqueTaskId.
 */
namespace ProgrammeDatabase
{
    public class TaskUniqueIds
    {
        public int TaskId;
        public string UniqueTaskId;
    }
}
