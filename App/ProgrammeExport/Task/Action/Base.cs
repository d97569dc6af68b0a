/*
 * Shared base for task import actions: it holds the imported row and records an accepted change,
 * together with the row's tab-separated text, in the matching message list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ProgrammeExport.Task.Action
{
    public abstract class Base : IImport
    {
        public readonly Exporter Import;

        public static string Message(string actionName, Exporter import)
        {
            return $"{actionName} TaskId({import.TaskId}) Name({import.Name})";
        }

        public Base(Exporter import)
        {
            this.Import = import;
        }
        protected void AddChange(ICollection<Exporter> changes, ICollection<string> messages)
        {
            changes.Add(Import);
            messages.Add(Import.ToString());
        }
    }
}
