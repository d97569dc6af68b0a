/*
 * Value type bundling a name with start and end dates for a new task; the constructor stores all
 * three unchanged.
 */
using ProgrammeDatabase;
using System;

namespace VALVIDEX.Controller

{
    public struct NewTaskData
    {
        public string TaskName;
        public System.DateTime StartDate;
        public System.DateTime EndDate;

        public NewTaskData(string taskName, DateTime startDate, DateTime endDate)
        {
            TaskName = taskName;
            StartDate = startDate;
            EndDate = endDate;
        }
    }
}
