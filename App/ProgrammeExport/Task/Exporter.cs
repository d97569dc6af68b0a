/*
 * One task as a row of text cells. It is built either from a live ProgrammeTask or from an import
 * reader. Its public fields are written and read through the shared ObjectFieldInspector, and its
 * PDS values go into extra columns named by the filter keys. ActionName chooses the import action,
 * which is created on first use of ImportAction. Equals compares all row values, with a tolerance
 * on dates, and the actions use it to spot unchanged or altered tasks.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using VALVIDEX.Controller;
using ProgrammeExport.Task.Action;

namespace ProgrammeExport.Task
{
    public class Exporter : IEquatable<Exporter>, IDateTimePeriod
    {
        /// <summary>
        /// The inspector takes only public fields without NonSerialized, so neither this field nor
        /// PdsFields becomes a regular column; PDS values are written separately.
        /// </summary>
        [NonSerialized]
        private IImport _importAction;
        [NonSerialized]
        public Dictionary<string, string> PdsFields;

        /// <summary>
        /// Built once from this type's public instance fields; static fields such as this one are
        /// not columns.
        /// </summary>
        public static readonly ObjectFieldInspector Inspector = new ObjectFieldInspector(typeof(Exporter));
        /// <summary>
        /// Rows built from a ProgrammeTask keep "None", so re-importing an unedited export
        /// validates without queuing changes.
        /// </summary>
        public string ActionName = "None";
        public int ParentTaskId;
        public int TaskId;
        public string TaskCode;
        public bool IsCreatedTask;
        public string Name;
        public DateTime StartDateTime;
        public DateTime FinishDateTime;

        /// <summary>
        /// Marks a PDS value that exists but is empty, keeping it distinct from an absent key,
        /// which is written as a null cell.
        /// </summary>
        private const string NULL = "::NULL::";

        public IImport ImportAction
        {
            // Cached after first use, so the action follows ActionName as it was at that moment.
            get { return _importAction ?? (_importAction = Factory.Instantiate(ActionName, this)); }
        }
        
        DateTime IDateTimePeriod.StartDateTime => StartDateTime;
        DateTime IDateTimePeriod.FinishDateTime => FinishDateTime;

        public override bool Equals(object obj)
        {
            return obj is Exporter other && Equals(other);
        }

        public bool Equals(Exporter other)
        {
            return ParentTaskId == other.ParentTaskId
                   && TaskId == other.TaskId
                   && TaskCode == other.TaskCode
                   && IsCreatedTask == other.IsCreatedTask
                   && Name == other.Name
                   && StartDateTime.IsApproximately(other.StartDateTime)
                   && FinishDateTime.IsApproximately(other.FinishDateTime)
                   && PdsFields.ContentsAreEqual(other.PdsFields);
        }

        public override int GetHashCode()
        {
            // Only fields that Equals compares exactly, so equal rows hash alike.
            var hash = new HashCode();
            hash.Add(ParentTaskId);
            hash.Add(TaskId);
            hash.Add(TaskCode);
            hash.Add(IsCreatedTask);
            hash.Add(Name);
            hash.Add(PdsFields?.Count ?? 0);

            return hash.ToHashCode();
        }

        public Exporter(IExportReader reader)
        {
            reader.ApplyValues(ReadField);
        }
        public Exporter(ProgrammeTask task)
        {
            // -1 marks a root task; the parent traversal stops at any negative id.
            ParentTaskId = task.ParentTask?.UniqueId ?? -1;
            TaskId = task.UniqueId;
            TaskCode = task.UniqueTaskId;
            IsCreatedTask = task.IsCreatedByLorsaniaBuilder;
            StartDateTime = task.StartDateTime;
            FinishDateTime = task.FinishDateTime;
            Name = task.Name;
            PdsFields = task.PdsFields;
        }

        public void WriteFields(IExportWriter writer, string[] pdsFilterKeys)
        {
            WriteFields(this, writer, pdsFilterKeys);
        }
        public void ReadField(string key, string value)
        {
            ReadField(this, key, value);
        }

        public override string ToString()
        {
            using (var stringWriter = new StringWriter())
            {
                var writer = new CSVWriter('\t', stringWriter);
                // Null filter keys leave out the PDS columns, so the text holds only the inspected
                // fields, on one tab-separated line.
                WriteFields(this, writer, null);
                return stringWriter.ToString();
            }
        }
        public static void WriteFieldNames(IExportWriter writer, string[] pdsFilterKeys)
        {
            Inspector.WriteFieldNames(writer);

            if (!pdsFilterKeys.IsNullOrEmpty())
            {
                for (int i = 0; i < pdsFilterKeys.Length; i++)
                {
                    writer.Write(pdsFilterKeys[i]);
                }
            }

            writer.WriteLine();
        }
        public static void WriteFields(Exporter task, IExportWriter writer, string[] pdsFilterKeys)
        {
            Inspector.WriteFields(task, writer);

            if (!pdsFilterKeys.IsNullOrEmpty())
            {
                for (int i = 0; i < pdsFilterKeys.Length; i++)
                {
                    // Example with keys [Zone, Level]: PdsFields {Zone: ""} writes ::NULL:: for
                    // Zone, then a null cell for the missing Level.
                    if (!task.PdsFields.IsNullOrEmpty() && task.PdsFields.TryGetValue(pdsFilterKeys[i], out var valueString))
                    {
                        valueString = string.IsNullOrEmpty(valueString) ? NULL : valueString;
                        writer.Write(valueString);
                    }
                    else
                    {
                        writer.Write(null);
                    }
                }
            }
            
            writer.WriteLine();
        }
        public static void ReadField(Exporter task, string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return;
            // Inspector fields are tried first, so a PDS key that matches a field name is read
            // into that field instead.
            if (!Inspector.ReadField(key, value, task))
            {
                // Columns that are not fields become PDS entries; empty cells are skipped. A NULL
                // marker comes back as an empty value.
                if (string.IsNullOrEmpty(value)) return;
                task.PdsFields ??= new Dictionary<string, string>();
                task.PdsFields.Add(key, value == NULL ? string.Empty : value);
            }
        }
    }
}
