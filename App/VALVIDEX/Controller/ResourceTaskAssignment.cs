/*
 * Links a resource to a task with an amount and manages the numbered instances that represent that
 * resource on the task. InternalInstances keeps every instance ever created, including removed
 * ones, so their indices stay reserved; ValidInstances keeps those still in use and is what
 * Instances exposes. The target count is Amount divided by the resource's amount per instance,
 * rounded up. A growth type can scale that count by progress through the task's dates. OnRemoved
 * and OnInstancesChanged let owners react to removal requests and to count changes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TELSANIA.Resources;

namespace VALVIDEX.Controller
{
    /// <summary>
    /// A link from a <see cref="ProgrammeResource"/> to a <see cref="ProgrammeTask"/>, with an alocated amount
    /// </summary>
    public class ResourceTaskAssignment : IDateTimePeriod, IEquatable<ResourceTaskAssignment>, ISelectable, IProxy<ProgrammeResource>
    {
        /// <summary>
        /// Serialised under "GUID". When it is blank, the GUID getter fills it lazily from the task
        /// and resource ids.
        /// </summary>
        [JsonProperty("GUID")]
        private string _guid;

        [JsonIgnore] public readonly ProgrammeTask Task;
        [JsonIgnore] public readonly ProgrammeResource Resource;
        [JsonIgnore] private readonly List<ResourceInstance> InternalInstances = new();
        [JsonIgnore] private readonly List<ResourceInstance> ValidInstances = new();
        [JsonIgnore] public IReadOnlyList<ResourceInstance> Instances => ValidInstances;
        [JsonIgnore] public string GUID
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_guid))
                    _guid = ProgrammeTaskResourceData.GetGUID(Task.UniqueId, Resource.UniqueId);
                return _guid;
            }
        }

        public ResourceGrowthType GrowthType;
        public float Amount { get; set; }
        public string WorkZoneGUID { get; set; }
        public event Action<ResourceTaskAssignment> OnRemoved;
        public event Action<ResourceTaskAssignment> OnInstancesChanged;

        [JsonIgnore] public DateTime StartDateTime => Resource.Dates.GetLatestStart(Task);
        [JsonIgnore] public DateTime FinishDateTime => Resource.Dates.GetEarliestFinish(Task);
        [JsonIgnore] public string SelectableName => Resource?.Name;
        [JsonIgnore] public string SelectableType => "Resource Task Assignment";

        /// <summary>
        /// For serialisation only
        /// </summary>
        private ResourceTaskAssignment()
        {}

        public ResourceTaskAssignment(ProgrammeTask task, ProgrammeResource resource, string guid = null)
        {
            Task = task;
            Resource = resource;
            _guid = guid;
        }

        public ResourceTaskAssignment(ResourceTaskAssignment copy)
        {
            // A null copy leaves every field at its default, including a null Task and Resource.
            if(copy == null)
                return;

            Task = copy.Task;
            Resource = copy.Resource;
            _guid = copy._guid;
            Amount = copy.Amount;
            GrowthType = copy.GrowthType;
            WorkZoneGUID = copy.WorkZoneGUID;
            ResourceInstance.Clone(copy.InternalInstances, InternalInstances);
            ResourceInstance.Clone(copy.ValidInstances, ValidInstances);
        }

        public virtual ResourceTaskAssignment Clone() => new(this);

        /// <summary>
        /// Only raises OnRemoved; it does not detach anything itself.
        /// </summary>
        public void Remove()
        {
            OnRemoved?.Invoke(this);
        }

        public void EnsureCorrectInstanceCount()
        {
            // The count is brought in line by adding at the lowest free index or by dropping the
            // highest-indexed valid instances. OnInstancesChanged fires only when the count
            // actually changed; for example, Amount 5 with 2 per instance targets 3.
            int expectedInstanceCount = CalculateMaxInstanceCount();

            if(ValidInstances.Count == expectedInstanceCount)
                return;

            while(ValidInstances.Count < expectedInstanceCount)
                AddInstance(-1);

            while(ValidInstances.Count > expectedInstanceCount)
                RemoveLastInstance();

            OnInstancesChanged?.Invoke(this);
        }

        private ResourceInstance AddInstance(int index)
        {
            // A negative index means the next free one. Both lists are re-sorted by Index after
            // each add, so the last valid entry always has the highest index, which
            // RemoveLastInstance relies on.
            if (index < 0)
                index = NextFreeIndex();
            var instance = new ResourceInstance(this, index);
            InternalInstances.Add(instance);
            ValidInstances.Add(instance);
            InternalInstances.Sort((a, b) => a.Index.CompareTo(b.Index));
            ValidInstances.Sort((a, b) => a.Index.CompareTo(b.Index));
            return instance;
        }

        /// <returns>The lowest free index that is unused by any instance, even removed ones.</returns>
        public int NextFreeIndex()
        {
            // For example, with instances at 0, 1 and 3, the scan stops at 2.
            int index = 0;
            while (InternalInstances.FindIndex(x => x.Index == index) != -1)
                index++;
            return index;
        }

        private void RemoveLastInstance()
        {
            // The instance is dropped from both lists, so unlike SetInstanceRemoved its index
            // becomes free again.
            var instance = ValidInstances.RemoveAtGet(ValidInstances.Count - 1);
            InternalInstances.Remove(instance);
        }

        public ResourceInstance GetInstance(int index)
        {
            // Searches InternalInstances, so an instance already marked removed is still returned.
            var foundIndex = InternalInstances.FindIndex(x => x.Index == index);
            if (foundIndex != -1)
                return InternalInstances[foundIndex];
            return null;
        }

        public ResourceInstance GetOrCreateInstance(int index)
            => GetInstance(index) ?? AddInstance(index);

        public void SetInstanceRemoved(int index)
        {
            // Creating the instance first lets a removal be recorded for an index not yet in use.
            // The instance stays in InternalInstances, reserving its index, but leaves Instances,
            // so the next EnsureCorrectInstanceCount adds a replacement at a different index.
            var instance = GetOrCreateInstance(index);
            ValidInstances.Remove(instance);
            instance.Remove();
        }

        public int CalculateMaxInstanceCount() 
        {
            float totalAmount = Amount;
            float resourceAmount = Resource.Layout.AmountPerInstance;
            // When AmountPerInstance is 0 or less, the raw amount is rounded up instead; for
            // example, Amount 5 with 2 per instance gives ceil(2.5) = 3, and Amount 2.3 with no
            // per-instance amount gives 3.
            if(resourceAmount > 0)
                totalAmount /= resourceAmount;
            return (int)Math.Ceiling(totalAmount);
        }

        public int CalculateRequiredInstanceCount(long currentTimeTicks)
        {
            int amount = CalculateMaxInstanceCount();
            CalculateResourceGrowth(currentTimeTicks, ref amount);
            return amount;
        }

        private void CalculateResourceGrowth(long currentTimeTicks, ref int amount)
        {
            if (GrowthType == ResourceGrowthType.Constant)
                return;

            var task = Task;

            long startTimeTicks = ((DateTime)task.StartDateTime).Ticks;
            long finishTimeTicks = ((DateTime)task.FinishDateTime).Ticks;
            // Elapsed share of the task's length. Times before the start clamp to 0 and times
            // after the finish clamp to 1.
            float progressRatio = (float)(currentTimeTicks - startTimeTicks) / (finishTimeTicks - startTimeTicks);
            progressRatio = Math.Clamp(progressRatio, 0f, 1f);

            // Both growth types round up. For example, 4 instances at 25% progress give 1 when
            // Growing and 3 when Shrinking. Any other non-Constant type throws.
            switch (GrowthType)
            {
                case ResourceGrowthType.Growing:
                    amount = (int)Math.Ceiling(amount * progressRatio);
                    break;
                case ResourceGrowthType.Shrinking:
                    amount = (int)Math.Ceiling(amount * (1f - progressRatio));
                    break;
                default:
                    throw new ArgumentException("Invalid growth type");
            }
        }

        /// <summary>
        /// Shows the amount against the resource's allocation count, for example "[2/5]" before the
        /// resource name.
        /// </summary>
        public string GetDisplayString()
            => $"[{Amount}/{Resource.Allocation.Count}]{Resource.Name}";

        public override string ToString()
            => $"{nameof(ResourceTaskAssignment)}(Resource={Resource?.Name}, Task={Task?.Name}, {nameof(Instances)}={Instances.Count})";

        public bool Equals(ResourceTaskAssignment other)
        {
            // Compares task, resource, amount, growth type and work zone; the GUID and instances
            // are not compared. Tasks compare by UniqueId through ProgrammeTask.Equals.
            return other == this || other != null 
                && Task.Equals(other.Task) 
                && Resource.Equals(other.Resource)
                && Amount == other.Amount
                && GrowthType == other.GrowthType
                && WorkZoneGUID == other.WorkZoneGUID;
        }

        [JsonIgnore] ProgrammeResource IProxy<ProgrammeResource>.Proxy => Resource;
    }
}
