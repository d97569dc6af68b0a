/*
 * Holds one project programme: tasks, resources, calendars, the ProgrammeLink lists that relate
 * them by id, and side tables from ProgrammeDatabase. Fields without JsonIgnore carry the
 * serialised state; the maps, selection sets and filter values are rebuilt at run time. After the
 * lists are filled and SetProgrammeDatabaseData has been called, LinkProgrammeItems must run once
 * per instance to build the id maps and turn every link into object references, since its maps are
 * filled with Dictionary.Add and never cleared. The creating constructor instead makes a default
 * calendar and evenly sized phase tasks chained as predecessors and successors. AddPdsFields later
 * merges one task's PDS fields into the sorted filter values.
 */
using Newtonsoft.Json;
using ProgrammeDatabase;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using TELSANIA.Resources;

namespace VALVIDEX.Controller
{
    public class Programme : IDateTimePeriod
    {
        public bool Created { get; set; }
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }

        //Imported properties
        public ProgrammeLink DefaultCalendarLink { get; set; }
        /// <summary>
        /// Side tables keyed by task id, stored by SetProgrammeDatabaseData; each is checked with
        /// IsNullOrEmpty before LinkProgrammeItems walks it.
        /// </summary>
        public List<ProgrammeDatabase.TaskIfcModelProductLinks> TaskIfcLinks { get; set; }
        public List<ProgrammeDatabase.TaskUniqueIds> TaskUniqueIds { get; set; }
        public List<ProgrammeDatabase.TaskPdsField> TaskPdsFields { get; set; }
        public List<ProgrammeDatabase.CostCentre> CostCentres { get; set; }
        public List<ProgrammeDatabase.ConsumableResource> ConsumableResources { get; set; }
        public List<ProgrammeDatabase.PermanentResource> PermanentResources { get; set; }

        //Deserialised properties
        public WrappedDateTime StartDateTime { get; set; }
        public WrappedDateTime FinishDateTime { get; set; }

        /// <summary>
        /// The explicit interface members unwrap the WrappedDateTime properties through their
        /// DateTime conversion, so the programme can be handled as a plain date period.
        /// </summary>
        DateTime IDateTimePeriod.StartDateTime => (DateTime)this.StartDateTime;
        DateTime IDateTimePeriod.FinishDateTime => (DateTime)this.FinishDateTime;


        //Imported items
        public List<ProgrammeTask> Tasks { get; } = new List<ProgrammeTask>();
        public List<ProgrammeResource> Resources { get; } = new List<ProgrammeResource>();
        public List<ProgrammeCalendar> Calendars { get; } = new List<ProgrammeCalendar>();
        /// <summary>
        /// In these link lists item1 and item2 are ids resolved through TaskMap, ResourceMap or
        /// CalendarMap; in TaskParents item1 is the child and item2 the parent, and in
        /// ResourceCalendars item1 is the resource and item2 the calendar.
        /// </summary>
        public List<ProgrammeLink> TaskParents { get; } = new List<ProgrammeLink>();
        public List<ProgrammeLink> TaskPredecessors { get; } = new List<ProgrammeLink>();
        public List<ProgrammeLink> TaskSuccessors { get; } = new List<ProgrammeLink>();
        public List<ProgrammeLink> TaskCalendars { get; } = new List<ProgrammeLink>();
        public List<ProgrammeLink> TaskResources { get; } = new List<ProgrammeLink>();
        public List<ProgrammeLink> ResourceCalendars { get; } = new List<ProgrammeLink>();
        /// <summary>
        /// Readonly and wrapped around this instance's Resources list, so it follows later
        /// additions to that same list.
        /// </summary>
        [JsonIgnore]
        public readonly ResourceTaskAssignmentDictionary ResourceTaskAssignments;

        /// <summary>
        /// Id lookup tables filled by MapItems during LinkProgrammeItems; they stay empty until
        /// then.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, ProgrammeTask> TaskMap { get; } = new Dictionary<int, ProgrammeTask>();

