/*
 * Represents one numbered instance of a resource inside a task assignment, with its own keyframes
 * and removed flag, and exposes the assignment and its resource through proxy interfaces. The
 * helpers on assignments scan every instance to report, collect or round keyframe data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALVIDEX.Controller;
using TELSANIA.Resources;

public class ResourceInstance : ISelectable, IEnumerable, IProxy<ResourceTaskAssignment>, IProxy<ProgrammeResource>
{
	public readonly ResourceTaskAssignment Assignment;
	public readonly int Index;

	public KeyFrameSet KeyFrames { get; set; }
	public bool IsRemoved { get; private set; }
	public object DistributableObject { get; set; }

	public string SelectableName => ToString();
	public string SelectableType => "Resource Instance";

	/// <summary>
	/// Starts with an empty handler, so the event works with no subscribers.
	/// </summary>
	public event Action<ResourceInstance> OnRemoved = _ => {};

	public ResourceInstance(ResourceTaskAssignment assignment, int index)
	{
		Assignment = assignment;
		Index = index;
	}

	public void Remove()
	{
		// The flag is set before subscribers are told, so handlers already see IsRemoved as true.
		IsRemoved = true;
		OnRemoved?.Invoke(this);
	}

	/// <summary>
	/// The target is cleared first, so a null or empty source leaves it empty. Each copy shares the
	/// assignment, clones the keyframes and keeps the removed flag, but gets no subscribers or
	/// DistributableObject.
	/// </summary>
	public static void Clone(List<ResourceInstance> cloneFrom, List<ResourceInstance> cloneTo)
	{
		cloneTo.Clear();
		if (cloneFrom.IsNullOrEmpty()) return;
		foreach (var from in cloneFrom)
		{
			cloneTo.Add(new ResourceInstance(from.Assignment, from.Index)
			{
				KeyFrames = from.KeyFrames?.Clone(),
				IsRemoved = from.IsRemoved
			});
		}
	}

	public override string ToString() => $"{Assignment.Resource?.Name} [{Index}] in {Assignment.Task?.Name}";

	public IEnumerator GetEnumerator()
	{
		// Enumerating an instance yields only its assignment.
		yield return Assignment;
	}
	ResourceTaskAssignment IProxy<ResourceTaskAssignment>.Proxy => Assignment;
	ProgrammeResource IProxy<ProgrammeResource>.Proxy => Assignment.Resource;
}

public static class ResourceInstanceExtensions
{
	public static bool HasKeyframes(this ResourceTaskAssignment assignment)
	{
		// True as soon as any instance has at least one keyframe.
		if (assignment == null || assignment.Instances.IsNullOrEmpty()) return false;

		foreach (var instance in assignment.Instances)
			if (instance.KeyFrames is { Count: > 0 })
				return true;

		return false;
	}

	public static bool HasKeyframeAtTrimmed(this ResourceInstance instance, DateTime dateTime)
	{
		return instance?.KeyFrames?.HasKeyForTrimmedDateTime(dateTime) == true;
	}

	/// <summary>
	/// Keyed by instance index, and two instances with the same index would make Add throw.
	/// Instances without keyframes are skipped, and an empty result comes back as null.
	/// </summary>
	public static Dictionary<int, KeyFrameSet> GatherKeyframes(this ResourceTaskAssignment assignment)
	{
		if (assignment == null || assignment.Instances.IsNullOrEmpty()) return null;

		var keyframes = new Dictionary<int, KeyFrameSet>();
		foreach (var instance in assignment.Instances)
			if (instance.KeyFrames is { } instanceKeyFrames)
				keyframes.Add(instance.Index, instanceKeyFrames);

		return keyframes.Count > 0 ? keyframes : null;
	}

	public static DateTime RoundKeyframeDate(this ResourceTaskAssignment assignment, DateTime dateTime)
	{
		// With no instances, the date is trimmed to the second.
		if (assignment == null || assignment.Instances.IsNullOrEmpty()) return DateTimeTrim.Second.TrimDate(dateTime);

		// Starts at Day, rises to the highest Trim among the instances' keyframe sets, then trims
		// the date with that level.
		var roundTrim = DateTimeTrim.Day;
		foreach (var instance in assignment.Instances)
			if (instance.KeyFrames != null && roundTrim < instance.KeyFrames.Trim)
				roundTrim = instance.KeyFrames.Trim;
		return roundTrim.TrimDate(dateTime);
	}
}
