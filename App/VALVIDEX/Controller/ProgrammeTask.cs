/*
 * A task node in a programme tree. It holds parent, child, predecessor and successor links, a
 * calendar, budget records, resource assignments and BIM links, and it derives cost and labour
 * figures from them. Work seconds come from the calendar over the task's start and finish, so the
 * cost and hour methods that need them return 0 when no calendar is set. With includeSubTasks set,
 * those methods recurse through ChildTasks. JsonIgnore keeps links, lists and assignments out of
 * JSON, while ids, names, dates, PDS fields and the manual and search-set BIM links are written.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TELSANIA;
using TELSANIA.Resources;

namespace VALVIDEX.Controller
{
    /// <summary>
    /// A duration-based, ordered activity for a construction/manufacturing process; composed of subtasks;  used for simulations/grouping/etc.
    /// </summary>
    public class ProgrammeTask : IProgrammeTask, IProgrammeItem, IDateTimePeriod, ISelectable
    {
        /// <summary>
        /// Multiplying seconds by this gives hours; for example, 7200 seconds becomes 2 hours.
        /// </summary>
        private const double SecondsToHours = 1d / 3600d;

        [JsonIgnore] public Programme Programme { get; set; }
        [JsonIgnore] public ProgrammeTask ParentTask { get; set; }
        [JsonIgnore] public ProgrammeCalendar Calendar { get; set; }
        [JsonIgnore] public ProjectWorkPackData WorkPack { get; set; }
        [JsonIgnore] public bool IsLocked { get; set; }

        [JsonIgnore] public List<ProgrammeTask> ChildTasks { get; } = new List<ProgrammeTask>();
        [JsonIgnore] public List<ProgrammeTask> Predecessors { get; } = new List<ProgrammeTask>();
        [JsonIgnore] public List<ProgrammeTask> Sucessors { get; } = new List<ProgrammeTask>();
        [JsonIgnore] public List<ProgrammeDatabase.CostCentre> CostCentres { get; } = new List<ProgrammeDatabase.CostCentre>();
        [JsonIgnore] public List<ProgrammeDatabase.ConsumableResource> ConsumableResources { get; } = new List<ProgrammeDatabase.ConsumableResource>();
        [JsonIgnore] public List<ProgrammeDatabase.PermanentResource> PermanentResources { get; } = new List<ProgrammeDatabase.PermanentResource>();

        [JsonIgnore] public HashSet<ResourceTaskAssignment> ResourceAssignments { get; } = new ();
        [JsonIgnore] public HashSet<ResourceTaskAssignment> ImportedResourceAssignments { get; } = new ();
        [JsonIgnore] public List<ConsumableResourceTaskAssignment> ConsumableResourceAssignments { get; } = new List<ConsumableResourceTaskAssignment>();
        [JsonIgnore] public List<PermanentResourceTaskAssignment> PermanentResourceAssignments { get; } = new List<PermanentResourceTaskAssignment>();

        public int UniqueId { get; set; }
        public string UniqueTaskId { get; set; }
        public string Name { get; set; }
        public string DurationText { get; set; }

        /// <summary>
        /// Not serialised. It is kept in step with BimLinks through the IfcLinks setter.
        /// </summary>
        private TaskIfcBimLinks _ifcLinks = null;
		public TaskManualBimLinks ManualBimLinks { get; set; }
		public TaskSearchSetBimLinks SearchSetBimLinks { get; set; }
        [JsonIgnore] public List<TaskBimLinks> BimLinks { get; } = new();// this list is NOT saved

        public Dictionary<string, string> PdsFields { get; set; }
        public bool IsCreated { get; set; }
        public WrappedDateTime StartDateTime { get; set; }
        public WrappedDateTime FinishDateTime { get; set; }

        /// <summary>
        /// The explicit interface members convert the wrapped dates to DateTime for IDateTimePeriod
        /// users such as StartDateComparer.
        /// </summary>
        DateTime IDateTimePeriod.StartDateTime => (DateTime)StartDateTime;
        DateTime IDateTimePeriod.FinishDateTime => (DateTime)FinishDateTime;

        [JsonIgnore] public TaskIfcBimLinks IfcLinks
        {
            get => _ifcLinks;
            set
            {
                // The old value is removed before the new one is stored, so assigning replaces the
                // list entry instead of adding a second one, and assigning null simply removes it.
                if (_ifcLinks != null)
                    BimLinks.Remove(_ifcLinks);

                _ifcLinks = value;

                if (_ifcLinks != null)
                    BimLinks.Add(_ifcLinks);
            }
        }
        [JsonIgnore] public bool IsRootTask => ParentTask == null;
        [JsonIgnore] public bool HasDuration { get; set; }
        [JsonIgnore] public bool IsImportedWBSNode { get; set; }
        [JsonIgnore] public bool IsImportedLeafTask { get; set; }
        [JsonIgnore] public bool IsImportedEditableTask => HasDuration;
        [JsonIgnore] public bool IsImportedEditableLeafTask => HasDuration && IsImportedLeafTask;
        /// <summary>
        /// Every task in a programme marked Created counts as created. Programme must be set, or
        /// reading this throws.
        /// </summary>
        [JsonIgnore] public bool IsCreatedByLorsaniaBuilder => IsCreated || Programme.Created;
        [JsonIgnore] public bool IsSelectableTask => IsImportedEditableTask || IsCreatedByLorsaniaBuilder;
        [JsonIgnore] public bool IsSelectableLeafTask => IsImportedEditableLeafTask || IsCreatedByLorsaniaBuilder;
        [JsonIgnore] public bool HasResourceAssignments => ResourceAssignments.Count > 0;
        [JsonIgnore] public bool HasImportedResourceAssignments => ImportedResourceAssignments.Count > 0;
        [JsonIgnore] public bool HasIfcLinks => IfcLinks != null;
        [JsonIgnore] public bool HasManualBimLinks => ManualBimLinks != null;
        [JsonIgnore] public bool HasSearchSetBimLinks => SearchSetBimLinks != null;
        [JsonIgnore] public bool HasBimLinks => !BimLinks.IsNullOrEmpty();
        /// <summary>
        /// Joins the programme id and task id; for example, programme 3 and task 42 give "3.42".
        /// </summary>
        [JsonIgnore] public string GUID => $"{Programme.UniqueId}.{UniqueId}";

        [JsonIgnore] VBColor32 IProgrammeTask.Colour { get; set; }
        [JsonIgnore] public ProgrammeTask RootTask
        {
            get
            {
                // Follows ParentTask upward and returns this task itself when it has no parent.
                ProgrammeTask task = this;
                while(task.ParentTask != null)
                    task = task.ParentTask;
                return task;
            }
        }

        public ProgrammeTask()
        {}

        public string SelectableName => Name;
        public string SelectableType => IsCreated ? "Created Task" : "Imported Task";

        public ResourceTaskAssignment GetResourceAssignment(ProgrammeResource resource)
        {
            // Matches resources by UniqueId rather than by reference and returns the first match,
            // or null.
            if(HasResourceAssignments)
                foreach(var assignment in ResourceAssignments)
                    if(assignment.Resource.UniqueId == resource.UniqueId)
                        return assignment;
            return null;
        }

        public bool TryGetTotalWorkSecondsForPeriod(out double totalWorkSeconds)
        {
            totalWorkSeconds = 0;
            // Without a calendar there is no work-time measure, so callers treat false as zero.
            if(Calendar == null)
                return false;

            totalWorkSeconds = Calendar.GetTotalWorkSecondsForPeriod((DateTime)StartDateTime, (DateTime)FinishDateTime);
            return true;
        }

        public double GetTotalCosts(bool includeSubTasks)
        {
            // A task with no calendar returns 0 at once, so its children are not visited even when
            // includeSubTasks is true.
            if(!TryGetTotalWorkSecondsForPeriod(out double totalWorkSeconds))
                return 0.0;

            double cost = 0.0;
            // Each assignment adds a usage cost for its amount and a duration cost for that amount
            // over this task's work seconds.
            foreach(var assignment in ResourceAssignments)
            {
                var resourceCost = assignment.Resource.Cost;
                float amount = assignment.Amount;

                cost += resourceCost.GetUsageCost(amount);
                cost += resourceCost.GetDurationCost(amount, totalWorkSeconds);
            }

            if(includeSubTasks)
                foreach(var task in ChildTasks)
                    cost += task.GetTotalCosts(includeSubTasks);

            return cost;
        }

        public double GetTotalLabourHours(bool includeSubTasks)
        {
            if(!TryGetTotalWorkSecondsForPeriod(out double totalWorkSeconds))
                return 0.0;

            double hours = 0.0;
            // Only people resources count. Hours are the amount times the work seconds divided by
            // 3600; for example, 2 people over 28800 seconds give 16 hours.
            foreach(var assignment in ResourceAssignments)
                if(assignment.Resource.IsPeople)
                    hours += assignment.Amount * totalWorkSeconds * SecondsToHours;

            if(includeSubTasks)
                foreach(var task in ChildTasks)
                    hours += task.GetTotalLabourHours(includeSubTasks);

            return hours;
        }

        /// <summary>
        /// Sums allocated values instead of computing them from duration. Cost centres count only
        /// when allocated by cost, every consumable counts, and permanent resources count only when
        /// time-rated. It neither needs a calendar nor recurses into children.
        /// </summary>
        public double GetBudgetedCosts()
        {
            double costs = 0;
            for(int i = 0; CostCentres != null && i < CostCentres.Count; i++)
            {
                var cc = CostCentres[i];
                if(cc.allocType == ProgrammeDatabase.AllocType.Cost)
                    costs += cc.allocValue;
            }
            for(int i = 0; ConsumableResources != null && i < ConsumableResources.Count; i++)
            {
                var cr = ConsumableResources[i];
                costs += cr.allocValue;
            }
            for(int i = 0; PermanentResources != null && i < PermanentResources.Count; i++)
            {
                var pr = PermanentResources[i];
                if(pr.rateType == ProgrammeDatabase.PermanentResource.RateType.Time)
                    costs += pr.allocValue;
            }

            return costs;
        }

        public double GetBudgetedLabourHours()
        {
            if(!TryGetTotalWorkSecondsForPeriod(out double totalWorkSeconds))
                return 0.0;

            double hours = 0.0;

            // Unlike GetTotalLabourHours, this reads ImportedResourceAssignments and matches the
            // People group by its name string instead of IsPeople.
            string workGroup = ProgrammeResourceGroup.People.ToStringCached();
            foreach(var assignment in ImportedResourceAssignments)
                if(assignment.Resource.Group == workGroup)
                    hours += assignment.Amount * totalWorkSeconds * SecondsToHours;

            return hours;
        }

        public bool TryGetPdsFields(out Dictionary<string, string> pdsFields)
        {
            pdsFields = PdsFields;

            //If it is a created task, use its parent's pds fields.
            if(pdsFields == null && IsCreated && ParentTask != null)
                pdsFields = ParentTask.PdsFields;

            // The fallback goes only one level up, so if the parent also has no fields the result
            // is false.
            return pdsFields != null;
        }

        public override string ToString()
            => $"{GetType().Name}(Name='{Name}', {nameof(UniqueId)}={UniqueId})";

        /// <summary>
        /// Compares by UniqueId. This is an overload, not an override of object.Equals, so code
        /// using object equality still compares references.
        /// </summary>
        public bool Equals(ProgrammeTask other)
            => other == this || other != null && UniqueId == other.UniqueId;
    }
}