        [JsonIgnore]
        public Dictionary<int, ProgrammeResource> ResourceMap { get; } = new Dictionary<int, ProgrammeResource>();

        [JsonIgnore]
        public Dictionary<int, ProgrammeCalendar> CalendarMap { get; } = new Dictionary<int, ProgrammeCalendar>();
        
        //Selection
        [JsonIgnore]
        public HashSet<int> ExcludedTasks { get; } = new HashSet<int>();

        [JsonIgnore]
        public HashSet<int> ExcludedResources { get; } = new HashSet<int>();

        [JsonIgnore]
        public List<ProgrammeResourceCreateData> CreatedResources { get; } = new List<ProgrammeResourceCreateData>();
        [JsonIgnore] public ProgrammeCalendar DefaultCalendar { get; set; }
        /// <summary>
        /// Maps each PDS field name to its distinct values kept in sorted order; created afresh in
        /// LinkProgrammeItems and extended by AddPdsFields.
        /// </summary>
        [JsonIgnore] public PdsFilterValuesSorted PdsFilterValues { get; private set; }


        public Programme()
        {
            // Every other constructor chains here so the readonly assignment dictionary is always
            // bound to Resources.
            this.ResourceTaskAssignments = new ResourceTaskAssignmentDictionary(this.Resources);
        }

        /// <summary>
        /// Builds a new programme with a random UniqueId, the given calendar as its default and
        /// only calendar, and the requested number of phase tasks that share the calendar's working
        /// days.
        /// </summary>
        public Programme(string name, string filePath, DateTime startDate, DateTime finishDate, ProgrammeCalendar defaultCalendar, int phases):this()
        {
            this.Created = true;

            this.UniqueId = Guid.NewGuid().ToString();
            this.Name = name;
            this.FilePath = filePath;

            // Start is moved to midnight and finish to the last millisecond of its day (86399999
            // ms is 24 h minus 1 ms), so both end days are covered whole.
            startDate = startDate.Date;
            this.StartDateTime = startDate;

            finishDate = finishDate.Date.AddMilliseconds(86399999);
            this.FinishDateTime = finishDate;

            // The calendar is back-linked to this programme before any work time is computed from
            // it.
            defaultCalendar.Programme = this;
            this.DefaultCalendar = defaultCalendar;
            // Only item2 of this link is read during linking, as the calendar id looked up in
            // CalendarMap.
            this.DefaultCalendarLink = new ProgrammeLink(0, this.DefaultCalendar.UniqueId);
            this.Calendars.Add(defaultCalendar);

            //Try to fair share the days evenly among phases
            var workDuration = defaultCalendar.GetTotalWorkSecondsForPeriod(startDate, finishDate);
            // Whole working days are total work seconds over the seconds in one calendar working
            // day, rounded down: 40 working hours with MinutesPerDay 480 gives 144000 / 28800 = 5.
            var totalWorkingDays = (int)Math.Floor(workDuration / (60 * defaultCalendar.MinutesPerDay));
            // At least one phase and no more than the working days; if totalWorkingDays is 0,
            // a single phase is used.
            phases = Math.Clamp(phases, 1, Math.Max(1, totalWorkingDays));

            // Integer division runs first, so any remainder is dropped: 10 working days over 3
            // phases gives 3 days, that is 3 * 60 * MinutesPerDay seconds per phase, and the
            // phases end after 9 working days.
            var secondsPerPhase = (totalWorkingDays / phases) * 60 * defaultCalendar.MinutesPerDay;

            // Each phase starts as one whole day and is widened below.
            var phaseStart = startDate;
            var phaseEnd = phaseStart.AddMilliseconds(86399999);
            
            for (var phase = 0; phase < phases; phase++)
            {
                // Widens the phase one calendar day at a time until it holds at least the
                // per-phase work, stepping over non-working days; when secondsPerPhase is 0 the
                // phase stays a single day.
                while (defaultCalendar.GetTotalWorkSecondsForPeriod(phaseStart, phaseEnd) < secondsPerPhase)
                {
                    phaseEnd = phaseEnd.AddDays(1);
                }

                //Very inefficient calculation but it's the only reliable way I know that won't
                //introduce new days where there are none
                var durationTimespan = TimeSpan.FromSeconds(defaultCalendar.GetTotalWorkSecondsForPeriod(phaseStart, phaseEnd));
                // Formats days, hours and minutes with no padding: three 8-hour days give 86400 s,
                // shown as 1d0h0m.
                var durationText = $"{durationTimespan:d'd'h'h'm'm'}";

                // UniqueId equals the phase index, which is the id the calendar, predecessor and
                // successor links below refer to.
                this.Tasks.Add(new ProgrammeTask
                {
                    Programme = this,
                    Name = $"Phase {phase + 1}",
                    UniqueId = phase,
                    StartDateTime = phaseStart,
                    FinishDateTime = phaseEnd,
                    DurationText = durationText
                });

                // Links the phase to the default calendar by its UniqueId so LinkProgrammeItems
                // can set the task's calendar.
                this.TaskCalendars.Add(new ProgrammeLink(phase, this.DefaultCalendar.UniqueId));    
                // The next phase begins at the following midnight, 1 ms after this phase ends,
                // again as one whole day.
                phaseStart = phaseEnd.AddMilliseconds(1);
                phaseEnd = phaseStart.AddMilliseconds(86399999);
            }

            // Chains the phases in a line: phase n gets n-1 as predecessor and n+1 as successor,
            // so the first has no predecessor and the last no successor.
            for (var phase = 0; phase < phases; phase++)
            {
                if (phase > 0)
                {
                    this.TaskPredecessors.Add(new ProgrammeLink(phase, phase - 1));
                }

                if (phase < phases - 1)
                {
                    this.TaskSuccessors.Add(new ProgrammeLink(phase, phase + 1));
                }
            }
        }

