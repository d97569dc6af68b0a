/*
 * Models one resource on a programme: its identity and grouping strings, lazily created settings
 * objects (dates, allocation, plant, cost, production, fuel, layout), and four task-assignment
 * collections that are left out of JSON. Availability is worked out from TaskAssignments. The
 * amounts for each calendar day are summed, the range queries take the worst day, and the result
 * is subtracted from Allocation.Count. The two UpdateFrom methods fold imported consumable or
 * permanent records into ImportedTaskAssignments, Cost, Production and Group. They then size the
 * allocation from the peak daily TaskAssignments total over the imported span. The OnRemoved and
 * OnAssigned events fire only when Remove or Assigned is called. The nested setting classes each
 * carry copy constructors, member-wise Equals and ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TELSANIA;
using TELSANIA.Constants;
using VALVIDEX.Controller;

namespace TELSANIA.Resources
{
    /// <summary>
    /// Implements ISelectable through SelectableName and SelectableType, and IEquatable through a
    /// deep member-wise Equals.
    /// </summary>
    public class ProgrammeResource : ISelectable, IProgrammeItem, IEquatable<ProgrammeResource>
    {
        #region Properties (En masse)

        /// <summary>
        /// Not serialized, so a deserialized resource has no Programme until a caller sets one.
        /// </summary>
        [JsonIgnore]
        public Programme Programme { get; set; }
        [JsonIgnore]
        public ProgrammeCalendar Calendar { get; set; }
        [JsonIgnore]
        public bool HasTaskAssignments
        {
            // The four assignment collections start non-null, so these Count checks are fine on a
            // freshly built resource.
            get { return TaskAssignments.Count > 0; }
        }
        [JsonIgnore]
        public bool HasImportedTaskAssignments
        {
            get { return ImportedTaskAssignments.Count > 0; }
        }
        [JsonIgnore]
        public bool HasConsumableTaskAssignments
        {
            get { return ConsumableTaskAssignments.Count > 0; }
        }
        [JsonIgnore]
        public bool HasPermanentTaskAssignments
        {
            get { return PermanentTaskAssignments.Count > 0; }
        }

        public int UniqueId { get; set; }
        public string Name { get; set; }
        public string Guid { get; set; }
        public string Group { get; set; }
        public string Discipline { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Each settings property below creates its default on first read, so the getter never
        /// returns null. Assigning null resets the field, and the next read builds a fresh default.
        /// </summary>
        private ResourceDates _dates;
        public ResourceDates Dates
        {
            get { return _dates ?? (_dates = new ResourceDates()); }
            set { _dates = value; }
        }

        private ResourceAllocation _allocation;
        public ResourceAllocation Allocation
        {
            // The lazy default allocation is 1 with unit "units". The parameterless
            // ResourceAllocation constructor would give 0 instead.
            get { return _allocation ?? (_allocation = new ResourceAllocation(1)); }
            set { _allocation = value; }
        }

        private ResourcePlant _plant;
        public ResourcePlant Plant
        {
            get { return _plant ?? (_plant = new ResourcePlant()); }
            set { _plant = value; }
        }

        private ResourceCost _cost;
        public ResourceCost Cost
        {
            get { return _cost ?? (_cost = new ResourceCost()); }
            set { _cost = value; }
        }

        private ResourceProduction _production;
        public ResourceProduction Production
        {
            get { return _production ?? (_production = new ResourceProduction()); }
            set { _production = value; }
        }

        private ResourceFuel _fuel;
        public ResourceFuel Fuel
        {
            get { return _fuel ?? (_fuel = new ResourceFuel()); }
            set { _fuel = value; }
        }

        private ResourceLayout _layout;
        public ResourceLayout Layout
        {
            get { return _layout ?? (_layout = new ResourceLayout()); }
            set { _layout = value; }
        }

        public string DisplayName
        {
            // For Name "Crane" with Allocation.Count 3 this yields "Crane [3]".
            get { return string.Format("{0} [{1}]", Name, Allocation.Count); }
        }
        public string SelectableName
        {
            get { return DisplayName; }
        }
        public string SelectableType
        {
            get { return "Programme Resource"; }
        }
        public bool IsPlant
        {
            // The group tests compare the enum's cached string with Group, ignoring case.
            get { return GroupIs(ProgrammeResourceGroup.Plant.ToStringCached()); }
        }
        public bool IsPeople
        {
            get { return GroupIs(ProgrammeResourceGroup.People.ToStringCached()); }
        }
        public bool IsMaterials
        {
            get { return GroupIs(ProgrammeResourceGroup.Materials.ToStringCached()); }
        }
        private bool GroupIs(string group)
        {
            // Calls Equals on the argument rather than on Group, so a null Group just gives false
            // instead of throwing.
            return group.Equals(Group, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Every availability, bounds and per-task lookup method in this class reads this set.
        /// </summary>
        [JsonIgnore]
        public HashSet<ResourceTaskAssignment> TaskAssignments { get; set; } = new HashSet<ResourceTaskAssignment>();

        /// <summary>
        /// This is the set that both UpdateFrom methods search by task and update.
        /// </summary>
        [JsonIgnore]
        public HashSet<ResourceTaskAssignment> ImportedTaskAssignments { get; set; } = new HashSet<ResourceTaskAssignment>();

        [JsonIgnore]
        public List<ConsumableResourceTaskAssignment> ConsumableTaskAssignments { get; set; } = new List<ConsumableResourceTaskAssignment>();

        [JsonIgnore]
        public List<PermanentResourceTaskAssignment> PermanentTaskAssignments { get; set; } = new List<PermanentResourceTaskAssignment>();

        #endregion

        /// <summary>
        /// Custom uses the stored Start/Finish, Task uses each task's own dates, and Programme uses
        /// the owning programme's dates; see the ResourceDates methods.
        /// </summary>
        public enum ResourceDateMode { Custom, Task, Programme }

        public event Action<ProgrammeResource> OnRemoved;
        public event Action<ProgrammeResource, ResourceTaskAssignment> OnAssigned;
        
        /// <summary>
        /// Only raises OnRemoved. Detaching the resource from tasks or the programme is left to the
        /// subscribers.
        /// </summary>
        public void Remove()
        {
            OnRemoved?.Invoke(this);
        }

        public void Assigned(ResourceTaskAssignment assignment)
        {
            OnAssigned?.Invoke(this, assignment);
        }

        public void GetDateBounds(out DateTime earliestStart, out DateTime latestFinish)
        {
            // The result depends on Dates.Mode; see ResourceDates.GetBounds.
            Dates.GetBounds(TaskAssignments, out earliestStart, out latestFinish);
        }

        public string GetAllocationText(ProgrammeTask task)
        {
            // A task with no assignment shows as 0, so a resource with a count of 4 reads "0/4".
            float allocated = GetAllocationToTask(task), max = Allocation.Count;
            return $"{allocated}/{max}";
        }

        /// <summary>
        /// Builds a text such as "&lt;rate&gt; / 10 m3 / hour" when PerUnitOfMeasure is 10. With
        /// the default per-unit of 1 and unit "units" it gives "&lt;rate&gt; / unit / hour".
        /// </summary>
        public string GetRateText()
        {
            var cost = Cost;
            var allocation = Allocation;

            StringBuilder rateText = new StringBuilder();
            rateText.Append(((double)cost.Rate).ToCurrencyString());
            // PerUnitOfMeasure's getter never returns 0 or less, so this branch is taken only for
            // a real multiplier other than 1.
            if (cost.PerUnitOfMeasure != 0 && cost.PerUnitOfMeasure != 1)
            {
                rateText.Append(" / ").Append(cost.PerUnitOfMeasure).Append(' ').Append(allocation.UnitOfMeasure);
            }
            else
            {
                var uom = allocation.UnitOfMeasure;
                if (!uom.IsNothing())
                {
                    // Make it singular in this context.
                    if (uom == "units") uom = "unit";
                    rateText.Append(" / ").Append(uom);
                }
            }
            // The time suffix is appended only when UnitsOfTime.IsUse rejects the unit and the
            // unit is not empty. A unit that IsUse accepts gets no "/ unit-of-time" suffix.
            if (!UnitsOfTime.IsUse(cost.UnitOfTime) && !cost.UnitOfTime.IsNothing())
            {
                // Makes sure exactly one space separates the previous text from the "/ " that
                // follows.
                if (rateText[rateText.Length - 1] != ' ') rateText.Append(' ');
                rateText.Append("/ ").Append(cost.UnitOfTime);
            }

            return rateText.ToString();
        }

        /// <summary>
        /// Sums the Amount of every TaskAssignment whose start-to-finish span touches the calendar
        /// day from 00:00:00 to 23:59:59. Assignments for excluded tasks are skipped. Example:
        /// amount 2 over Monday to Wednesday plus amount 3 over Wednesday to Friday gives 5 for
        /// Wednesday and 2 for Tuesday.
        /// </summary>
        public void GetAssignment(DateTime day, out float amount, params ProgrammeTask[] excludedTasks)
        {
            amount = 0;
            var dayStart = new DateTime(day.Year, day.Month, day.Day, 0, 0, 0);
            var dayFinish = new DateTime(day.Year, day.Month, day.Day, 23, 59, 59);
            foreach (var assignment in TaskAssignments)
            {
                var isExcluded = false;
                foreach (var excludedTask in excludedTasks)
                    isExcluded |= assignment.Task == excludedTask;
                if (isExcluded) continue;
                // Both bounds are inclusive, so an assignment that finishes at exactly 00:00 still
                // counts for that day.
                if (assignment.FinishDateTime < dayStart || assignment.StartDateTime > dayFinish) continue;
                amount += assignment.Amount;
            }
        }

        /// <summary>
        /// Returns the peak daily total over the inclusive range of days, not their sum. Daily
        /// totals of 2, 5 and 3 give 5. If endDate is before startDate the loop never runs and the
        /// amount is 0.
        /// </summary>
        public void GetAssignment(DateTime startDate, DateTime endDate,
            out float amount, params ProgrammeTask[] excludedTasks)
        {
            amount = 0;
            // The time of day is replaced with noon so that every date from start to end is
            // stepped through exactly once, whatever times the callers pass.
            var start = new DateTime(startDate.Year, startDate.Month, startDate.Day, 12, 0, 0);
            var end = new DateTime(endDate.Year, endDate.Month, endDate.Day, 12, 0, 0);
            for (var step = start; step <= end; step = step.AddDays(1))
            {
                GetAssignment(step, out var daysAmount, excludedTasks);
                if (daysAmount > amount) amount = daysAmount;
            }
        }

        public void GetAvailability(DateTime day, out float amount, params ProgrammeTask[] excludedTasks)
        {
            GetAssignment(day, out var assignedAmount, excludedTasks);
            // This can go negative when the assignments on that day add up to more than
            // Allocation.Count.
            amount = Allocation.Count - assignedAmount;
        }

        /// <summary>
        /// Returns the smallest daily availability in the range. It starts from Allocation.Count,
        /// so an empty or reversed range reports the full count. With a count of 5 and daily
        /// assigned totals of 1 and 4 the result is 1.
        /// </summary>
        public void GetAvailability(DateTime startDate, DateTime endDate,
            out float amount, params ProgrammeTask[] excludedTasks)
        {
            amount = Allocation.Count;
            var start = new DateTime(startDate.Year, startDate.Month, startDate.Day, 12, 0, 0);
            var end = new DateTime(endDate.Year, endDate.Month, endDate.Day, 12, 0, 0);
            for (var step = start; step <= end; step = step.AddDays(1))
            {
                GetAvailability(step, out var daysAmount, excludedTasks);
                if (daysAmount < amount) amount = daysAmount;
            }
        }

        /// <summary>
        /// Unlike the day-by-day overloads, this subtracts every assignment that overlaps the task
        /// according to DoDatesOverlap, even if those assignments never overlap each other. With a
        /// count of 5 and two such assignments of 2, the result is 1.
        /// </summary>
        public float GetAvailability(ProgrammeTask task)
        {
            var availability = Allocation.Count;
            // A count of zero or less short-circuits to 0, so this overload never returns a
            // negative value for an empty allocation. It can still go negative once assignments
            // are subtracted.
            if (availability <= 0) return 0;
            foreach (var assignment in TaskAssignments)
            {
                if (!assignment.DoDatesOverlap(task)) continue;
                availability -= assignment.Amount;
            }
            return availability;
        }

        /// <summary>
        /// Forces the Materials group and sums the consumable quantities per task. It sets or
        /// creates one Constant imported assignment per task, then grows the allocation to the
        /// rounded-up peak.
        /// </summary>
        public void UpdateFromConsumableResourceTaskAssignments()
        {
            Group = ProgrammeResourceGroup.Materials.ToStringCached();

            // Update allocations for each task.
            var taskGroupedAmounts = new Dictionary<ProgrammeTask, float>();
            string unitOfMeasure = null;
            for (var i = 0; i < ConsumableTaskAssignments.Count; i++)
            {
                var assign = ConsumableTaskAssignments[i];
                var cr = assign.ConsumableResource;
                var task = assign.Task;

                // Several consumable records on one task merge into one total; quantities of 4 and
                // 6 on the same task give 10.
                if (taskGroupedAmounts.ContainsKey(task))
                    taskGroupedAmounts[task] += cr.quantity;
                else
                    taskGroupedAmounts[task] = cr.quantity;
                
                // A null measurement becomes an empty string, so the Regex call below does not
                // throw.
                var crUoM = cr.measurement ?? "";
                // Remove plural on names to get accurate unit.
                crUoM = Regex.Replace(crUoM, "s", "");
                // Takes the first option that appears anywhere inside the stripped text, ignoring
                // case, so the order of UnitsOfMeasure.Options decides between overlapping names.
                // No match gives null. Each iteration overwrites the result, so the last record
                // decides the unit.
                unitOfMeasure = Array.Find(UnitsOfMeasure.Options, delegate (string uom)
                { return crUoM.IndexOf(uom, StringComparison.OrdinalIgnoreCase) != -1; });

                var costPerUoM = cr.costPerUnit;
                // Cost is replaced on every record, so the last record's costPerUnit wins, with a
                // per-unit of 1 and time unit "use".
                Cost = new ResourceCost(costPerUoM, 1, "use");
            }
            foreach (var pair in taskGroupedAmounts)
            {
                var task = pair.Key;
                var count = pair.Value;

                ResourceTaskAssignment assignment = null;
                // The existing imported assignment is found by task reference. The first match is
                // updated, and a new one is created only when none exists.
                foreach (var assign in ImportedTaskAssignments)
                {
                    if (assign.Task == task)
                    {
                        assignment = assign;
                        break;
                    }
                }
                if (assignment != null)
                {
                    assignment.Amount = count;
                    continue;
                }
                assignment = new ResourceTaskAssignment(task, this)
                {
                    Amount = count,
                    GrowthType = ResourceGrowthType.Constant
                };
                // The new assignment is registered on both sides, on this resource and on the
                // task, so that each can reach it.
                ImportedTaskAssignments.Add(assignment);
                task.ImportedResourceAssignments.Add(assignment);
            }

            // Get peak allocation.
            DateTime start = DateTime.MaxValue, finish = DateTime.MinValue;
            // Finds the span covered by the imported assignments. With none, start stays at
            // MaxValue and finish at MinValue, the range loop never runs, and the allocation is
            // left unchanged.
            foreach (var assignment in ImportedTaskAssignments)
            {
                if (start >= assignment.StartDateTime)
                    start = assignment.StartDateTime;
                if (finish <= assignment.FinishDateTime)
                    finish = assignment.FinishDateTime;
            }
            // The range comes from ImportedTaskAssignments, but GetAssignment totals
            // TaskAssignments over it.
            GetAssignment(start, finish, out var highestAmount);
            if (highestAmount > 0)
            {
                // A fractional peak rounds up, so 2.3 becomes a count of 3. The count is changed
                // only when the peak is positive, so it is never lowered to 0.
                Allocation.Count = (int)Math.Ceiling(highestAmount);
                Allocation.UnitOfMeasure = unitOfMeasure;
            }
        }

        /// <summary>
        /// Merges permanent records into the resource. Group comes from the record's resourceGroup,
        /// Cost and Production are set when their units are recognised, and the per-task totals go
        /// onto existing imported assignments. Afterwards the allocation is rebuilt from the peak.
        /// </summary>
        public void UpdateFromPermanentResourceTaskAssignments()
        {
            // Update allocations for each task.
            var taskGroupedAmounts = new Dictionary<ProgrammeTask, float>();
            for (var i = 0; i < PermanentTaskAssignments.Count; i++)
            {
                var assign = PermanentTaskAssignments[i];
                var pr = assign.PermanentResource;
                var task = assign.Task;

                // Only exact "Plant" or "Labour" change Group; any other value leaves it as it
                // was. When records disagree, the last one wins.
                if (pr.resourceGroup=="Plant")
                {
                    Group = ProgrammeResourceGroup.Plant.ToStringCached();
                }
                else if (pr.resourceGroup == "Labour")
                {
                    Group = ProgrammeResourceGroup.People.ToStringCached();
                }

                if (taskGroupedAmounts.ContainsKey(task))
                    taskGroupedAmounts[task] += pr.allocNum;
                else
                    taskGroupedAmounts[task] = pr.allocNum;

                var rate = pr.rate;
                // The rate unit must match an option exactly, ignoring case. Otherwise Cost is
                // left untouched for this record.
                var perTime = Array.Find(UnitsOfTime.Options,
                        uot => string.Equals(uot, pr.rateUnit, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(perTime))
                {
                    Cost = new ResourceCost(rate, 1, perTime);
                }

                if (pr.calculatedParameter >= 4) //value to quantity
                {
                    var perCount = pr.workRate;

                    // workRateWorkUnit must be non-null here, since Regex.Replace throws
                    // ArgumentNullException on null input. As in the consumable path, every 's' is
                    // removed.
                    var prUoM = Regex.Replace(pr.workRateWorkUnit, "s", "");
                    // Unlike the consumable path, this is an exact, case-insensitive match rather
                    // than a substring search.
                    var unitOfMeasure = Array.Find(UnitsOfMeasure.Options,
                        uom => string.Equals(uom, prUoM, StringComparison.OrdinalIgnoreCase));

                    var perTimeProduction = Array.Find(UnitsOfTime.Options,
                        uot => string.Equals(uot, pr.workRateTimeUnit,
                            StringComparison.OrdinalIgnoreCase));

                    if (!string.IsNullOrEmpty(unitOfMeasure) && !string.IsNullOrEmpty(perTimeProduction))
                    {
                        var unitSeconds = UnitsOfTime.UnitSeconds[perTimeProduction];
                        // The work rate is multiplied by the number of seconds in the chosen time
                        // unit. If UnitSeconds gives 3600 for "hour", a work rate of 0.5 becomes
                        // 1800 per hour.
                        var scaledWorkRate = perCount * unitSeconds;
                        Production = new ResourceProduction((float)scaledWorkRate, unitOfMeasure, perTimeProduction);
                    }
                }
            }
            // Only tasks that already have an imported assignment get the new total. No assignment
            // is created for the others, unlike the consumable path.
            foreach (var pair in taskGroupedAmounts)
            {
                var task = pair.Key;
                var count = pair.Value;

                ResourceTaskAssignment assignment = null;
                foreach (var assign in ImportedTaskAssignments)
                {
                    if (assign.Task == task)
                    {
                        assignment = assign;
                        break;
                    }
                }
                if (assignment != null)
                {
                    assignment.Amount = count;
                }
            }

            // Get peak allocation.
            DateTime start = DateTime.MaxValue, finish = DateTime.MinValue;
            foreach (var assignment in ImportedTaskAssignments)
            {
                if (start >= assignment.StartDateTime)
                    start = assignment.StartDateTime;
                if (finish <= assignment.FinishDateTime)
                    finish = assignment.FinishDateTime;
            }
            GetAssignment(start, finish, out var highestAmount);
            if (highestAmount > 0)
            {
                // Replaces the whole allocation, so UnitOfMeasure resets to "units" and only the
                // count carries the rounded-up peak.
                Allocation = new ResourceAllocation((int)Math.Ceiling(highestAmount));
            }
        }

        public bool IsInTask(ProgrammeTask task)
        {
            if (HasTaskAssignments)
            {
                // Matches by task equality (==). GetTaskAssignment below matches by UniqueId
                // instead, so the two can disagree for distinct task objects that share an id.
                foreach (var assign in TaskAssignments)
                    if (assign.Task == task) return true;
            }
            return false;
        }

        public ResourceTaskAssignment GetTaskAssignment(ProgrammeTask task)
        {
            if (task != null && HasTaskAssignments)
            {
                foreach (var taskAssignment in TaskAssignments)
                {
                    // Returns the first assignment whose task has the same UniqueId. HashSet order
                    // is unspecified, so it is undefined which one comes back when several match.
                    if (taskAssignment.Task.UniqueId == task.UniqueId)
                    {
                        return taskAssignment;
                    }
                }
            }
            return null;
        }

        public float GetAllocationToTask(ProgrammeTask task)
        {
            var assignment = GetTaskAssignment(task);
            return assignment == null ? 0 : assignment.Amount;
        }

        public string GetCurrentZoneGUIDFromTask(ProgrammeTask task)
        {
            var assignment = GetTaskAssignment(task);
            // Returns null both when the task has no assignment and when the assignment has no
            // zone GUID.
            return assignment == null ? null : assignment.WorkZoneGUID;
        }

        /// <summary>
        /// TaskAssignments are cloned one by one. The other three collections get new containers
        /// that hold the same item objects. Programme and Calendar are shared by reference, the
        /// settings objects are copied through their copy constructors, and event subscribers are
        /// not copied.
        /// </summary>
        public void CopyFrom(ProgrammeResource from)
        {
            if (from == null) return;
            Programme = from.Programme;
            TaskAssignments = from.TaskAssignments.ConvertAllToSet(x => x.Clone());
            ImportedTaskAssignments = new HashSet<ResourceTaskAssignment>(from.ImportedTaskAssignments);
            ConsumableTaskAssignments = new List<ConsumableResourceTaskAssignment>(from.ConsumableTaskAssignments);
            PermanentTaskAssignments = new List<PermanentResourceTaskAssignment>(from.PermanentTaskAssignments);
            Calendar = from.Calendar;
            UniqueId = from.UniqueId;
            Name = from.Name;
            Guid = from.Guid;
            Group = from.Group;
            Discipline = from.Discipline;
            Type = from.Type;
            Dates = new ResourceDates(from.Dates);
            Cost = new ResourceCost(from.Cost);
            Fuel = new ResourceFuel(from.Fuel);
            Plant = new ResourcePlant(from.Plant);
            Production = new ResourceProduction(from.Production);
            Allocation = new ResourceAllocation(from.Allocation);
            Layout = new ResourceLayout(from.Layout);
        }

        /// <summary>
        /// Copies only the catalogue fields. UniqueId, Programme, Calendar, Dates, Allocation,
        /// Layout, PlantId and all assignment collections keep their current values. from.Cost and
        /// from.Fuel are dereferenced by the nested constructors, so they must be non-null.
        /// </summary>
        public void CopyFrom(ResourceData from)
        {
            if (from == null) return;
            Name = from.Name;
            Guid = from.Guid;
            Group = from.Group;
            Discipline = from.Discipline;
            Type = from.Type;
            Cost = new ResourceCost(from.Cost);
            Fuel = new ResourceFuel(from.Fuel);
            Production = new ResourceProduction(from.Capacity);
            // Reading Plant creates a default plant when there is none, so only MakeModel changes
            // here and PlantId is kept.
            Plant.MakeModel = from.ModelMake;
        }

        public void CopyFrom(ResourceData resourceData, ProgrammeResource programmeResource)
        {
            // An existing programme resource takes precedence over the catalogue data.
            if (programmeResource != null)
                CopyFrom(programmeResource);
            else
                CopyFrom(resourceData);
        }

        public bool Equals(ProgrammeResource other)
        {
            // Reading Dates, Cost and the other settings properties on both sides creates their
            // defaults, so a never-set field compares equal to a freshly defaulted one. Programme
            // and Calendar must be the same instances, not just equal.
            return ReferenceEquals(other, this)
                || other != null
                    && UniqueId == other.UniqueId
                    && Name == other.Name
                    && Guid == other.Guid
                    && Group == other.Group
                    && Discipline == other.Discipline
                    && Type == other.Type
                    && ReferenceEquals(Programme, other.Programme)
                    && ReferenceEquals(Calendar, other.Calendar)
                    && Dates.Equals(other.Dates)
                    && Cost.Equals(other.Cost)
                    && Fuel.Equals(other.Fuel)
                    && Plant.Equals(other.Plant)
                    && Production.Equals(other.Production)
                    && Allocation.Equals(other.Allocation)
                    && Layout.Equals(other.Layout)
                    && TaskAssignments.ContentsAreEqual(other.TaskAssignments)
                    && ImportedTaskAssignments.ContentsAreEqual(other.ImportedTaskAssignments)
                    && ConsumableTaskAssignments.ContentsAreEqual(other.ConsumableTaskAssignments)
                    && PermanentTaskAssignments.ContentsAreEqual(other.PermanentTaskAssignments);
        }

        public override string ToString()
        {
            return $"{nameof(ProgrammeResource)}({Name} {UniqueId})";
        }

        /// <summary>
        /// The string options offered for layout selection, separate from the ResourceLayoutType
        /// enum.
        /// </summary>
        public static readonly string[] ResourceLayoutTypeOptions = new[]
        {
            "Point", "Random", "Gridded"
        };

        public class ResourceAllocation : IEquatable<ResourceAllocation>
        {
            /// <summary>
            /// Float, so counts can be fractional even though both UpdateFrom methods store
            /// rounded-up whole numbers.
            /// </summary>
            public float Count;
            public string UnitOfMeasure = "units";

            public ResourceAllocation()
            {

            }

            public ResourceAllocation(float count)
            {
                Count = count;
            }

            public ResourceAllocation(float count, string unitOfMeasure)
                : this(count)
            {
                UnitOfMeasure = unitOfMeasure;
            }

            public ResourceAllocation(ResourceAllocation copyFrom)
            {
                if (copyFrom == null) return;
                Count = copyFrom.Count;
                UnitOfMeasure = copyFrom.UnitOfMeasure;
            }

            public bool Equals(ResourceAllocation other)
            {
                // other must be non-null, since its fields are read directly.
                return Count == other.Count
                    && UnitOfMeasure == other.UnitOfMeasure;
            }

            public override string ToString()
            {
                return "ResourceAllocation(" +
                    $"{nameof(Count)}={Count}, " +
                    $"UnitOfMeasure={UnitOfMeasure})";
            }
        }

        public class ResourceCost : IEquatable<ResourceCost>
        {
            public float Rate;
            public float SellRate;
            public float DayRate;
            private float _perUnitOfMeasure;
            public float PerUnitOfMeasure
            {
                // Values of 0 or less are stored and returned as 1, so PerUnitOfMeasure is always
                // positive and GetAllocationPerUoM never divides by zero.
                get { return _perUnitOfMeasure > 0 ? _perUnitOfMeasure : 1; }
                set { _perUnitOfMeasure = value > 0 ? value : 1; }
            }
            /// <summary>
            /// An allocation of 10 with PerUnitOfMeasure 5 counts as 2 billable units.
            /// </summary>
            public float GetAllocationPerUoM(float allocation) { return allocation / PerUnitOfMeasure; }
            public string UnitOfTime = "hour";

            public ResourceCost()
            {

            }

            public ResourceCost(float rate)
            {
                Rate = rate;
            }

            public ResourceCost(float rate, float perUnitOfMeasure, string unitOfTime)
                : this(rate)
            {
                PerUnitOfMeasure = perUnitOfMeasure;
                UnitOfTime = unitOfTime;
            }

            /// <summary>
            /// SellRate and DayRate stay 0 because the source cost record supplies only rate,
            /// per-unit and time unit.
            /// </summary>
            public ResourceCost(ResourceData.ResourceCost cost)
                : this(cost.Rate, cost.PerUoM, cost.UoT)
            {

            }

            public ResourceCost(ResourceCost copyFrom)
            {
                if (copyFrom == null) return;
                Rate = copyFrom.Rate;
                SellRate = copyFrom.SellRate;
                DayRate = copyFrom.DayRate;
                PerUnitOfMeasure = copyFrom.PerUnitOfMeasure;
                UnitOfTime = copyFrom.UnitOfTime;
            }

            /// <summary>
            /// Returns 0 when the unit of time is null or not found in UnitsOfTime.UnitSeconds
            /// after lowercasing. Example: allocation 2, per-unit 1, rate 40 and 7200 s, with 3600
            /// s per "hour", gives 2 × 40 × 7200 / 3600 = 160.
            /// </summary>
            public double GetDurationCost(float allocation, double durationSeconds)
            {
                if (UnitOfTime == null) return 0;
                var unit = UnitOfTime.ToLower();
                if (!UnitsOfTime.UnitSeconds.TryGetValue(unit, out double timeUnit)) return 0;
                // Cost per time.
                return GetAllocationPerUoM(allocation) * Rate * durationSeconds / timeUnit;
            }

            /// <summary>
            /// A flat charge independent of duration, and 0 unless UnitsOfTime.IsUse accepts the
            /// unit of time.
            /// </summary>
            public double GetUsageCost(float allocation)
            {
                if (!UnitsOfTime.IsUse(UnitOfTime)) return 0;
                return GetAllocationPerUoM(allocation) * Rate;
            }

            /// <summary>
            /// Spreads the usage cost over its usage duration. An allocation of 1 and rate 300 with
            /// durationSeconds 3600 out of usageDurationSeconds 10800 gives 100. Double division by
            /// a zero usage duration yields infinity or NaN instead of throwing.
            /// </summary>
            public double GetUsageCostPortion(float allocation, double durationSeconds, double usageDurationSeconds)
            {
                if (!UnitsOfTime.IsUse(UnitOfTime)) return 0;
                // Cost per time.
                return GetAllocationPerUoM(allocation) * Rate * durationSeconds / usageDurationSeconds;
            }

            public bool Equals(ResourceCost other)
            {
                return Rate == other.Rate
                    && SellRate == other.SellRate
                    && DayRate == other.DayRate
                    && PerUnitOfMeasure == other.PerUnitOfMeasure
                    && UnitOfTime == other.UnitOfTime;
            }

            public override string ToString()
            {
                return "ResourceCost(" +
                    $"{nameof(Rate)}={Rate}, " +
                    $"{nameof(SellRate)}={SellRate}, " +
                    $"{nameof(DayRate)}={DayRate}, " +
                    $"{nameof(PerUnitOfMeasure)}={PerUnitOfMeasure}, " +
                    $"UnitOfTime={UnitOfTime})";
            }
        }

        public class ResourceDates : IEquatable<ResourceDates>
        {
            public ResourceDateMode Mode { get; set; }
            public bool Persist { get; set; }
            /// <summary>
            /// Start and Finish are wrappers that are assigned from and read as DateTime. A null
            /// means no custom date has been set.
            /// </summary>
            public WrappedDateTime Start { get; set; }
            public WrappedDateTime Finish { get; set; }

            public ResourceDates()
            {

            }

            public ResourceDates(WrappedDateTime start, WrappedDateTime finish, ResourceDateMode mode = ResourceDateMode.Custom)
            {
                Mode = mode;
                Start = start;
                Finish = finish;
            }

            public ResourceDates(ResourceDates copyFrom)
            {
                if (copyFrom == null) return;
                Mode = copyFrom.Mode;
                Persist = copyFrom.Persist;
                Start = copyFrom.Start;
                Finish = copyFrom.Finish;
            }

            public void SetDefaults(DateTime start, DateTime finish)
            {
                // Fills only missing dates, so dates that are already set are kept.
                if (Start == null) Start = start;
                if (Finish == null) Finish = finish;
            }

            public void GetBounds(HashSet<ResourceTaskAssignment> assignments, out DateTime earliestStart, out DateTime latestFinish)
            {
                switch (Mode)
                {
                    case ResourceDateMode.Custom:
                        earliestStart = Start;
                        latestFinish = Finish;
                        break;
                    case ResourceDateMode.Task:
                        // Task mode takes the earliest task start and latest task finish among the
                        // assignments, using the tasks' dates, not the assignments' own dates. An
                        // empty set leaves the inverted MaxValue and MinValue pair.
                        earliestStart = DateTime.MaxValue;
                        latestFinish = DateTime.MinValue;
                        foreach (var assign in assignments)
                        {
                            var thisStart = assign.Task.StartDateTime;
                            var thisFinish = assign.Task.FinishDateTime;
                            if (earliestStart > thisStart)
                                earliestStart = thisStart;
                            if (latestFinish < thisFinish)
                                latestFinish = thisFinish;
                        }
                        break;
                    case ResourceDateMode.Programme:
                        // Uses the programme of the first assignment whose resource has one. When
                        // none does, it falls back to the stored Start and Finish.
                        foreach (var assign in assignments)
                        {
                            if (assign.Resource != null && assign.Resource.Programme != null)
                            {
                                earliestStart = assign.Resource.Programme.StartDateTime;
                                latestFinish = assign.Resource.Programme.FinishDateTime;
                                return;
                            }
                        }
                        earliestStart = Start;
                        latestFinish = Finish;
                        break;
                    default:
                        // Any enum value outside the three modes throws.
                        throw Unhandled.GetUnhandledException(Mode);
                }
            }

            public DateTime GetStart(ProgrammeTask task)
            {
                switch (Mode)
                {
                    case ResourceDateMode.Custom:
                        return Start;
                    case ResourceDateMode.Task:
                        return task.StartDateTime;
                    case ResourceDateMode.Programme:
                        // Programme mode needs task.Programme to be set; it is dereferenced
                        // directly.
                        return task.Programme.StartDateTime;
                    default:
                        throw Unhandled.GetUnhandledException(Mode);
                }
            }

            public DateTime GetLatestStart(ProgrammeTask task)
            {
                // Combines the mode's start with the task's own start through the Max extension.
                return GetStart(task).Max(task.StartDateTime);
            }

            public DateTime GetFinish(ProgrammeTask task)
            {
                switch (Mode)
                {
                    case ResourceDateMode.Custom:
                        return Finish;
                    case ResourceDateMode.Task:
                        return task.FinishDateTime;
                    case ResourceDateMode.Programme:
                        return task.Programme.FinishDateTime;
                    default:
                        throw Unhandled.GetUnhandledException(Mode);
                }
            }

            public DateTime GetEarliestFinish(ProgrammeTask task)
            {
                // Combines the mode's finish with the task's own finish through the Min extension.
                return GetFinish(task).Min(task.FinishDateTime);
            }

            public bool Equals(ResourceDates other)
            {
                // The dates are compared by wrapped value with null-safe access, so two unset
                // dates are equal. other itself must be non-null.
                return Mode == other.Mode
                    && Persist == other.Persist
                    && Start?.Value == other.Start?.Value
                    && Finish?.Value == other.Finish?.Value;
            }

            public override string ToString()
            {
                return "ResourceDates(" +
                    $"{nameof(Mode)}={Mode}, " +
                    $"{nameof(Persist)}={Persist}, " +
                    $"{nameof(Start)}={Start}, " +
                    $"{nameof(Finish)}={Finish})";
            }
        }

        public class ResourceFuel : IEquatable<ResourceFuel>
        {
            /// <summary>
            /// New fuel settings default to "Petrol" at a rate of 0 per "hour".
            /// </summary>
            public string FuelType = "Petrol";
            public float Rate;
            public string UnitOfTime = "hour";

            public ResourceFuel()
            {

            }

            public ResourceFuel(string fuelType, float rate)
            {
                FuelType = fuelType;
                Rate = rate;
            }

            public ResourceFuel(string fuelType, float rate, string unitOfTime)
                : this(fuelType, rate)
            {
                UnitOfTime = unitOfTime;
            }

            public ResourceFuel(ResourceData.ResourceFuel fuel)
                : this(fuel.FuelType, fuel.Rate, fuel.UoT)
            {

            }

            public ResourceFuel(ResourceFuel copyFrom)
            {
                if (copyFrom == null) return;
                FuelType = copyFrom.FuelType;
                Rate = copyFrom.Rate;
                UnitOfTime = copyFrom.UnitOfTime;
            }

            public bool Equals(ResourceFuel other)
            {
                return FuelType == other.FuelType
                    && Rate == other.Rate
                    && UnitOfTime == other.UnitOfTime;
            }

            public override string ToString()
            {
                return "ResourceFuel(" +
                    $"FuelType={FuelType}, " +
                    $"{nameof(Rate)}={Rate}, " +
                    $"UnitOfTime={UnitOfTime})";
            }
        }

        public enum ResourceLayoutType { Point, Random, Gridded, Traverse }

        public class ResourceLayout : IEquatable<ResourceLayout>
        {
            public float PaddingX;
            public float PaddingZ;
            private float _amountPerInstance;
            public float AmountPerInstance
            {
                // Like PerUnitOfMeasure, values of 0 or less become 1, so each placed instance
                // always stands for a positive amount.
                get { return _amountPerInstance > 0 ? _amountPerInstance : 1; }
                set { _amountPerInstance = value > 0 ? value : 1; }
            }

            /// <summary>
            /// Defaults to Point, the enum's first value.
            /// </summary>
            public ResourceLayoutType LayoutType;

            public ResourceLayout()
            {

            }

            public ResourceLayout(ResourceLayoutType layoutType)
            {
                LayoutType = layoutType;
            }

            public ResourceLayout(float paddingX, float paddingZ, float amountPerInstance, ResourceLayoutType layoutType)
            {
                PaddingX = paddingX;
                PaddingZ = paddingZ;
                AmountPerInstance = amountPerInstance;
                LayoutType = layoutType;
            }

            public ResourceLayout(ResourceLayout copyFrom)
            {
                if (copyFrom == null) return;
                PaddingX = copyFrom.PaddingX;
                PaddingZ = copyFrom.PaddingZ;
                AmountPerInstance = copyFrom.AmountPerInstance;
                LayoutType = copyFrom.LayoutType;
            }

            public bool Equals(ResourceLayout other)
            {
                return PaddingX == other.PaddingX
                    && PaddingZ == other.PaddingZ
                    && AmountPerInstance == other.AmountPerInstance
                    && LayoutType == other.LayoutType;
            }

            public override string ToString()
            {
                return "ResourceLayout(" +
                    $"{nameof(PaddingX)}={PaddingX}, " +
                    $"{nameof(PaddingZ)}={PaddingZ}, " +
                    $"{nameof(AmountPerInstance)}={AmountPerInstance}, " +
                    $"{nameof(LayoutType)}={LayoutType})";
            }
        }

        public class ResourcePlant : IEquatable<ResourcePlant>
        {
            public int PlantId;
            public string MakeModel;

            public ResourcePlant()
            {

            }

            public ResourcePlant(int plantId, string makeModel)
            {
                PlantId = plantId;
                MakeModel = makeModel;
            }

            /// <summary>
            /// Only MakeModel is taken from the data; PlantId stays 0.
            /// </summary>
            public ResourcePlant(ResourceData data)
            {
                MakeModel = data.ModelMake;
            }

            public ResourcePlant(ResourcePlant copyFrom)
            {
                if (copyFrom == null) return;
                PlantId = copyFrom.PlantId;
                MakeModel = copyFrom.MakeModel;
            }

            public bool Equals(ResourcePlant other)
            {
                return PlantId == other.PlantId && MakeModel == other.MakeModel;
            }

            public override string ToString()
            {
                return "ResourcePlant(" +
                    $"{nameof(PlantId)}={PlantId}, " +
                    $"MakeModel={MakeModel})";
            }
        }

        public class ResourceProduction : IEquatable<ResourceProduction>
        {
            public float Rate;
            public string UnitOfMeasure = "units";
            public string UnitOfTime = "hour";

            public ResourceProduction()
            {

            }

            public ResourceProduction(float rate, string unitOfMeasure, string unitOfTime)
            {
                Rate = rate;
                UnitOfMeasure = unitOfMeasure;
                UnitOfTime = unitOfTime;
            }

            public ResourceProduction(ResourceProduction copyFrom)
            {
                if (copyFrom == null) return;
                Rate = copyFrom.Rate;
                UnitOfMeasure = copyFrom.UnitOfMeasure;
                UnitOfTime = copyFrom.UnitOfTime;
            }

            /// <summary>
            /// Takes the rate and unit of measure from the capacity record. UnitOfTime keeps its
            /// "hour" default because the capacity supplies none.
            /// </summary>
            public ResourceProduction(ResourceData.ResourceCapacity capacity)
            {
                Rate = capacity.Count;
                UnitOfMeasure = capacity.UoM;
            }

            public bool Equals(ResourceProduction other)
            {
                return Rate == other.Rate
                    && UnitOfMeasure == other.UnitOfMeasure
                    && UnitOfTime == other.UnitOfTime;
            }

            public override string ToString()
            {
                return "ResourceProduction(" +
                    $"{nameof(Rate)}={Rate}, " +
                    $"UnitOfMeasure={UnitOfMeasure}, " +
                    $"UnitOfTime={UnitOfTime})";
            }
        }
    }
}
