/*
 * Defines the keyframe editor as a hub of events and observable values. Apply, ApplyTo, Revert and
 * Delete only raise events, so the work is done by whatever subscribes. Target holds what is being
 * edited: a TargetInfo that snapshots each object's keyframe state at a date. Any change of Target
 * resets KeyframeModificationCount to zero, and IsKeyframeModified reads that count.
 */
using Deets;
using System;
using System.Collections.Generic;
using TELSANIA.Resources;
using static ITransformer;

public interface IResourceKeyframeEditor
{
	event Action OnApply;
	event Action<IResourceKeyframeTargetInfo> OnApplyTo;
	event Action OnRevert;
	event Func<bool> OnDelete;

	EventfulValue<bool> IsResourceSelected { get; }
	EventfulValue<bool> HasExistingKeyframe { get; }
	EventfulValue<int> KeyframeModificationCount { get; }
	EventfulValue<IResourceKeyframeTargetInfo> Target { get; }

	/// <summary>
	/// Any non-zero count, negative included, counts as modified.
	/// </summary>
	bool IsKeyframeModified => KeyframeModificationCount.Value != 0;

	string ApplyLabel
	{
		get
		{
			if (!HasExistingKeyframe.Value)
			{
				return "Create Keyframe";
			}
			else
			{
				return "Update Keyframe";
			}
		}
	}

	void Apply();
	void ApplyTo(IResourceKeyframeTargetInfo target);
	void Revert();
	void Delete();
	bool TryDelete();

	public bool TryGetTarget(out IResourceKeyframeTargetInfo target)
	{
		target = Target.Value;
		return target != null;
	}

	public bool HasUnappliedChanges(VALVIDEX.Controller.ResourceTaskAssignment assignment)
	{
		if (IsKeyframeModified)
		{
			// True only when the unapplied edits belong to this assignment; a null Target matches
			// only a null assignment.
			return Target.Value?.ResourceAssignment == assignment;
		}
		else
		{
			return false;
		}
	}
}

public interface IResourceKeyframeTargetInfo
{
	List<ResourceKeyFrameObjectInfo> SelectedObjects { get; }
	List<ResourceKeyFrameObjectInfo> AllObjects { get; }
	DateTime DateTime { get; }
	VALVIDEX.Controller.ResourceTaskAssignment ResourceAssignment { get; }
	ResourceData ResourceData { get; }

	/// <summary>
	/// Returns the objects of the selected entries only, in SelectedObjects order.
	/// </summary>
	public List<IDistributableObject> GetDistributableObjects()
	{
		var distributableObjects = new List<IDistributableObject>();

		foreach (var target in SelectedObjects)
		{
			distributableObjects.Add(target.Object);
		}

		return distributableObjects;
	}
}

public class ResourceKeyframeEditor : IResourceKeyframeEditor
{
	/// <summary>
	/// Empty default handlers let these events be raised without a null check. OnDelete has none,
	/// so TryDelete returns false when nothing subscribes, and with several subscribers its result
	/// comes from the last one called.
	/// </summary>
	public event Action OnApply = () => { };
	public event Action<IResourceKeyframeTargetInfo> OnApplyTo = _ => { };
	public event Action OnRevert = () => { };
	public event Func<bool> OnDelete;

	public EventfulValue<bool> IsResourceSelected { get; } = new EventfulValue<bool>();
	public EventfulValue<bool> HasExistingKeyframe { get; } = new EventfulValue<bool>();
	public EventfulValue<int> KeyframeModificationCount { get; } = new EventfulValue<int>();
	public EventfulValue<IResourceKeyframeTargetInfo> Target { get; } = new EventfulValue<IResourceKeyframeTargetInfo>();
    #region Public Methods

    public ResourceKeyframeEditor()
    {
        // A new target discards any count of unapplied changes.
        Target.OnValueChanged += () => KeyframeModificationCount.Value = 0;
    }

    public void Apply() => OnApply();
	public void ApplyTo(IResourceKeyframeTargetInfo target) => OnApplyTo(target);
	public void Revert() => OnRevert();

	public void Delete() => TryDelete();
	public bool TryDelete() => OnDelete != null && OnDelete();

	#endregion

	public struct TargetInfo : IResourceKeyframeTargetInfo, IEquatable<IResourceKeyframeTargetInfo>
	{
		public DateTime DateTime { get; private set; }
		public List<ResourceKeyFrameObjectInfo> SelectedObjects { get; private set; }
		public List<ResourceKeyFrameObjectInfo> AllObjects { get; private set; }
		public VALVIDEX.Controller.ResourceTaskAssignment ResourceAssignment { get; private set; }
		public ResourceData ResourceData { get; private set; }

		/// <summary>
		/// Builds one info per object in allObjects, read at dateTime as given. SelectedObjects
		/// reuses the same instances for objects also in selectedObjects, in allObjects order, so a
		/// selected object missing from allObjects is dropped.
		/// </summary>
		public TargetInfo(DateTime dateTime, List<IDistributableObject> selectedObjects, List<IDistributableObject> allObjects, VALVIDEX.Controller.ResourceTaskAssignment resourceAssignment, ResourceData resourceData)
		{
			DateTime = dateTime;
			ResourceAssignment = resourceAssignment;
			ResourceData = resourceData;

			SelectedObjects = new List<ResourceKeyFrameObjectInfo>(selectedObjects.Count);
			AllObjects = new List<ResourceKeyFrameObjectInfo>(allObjects.Count);


			foreach (var target in allObjects)
			{
				var info = new ResourceKeyFrameObjectInfo(target, DateTime);
				AllObjects.Add(info);

				if (selectedObjects.Contains(target))
				{
					SelectedObjects.Add(info);
				}
			}
		}

		public TargetInfo(DateTime dateTime, List<IDistributableObject> objects, VALVIDEX.Controller.ResourceTaskAssignment resourceAssignment, ResourceData resourceData)
		{
			// The date is rounded by the assignment. Both lists are one shared list object, so
			// every object counts as selected.
			DateTime = resourceAssignment.RoundKeyframeDate(dateTime);
			ResourceAssignment = resourceAssignment;
			ResourceData = resourceData;

			SelectedObjects = AllObjects = new List<ResourceKeyFrameObjectInfo>(objects.Count);

			foreach (var target in objects)
			{
				AllObjects.Add(new ResourceKeyFrameObjectInfo(target, DateTime));
			}
		}

		/// <summary>
		/// Equality compares the selected entries but not AllObjects.
		/// </summary>
		public readonly bool Equals(IResourceKeyframeTargetInfo other)
		{
			return DateTime == other.DateTime
				&& ResourceAssignment == other.ResourceAssignment
				&& ResourceData == other.ResourceData
				&& SelectedObjects.ContentsAreEqual(other.SelectedObjects);
		}
	}
}