        /// <summary>
        /// Stores the lists by reference as given; LinkProgrammeItems is what attaches their rows
        /// to tasks and resources, so this must be called before it.
        /// </summary>
        public void SetProgrammeDatabaseData
        (
            List<ProgrammeDatabase.TaskIfcModelProductLinks> taskIfcLinks,
            List<ProgrammeDatabase.TaskUniqueIds> taskUniqueIds,
            List<ProgrammeDatabase.TaskPdsField> taskPdsFields,
            List<ProgrammeDatabase.CostCentre> costCentres,
            List<ProgrammeDatabase.ConsumableResource> consumableResources,
            List<ProgrammeDatabase.PermanentResource> permanentResources
        )
        {
            this.TaskIfcLinks = taskIfcLinks;
            this.TaskUniqueIds = taskUniqueIds;
            this.TaskPdsFields = taskPdsFields;
            this.CostCentres = costCentres;
            this.ConsumableResources = consumableResources;
            this.PermanentResources = permanentResources;
        }

        /// <summary>
        /// Indexes items by UniqueId with Dictionary.Add, so a duplicate id, or one already present
        /// from an earlier call, throws ArgumentException.
        /// </summary>
        private static void MapItems<T>(List<T> list, Dictionary<int, T> map) where T : IProgrammeItem
        {
            for (var i = 0; i < list.Count; i++)
            {
                map.Add(list[i].UniqueId, list[i]);
            }
        }

