/*
 * Lookup helpers for task rows. TryFindTask finds the first row with a given TaskId by linear
 * search, and Parents walks a row's parent chain through a task list.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;

namespace ProgrammeExport.Task
{
    public static class Utils
    {
        public static bool TryFindTask(IList<Exporter> tasks, int taskId, out Exporter task, out int taskIndex)
        {
            taskIndex = tasks.FindIndex(x => x.TaskId == taskId);
            if (taskIndex == -1)
            {
                task = null;
                return false;
            }
            task = tasks[taskIndex];
            return true;
        }

        public static class Parents
        {
            /// <summary>
            /// Shared static state: each public Traverse call clears this list and both flags, so
            /// callers must read missing and cyclic right after their own call.
            /// </summary>
            public static readonly List<Exporter> TraversedParents = new List<Exporter>();

            public static bool missing = false, cyclic = false;
            public static void Traverse(IList<Exporter> tasks, Exporter task)
            {
                TraversedParents.Clear();
                missing = cyclic = false;
                Traverse(tasks, task, TraversedParents, ref missing, ref cyclic);
            }
            private static void Traverse(IList<Exporter> tasks, Exporter task, IList<Exporter> traversedParents, ref bool missing, ref bool cyclic)
            {
                var taskId = task.ParentTaskId;
                if (taskId < 0) return;

                traversedParents.Add(task);

                if (!Utils.TryFindTask(tasks, taskId, out var parent, out var index))
                {
                    missing = true;
                    return;
                }

                // Contains uses Exporter.Equals, so rows match by value. Example: rows 3 (parent
                // 2) and 2 (parent 3) give the path 3, 2; parent 3 is then found in the path, and
                // cyclic is set.
                if (traversedParents.Contains(parent))
                {
                    cyclic = true;
                    return;
                }

                Traverse(tasks, parent, traversedParents, ref missing, ref cyclic);
            }
        }
    }
}
