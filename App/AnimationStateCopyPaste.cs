using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using Newtonsoft.Json;
using TELSANIA.Resources;

/// <summary>
/// Snapshot of one assignment's keyframes per instance, pasted later at another time or onto
/// another assignment.
/// </summary>
public class AnimationStateCopyPaste : IAnimationStateCopyPaste
{
	/// <summary>
	/// The assignment whose keyframes were copied.
	/// </summary>
	public ResourceTaskAssignment Assignment;

	[JsonIgnore]
	public int KeyFrameCount
	{
		get
		{
			int keyFrameCount = 0;
			foreach (var set in KeyframeSets)
			{
				keyFrameCount = Math.Max(keyFrameCount, set.Count);
			}
			return keyFrameCount;
		}
	}

	public List<int> InstanceIndices = new List<int>();
	public List<KeyFrameSet> KeyframeSets = new List<KeyFrameSet>();

	/// <summary>
	/// Must be the same length as <see cref="InstanceIndices"/>.<br/>
	/// Each array must be the same length as the corresponding <see cref="KeyFrameSet"/>.<br/>
	/// Each item in each array corresponds to the assignment in that resource's parent-tree that owns a mount-point, if any. Null can be assigned.
	/// </summary>
	public List<ResourceTaskAssignment[]> ParentTaskAssignments = new List<ResourceTaskAssignment[]>();

	public bool CanPaste(ResourceTaskAssignment pasteOntoAssignment)
	{
		return pasteOntoAssignment is { Resource: not null } && InstanceIndices != null && InstanceIndices.Count > 0;
	}

	public AnimationStateCopyPaste()
	{
	}
	
	private AnimationStateCopyPaste(ResourceTaskAssignment assignment)
	{
		Assignment = assignment;
	}

	public static AnimationStateCopyPaste Copy(List<DateTime> dateTimes, ResourceTaskAssignment assignment)
	{
		var result = new AnimationStateCopyPaste(assignment);
		// InstanceIndices and KeyframeSets are filled in step, so position i in each refers to the
		// same instance.
		if (ObjectDistribution.TryCopyKeyFrames(dateTimes, assignment, result.InstanceIndices, result.KeyframeSets))
		{
			foreach (var set in result.KeyframeSets)
			{
				ResourceTaskAssignment[] parentAssignments = null;
				// The array is only allocated once a keyframe has a mount-point parent, so an
				// entry is null when no keyframe in that set had one.
				for (int i = 0; i < set.Count; i++)
				{
					string parentGuid = set.GetParentGuidForKeyFrame(i);
					if (!Transformers.Instance.TryGet(parentGuid, out var transformer))
					{
						continue;
					}

					if (transformer is not ResourceMountPoint mountPoint)
					{
						continue;
					}
					// Sized by the set, so slot i always lines up with keyframe i.
					parentAssignments ??= new ResourceTaskAssignment[set.Count];
					parentAssignments[i] = mountPoint.Owner.Resource.Assignment;
				}
				// Added even when null, to keep this list the same length as KeyframeSets.
				result.ParentTaskAssignments.Add(parentAssignments);
			}
			return result;
		}
		return null;
	}