        /// <summary>
        /// Steps run in dependency order: back-links to this programme, then the three maps, parent
        /// links before the flags that read ChildTasks, then each link list and side table, and
        /// resource updates last. Unknown ids throw KeyNotFoundException for parents, predecessors,
        /// successors and resource calendars, but are skipped for task calendars, task resources
        /// and every side table.
        /// </summary>
        public void LinkProgrammeItems()
        {
            //The *Links properties of programme items should be populated by the time this function is called
            //Now we want to turn the *Links properties into cross-references

            for (var i = 0; i < this.Tasks.Count; i++)
            {
                this.Tasks[i].Programme = this;
            }

            for (var i = 0; i < Resources.Count; i++)
            {
                var programmeResource = Resources[i];
                programmeResource.Programme = this;
                programmeResource.Dates.SetDefaults(this.StartDateTime, this.FinishDateTime);
            }

            for (var i = 0; i < this.Calendars.Count; i++)
            {
                this.Calendars[i].Programme = this;
            }

            MapItems(this.Tasks, this.TaskMap);
            MapItems(this.Resources, this.ResourceMap);
            MapItems(this.Calendars, this.CalendarMap);
            this.ResourceTaskAssignments.SetDirty();

            //Link to default calendar
            if 
            (
                this.DefaultCalendarLink != null
                && this.CalendarMap.TryGetValue(this.DefaultCalendarLink.item2, out var defaultCalendar)
            )
            {
                // DefaultCalendar changes only when the link resolves; otherwise the value already
                // set, such as the one from the creating constructor, is kept.
                this.DefaultCalendar = defaultCalendar;
            }

            // Builds the tree both ways; a child listed under two parents appears in both
            // ChildTasks lists but keeps only the last as ParentTask.
            for (var i = 0; i < this.TaskParents.Count; i++)
            {
                var child = this.TaskMap[this.TaskParents[i].item1];
                var parent = this.TaskMap[this.TaskParents[i].item2];

                parent.ChildTasks.Add(child);
                child.ParentTask = parent;
            }

            // Must follow the parent loop, because the WBS and leaf flags are derived purely from
            // ChildTasks.
            for (var i = 0; i < Tasks.Count; i++)
            {
                var task = Tasks[i];
                task.HasDuration = DateTimePeriodExtensions.HasDuration(task, 5);
                
                //WBS nodes (summary tasks) do not have an imported programme calendar.
                //They do/can have resources and predecessors, though.
                task.IsImportedWBSNode = task.ChildTasks.Count > 0;
                task.IsImportedLeafTask = !task.IsImportedWBSNode;
            }

            // Predecessors and successors are each filled from their own link list; neither loop
            // adds the reverse relation.
            for (var i = 0; i < this.TaskPredecessors.Count; i++)
            {
                var task = this.TaskMap[this.TaskPredecessors[i].item1];
                var predecessor = this.TaskMap[this.TaskPredecessors[i].item2];
                
                //we now have the linked items and can finally set up their relationship correctly.
                task.Predecessors.Add(predecessor);
            }

            for (var i = 0; i < this.TaskSuccessors.Count; i++)
            {
                var task = this.TaskMap[this.TaskSuccessors[i].item1];
                var successor = this.TaskMap[this.TaskSuccessors[i].item2];

                task.Sucessors.Add(successor);
            }

            // A task linked to two calendars keeps the last one as Calendar yet appears in both
            // calendars' Tasks lists.
            if (!this.TaskCalendars.IsNullOrEmpty())
            {
                for (var i = 0; i < this.TaskCalendars.Count; i++)
                {
                    var taskCalendarLink = this.TaskCalendars[i];

                    if
                        (
                            this.TaskMap.TryGetValue(taskCalendarLink.item1, out var task)
                            && this.CalendarMap.TryGetValue(taskCalendarLink.item2, out var calendar)
                        )
                    {
                        task.Calendar = calendar;
                        calendar.Tasks.Add(task);
                    }
                }
            }

            // Each resolvable task and resource pair adds the same assignment to both the task's
            // and the resource's imported lists.
            for (var i = 0; i < this.TaskResources.Count; i++)
            {
                var taskResourceLink = this.TaskResources[i];

                if
                (
                    this.TaskMap.TryGetValue(taskResourceLink.item1, out var task)
                    && this.ResourceMap.TryGetValue(taskResourceLink.item2, out var resource)
                )
                {
                    var assignment = new ResourceTaskAssignment(task, resource);
                    task.ImportedResourceAssignments.Add(assignment);
                    resource.ImportedTaskAssignments.Add(assignment);
                }
            }

            //IFC Links
            if (!this.TaskIfcLinks.IsNullOrEmpty())
            {
                for (var i = 0; i < this.TaskIfcLinks.Count; i++)
                {
                    var td = this.TaskIfcLinks[i];
                    // A later row for the same TaskId replaces the earlier IfcLinks.
                    if (this.TaskMap.TryGetValue(td.TaskId, out var programmeTask))
                    {
                        programmeTask.IfcLinks = new TaskIfcBimLinks(td);
                    }
                }
            }
            
            //Unique IDs
            if (!this.TaskUniqueIds.IsNullOrEmpty())
            {
                for (var i = 0; i < this.TaskUniqueIds.Count; i++)
                {
                    var tp = this.TaskUniqueIds[i];
                    // A later row for the same TaskId overwrites UniqueTaskId.
                    if (this.TaskMap.TryGetValue(tp.TaskId, out var programmeTask))
                    {
                        programmeTask.UniqueTaskId = tp.UniqueTaskId;
                    }
                }
            }

            // Recreated on every call with NaturalComparer, so it exists and is empty even when
            // there are no PDS fields.
            this.PdsFilterValues = new PdsFilterValuesSorted(NaturalComparer.Instance);
            
            if (!this.TaskPdsFields.IsNullOrEmpty())
            {
                // Temporary name-to-set lookup that gathers distinct values per field name before
                // each set is sorted once.
                var pdsFilterLookup = new PdsFilterValues();

                for (var i = 0; i < this.TaskPdsFields.Count; i++)
                {
                    var td = this.TaskPdsFields[i];
                    if (this.TaskMap.TryGetValue(td.TaskId, out var programmeTask))
                    {
                        // The same field name twice on one task keeps the first value and logs the
                        // rest; only accepted values reach the filter lookup.
                        programmeTask.PdsFields ??= new Dictionary<string, string>();

                        if (!programmeTask.PdsFields.TryAdd(td.Name, td.Value))
                        {
                            Log.Message($"Skipping Duplicate PDS Field: {td.Name} - {td.Value}");
                        }
                        else
                        {
                            if (!pdsFilterLookup.TryGetValue(td.Name, out var hashSet))
                            {
                                hashSet = new HashSet<string>();
                                pdsFilterLookup.Add(td.Name, hashSet); //important that this is not using the TryAdd method and so assigning a variable is safe
                            }

                            hashSet.Add(td.Value);
                        }
                    }
                }

                // Each value set becomes a list sorted with NaturalComparer.Instance, the same
                // comparer AddPdsFields uses when inserting, so both keep one order.
                foreach (var kvp in pdsFilterLookup)
                {
                    var valueList = kvp.Value.ToList();
                    valueList.Sort(NaturalComparer.Instance);
                    this.PdsFilterValues.Add(kvp.Key, valueList);
                }
            }
            
            //Resource Calendars
            for (var i = 0; i < this.ResourceCalendars.Count; i++)
            {
                // The link is two-way and a later link for the same resource or calendar
                // overwrites the earlier one on both sides.
                var resource = this.ResourceMap[this.ResourceCalendars[i].item1];
                var calendar = this.CalendarMap[this.ResourceCalendars[i].item2];

                resource.Calendar = calendar;
                calendar.Resource = resource;
            }

            // Rows whose taskId matches no task are dropped.
            if (!this.CostCentres.IsNullOrEmpty())
            {
                for (var i = 0; i < this.CostCentres.Count; i++)
                {
                    var td = this.CostCentres[i];
                    if (this.TaskMap.TryGetValue(td.taskId, out var programmeTask))
                    {
                        programmeTask.CostCentres.Add(td);
                    }
                }
            }

            // Every matching row is added to its task; an assignment is built only when resourceId
            // also matches, so a row can sit on a task with no resource link.
            if (!this.ConsumableResources.IsNullOrEmpty())
            {
                for (var i = 0; i < this.ConsumableResources.Count; i++)
                {
                    var td = this.ConsumableResources[i];
                    if (this.TaskMap.TryGetValue(td.taskId, out var programmeTask))
                    {
                        programmeTask.ConsumableResources.Add(td);

                        if (this.ResourceMap.TryGetValue(td.resourceId, out var programmeResource))
                        {
                            var resourceTaskAssignment = new ConsumableResourceTaskAssignment
                            {
                                ConsumableResource = td,
                                Task = programmeTask,
                                Resource = programmeResource
                            };

                            programmeTask.ConsumableResourceAssignments.Add(resourceTaskAssignment);
                            programmeResource.ConsumableTaskAssignments.Add(resourceTaskAssignment);
                        }
                    }
                }
            }

            // Same pattern as consumable resources, producing PermanentResourceTaskAssignment
            // objects.
            if (!this.PermanentResources.IsNullOrEmpty())
            {
                for (var i = 0; i < this.PermanentResources.Count; i++)
                {
                    var td = this.PermanentResources[i];
                    if (this.TaskMap.TryGetValue(td.taskId, out var programmeTask))
                    {
                        programmeTask.PermanentResources.Add(td);

                        if (this.ResourceMap.TryGetValue(td.resourceId, out var programmeResource))
                        {
                            var resourceTaskAssignment = new PermanentResourceTaskAssignment
                            {
                                PermanentResource = td,
                                Task = programmeTask,
                                Resource = programmeResource
                            };

                            programmeTask.PermanentResourceAssignments.Add(resourceTaskAssignment);
                            programmeResource.PermanentTaskAssignments.Add(resourceTaskAssignment);
                        }
                    }
                }
            }

            // Runs last because it reads the assignment lists filled above: imported plus
            // permanent assignments update from the permanent rows, no imported but some
            // consumable assignments update from the consumable rows, and any other resource is
            // left unchanged.
            for (var i = 0; i < this.Resources.Count; i++)
            {
                var programmeResource = this.Resources[i];
                if (programmeResource.HasImportedTaskAssignments
                    && programmeResource.HasPermanentTaskAssignments)
                {
                    programmeResource.UpdateFromPermanentResourceTaskAssignments();
                }
                else if (!programmeResource.HasImportedTaskAssignments
                         && programmeResource.HasConsumableTaskAssignments)
                {
                    programmeResource.UpdateFromConsumableResourceTaskAssignments();
                }
            }
        }

        /// <summary>
        /// Returns true when a new field name or a new value was added, false for a task without
        /// fields or with only known values.
        /// </summary>
        public bool AddPdsFields(ProgrammeTask programmeTask)
        {
            var fields = programmeTask.PdsFields;
            if (fields.IsNullOrEmpty())
                return false;

            var anyNewFields = false;
            // Covers calls made before LinkProgrammeItems has created the dictionary; this one is
            // built with the parameterless constructor rather than NaturalComparer.Instance.
            this.PdsFilterValues ??= new PdsFilterValuesSorted();
            
            foreach (var (fieldName, fieldValue) in fields)
            {
                if (!this.PdsFilterValues.TryGetValue(fieldName, out var valuesForType))
                {
                    valuesForType = new List<string>();
                    this.PdsFilterValues.Add(fieldName, valuesForType);
                    anyNewFields = true;
                }

                // The duplicate check uses List.Contains, which is a linear scan with ordinary
                // string equality, not the comparer used for ordering.
                if (!valuesForType.Contains(fieldValue)) //Do not add duplicates
                {
                    valuesForType.AddSorted(fieldValue, NaturalComparer.Instance);
                    anyNewFields = true;
                }
            }

            return anyNewFields;
        }
    }
}