	public bool Paste(DateTime pasteTime, ResourceTaskAssignment pasteOntoAssignment, bool deleteExistingKeyFrames, IProgrammeDataController programmeDataController)
	{
		// Paste fails with nothing copied, or when the target has no resource.
		if (InstanceIndices.Count <= 0 || !CanPaste(pasteOntoAssignment))
		{
			return false;
		}
		var cachedResource = Injector.Resolve<IResourceCache>().TryGetResource(pasteOntoAssignment.Resource.Guid);
		
		var instanceKeyframes = pasteOntoAssignment.GatherKeyframes();

		// Groups every instance's change into one undo step.
		using var undoRedo = UndoRedoGroup.OpenFirstContext(); 
		
		for (int instanceIndex = 0; instanceIndex < InstanceIndices.Count; instanceIndex++)
		{
			var index = InstanceIndices[instanceIndex];
			var keyFrames = KeyframeSets[instanceIndex];
			if (keyFrames.Count == 0)
			{
				continue;
			}
			
			KeyFrameSet originalKeyframeSet;
			if (instanceKeyframes != null && instanceKeyframes.TryGetValue(index, out originalKeyframeSet))
			{
				// Cloned so that the tracked edits do not touch the live set before the controller
				// applies them.
				originalKeyframeSet = originalKeyframeSet.Clone();
			}
			else
			{
				// Dummy
				originalKeyframeSet = new KeyFrameSet();
			}
			// Disposed at the end of each loop pass, after the change has been handed to the
			// controller.
			using var tracking = new KeyFrameSet.ChangeTracking(originalKeyframeSet);

			if (deleteExistingKeyFrames)
			{
				// Removing from the end keeps the lower indices valid while removing.
				for (int i = tracking.KeyFrameSet.Count - 1; i >= 0; i--)
				{
					tracking.KeyFrameSet.Remove(i);
				}
			}
			// The first copied keyframe lands on pasteTime and the rest keep their spacing; e.g.
			// copied 1 Mar and 4 Mar pasted at 10 Mar become 10 Mar and 13 Mar.
			var offset = pasteTime - keyFrames[0].DateTime;

			var parentAssignments = ParentTaskAssignments[instanceIndex];
			
			for (int i = 0; i < keyFrames.Count; i++)
			{
				var keyFrame = keyFrames[i];
				keyFrame.DateTime += offset;
				
				RemapAnimations(ref keyFrame, cachedResource);

				// Remapping - try to find the equivalent mount point on the target assignment.
				string parentGuid = keyFrames.GetParentGuid(keyFrame.ParentIndex);
				// A null parentAssignments array, or a null entry, leaves the original parent
				// guid.
				if (parentAssignments.TryGet(i, out var parentTaskAssignment))
				{
					parentGuid = GetEquivalentParentGuid(pasteOntoAssignment, parentTaskAssignment, parentGuid);
				}
				// A parent that no longer resolves to a transformer would leave the keyframe
				// attached to nothing, so it is cleared.
				if (!Transformers.Instance.TryGet(parentGuid, out _))
				{
					parentGuid = null;
				}
				tracking.KeyFrameSet.AddOrSet(keyFrame, parentGuid);
			}
			programmeDataController.TaskResourceAssignInstanceKeyFrames(pasteOntoAssignment, index, tracking);
		}

		return true;
	}

	static void RemapAnimations(ref ResourceKeyFrame keyFrame, ResourceCache.Resource cachedResource)
	{
		var resource = cachedResource?.Data;
		// With no cached resource data the keys cannot be checked, so they are kept as they are.
		if (resource == null || keyFrame.AnimationKeys.IsNullOrEmpty())
		{
			return;
		}

		// Gather keyframe state names that don't correspond to States in the model.
		var removedKeys = ObjectPool.AcquireList<string>();
		// Collected first and removed afterwards, since a dictionary cannot be modified while it
		// is enumerated.
		foreach (var key in keyFrame.AnimationKeys.Keys)
		{
			if (!ContainsState(resource.Animations, key))
			{
				removedKeys.Add(key);
			}
		}
		// Remove states that no longer exist.
		foreach (var key in removedKeys)
		{
			keyFrame.AnimationKeys.Remove(key);
		}

		ObjectPool.Release(removedKeys);
	}

	/// <summary>
	/// Performs a very simple search for the first animation that has AnimationClip (animation state name) stateName within animations.
	/// </summary>
	public static bool ContainsState(List<ResourceData.ResourceAnimationInfo> animations, string stateName)
	{
		foreach (var animation in animations)
		{
			if (animation.AnimationClip == stateName)
			{
				return true;
			}
		}

		return false;
	}

	/// <returns>null if not found, otherwise a valid resource guid in task</returns>
	private string GetEquivalentParentGuid(ResourceTaskAssignment pasteAssignment, ResourceTaskAssignment parentTaskAssignment, string parentGuid)
	{
		if (parentTaskAssignment == null)
		{
			return parentGuid;
		}

		var parentResourceGuid = parentTaskAssignment.Resource.Guid;
		if (parentResourceGuid == null)
		{
			return parentGuid;
		}

		// Only mount-point guids are rewritten; any other kind of guid passes through unchanged.
		if (!ResourceMountPoint.TrySplitGuid(parentGuid, out var originalParentAssignmentGuid, out var parentMountPointIndex, out var parentMountPointName))
		{
			return parentGuid;
		}

		// Pasting onto the same assignment already points at the right mount point.
		if (originalParentAssignmentGuid == pasteAssignment.GUID)
		{
			return parentGuid;
		}
		// Search paste assignment's resources for the matching resource guid
		if (!TryGetResource(pasteAssignment.Task, parentResourceGuid, out var assignmentGuid))
		{
			return parentGuid;
		}
		// Same mount-point index and name, but on the target task's assignment that uses the same
		// parent resource.
		return ResourceMountPoint.CreateGuid(assignmentGuid, parentMountPointIndex, parentMountPointName);
	}

	bool TryGetResource(ProgrammeTask task, string resourceDataGuid, out string assignmentGuid)
	{
		// The first assignment with that resource wins, should the task hold duplicates.
		foreach (var a in task.ResourceAssignments)
		{
			if (a.Resource.Guid == resourceDataGuid)
			{
				assignmentGuid = a.GUID;
				return true;
			}
		}

		assignmentGuid = null;
		return false;
	}
}
