/*
 * Links the interpolation hub to the keyframe selection and the programme data. A toggle request
 * arrives through OnSetInterpolate. It becomes date periods, built from the selected keyframes or
 * from the selected interpolation spans, and those periods are written through
 * ObjectDistribution.SetKeyframesLinked. Selection changes, and keyframe assignment events on the
 * selected assignment, recompute CanSetInterpolate and IsSelectionInterpolated. The constructor
 * subscribes to three events and Dispose removes those subscriptions, so the instance keeps
 * reacting until Dispose is called.
 */
using System;
using System.Collections.Generic;
using Deets;
using VALVIDEX.Controller;
using Newtonsoft.Json;
using UnityEngine;
using TELSANIA.Resources;
using Object = UnityEngine.Object;

public class ResourceKeyframeInterpolationController : IDisposable
{
	public readonly IResourceKeyframeInterpolation Interpolation;
	public readonly IResourceKeyframeSelection Selection;
	public readonly IProgrammeDataController ProgrammeDataController;
	public readonly IProgrammeDataEventController ProgrammeDataEventController;

	public ResourceKeyframeInterpolationController(IResourceKeyframeInterpolation interpolation, IResourceKeyframeSelection selection, IProgrammeDataController programmeDataController, IProgrammeDataEventController programmeDataEventController)
	{
		Interpolation = interpolation;
		Selection = selection;
		ProgrammeDataController = programmeDataController;
		ProgrammeDataEventController = programmeDataEventController;

		Interpolation.OnSetInterpolate += SetInterpolate;
		Selection.OnCollectionModified += OnSelectionChanged;
		ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames += OnTaskResourceAssignedKeyFrames;
		
		// This sets both flags from the selection that exists at construction, rather than waiting
		// for the first change.
		OnSelectionChanged();
	}
	
	public void Dispose()
	{
		Interpolation.OnSetInterpolate -= SetInterpolate;
		Selection.OnCollectionModified -= OnSelectionChanged;
		ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames -= OnTaskResourceAssignedKeyFrames;
	}
	
	private void SetInterpolate(bool interpolate)
	{
		var assignment = Selection.Assignment;
		if (assignment == null || Selection.Type == ResourceKeyframeItemType.None || Selection.Count == 0)
		{
			return;
		}
		
		// Both date lists are sorted, so the IndexOf lookups and the first/last picks below work
		// in ascending order.
		var allDates = ObjectPool.AcquireList<DateTime>();
		ObjectDistribution.CollectSortedDates(Selection.Assignment, allDates);
		allDates.Sort();
		
		var selectedDates = ObjectPool.AcquireList<DateTime>();
		Selection.GatherDates(selectedDates);
		selectedDates.Sort();
		
		var periods = ObjectPool.AcquireList<DateTimePeriod>();
		switch (Selection.Type)
		{
			case ResourceKeyframeItemType.Keyframe:
			{
				GatherPeriodsFromKeyframes(allDates, selectedDates, periods);
			}
				break;
			case ResourceKeyframeItemType.Interpolation:
			{
				GatherPeriodsFromInterpolations(allDates, selectedDates, periods);
			}
				break;
			default:
				// Any other selection type throws here; None has already been rejected by the
				// guard above.
				throw Unhandled.GetUnhandledException(Selection.Type);
		}

		// With no periods, the write is skipped. For example, an interpolation selected at the
		// final date has no following date and produces no period.
		if (periods.Count > 0)
		{
			ObjectDistribution.SetKeyframesLinked(interpolate, periods, assignment, ProgrammeDataController);
		}
		
		ObjectPool.Release(periods);
	}

	void GatherPeriodsFromKeyframes(List<DateTime> allDates, List<DateTime> selectedDates, List<DateTimePeriod> periods)
	{
		// Example: with all dates [t0,t1,t2], selecting only t1 gives t0..t1..t2 as the period
		// t0..t2, and selecting only t0 gives t0..t1 because prev is clamped to 0. A date missing
		// from allDates gives IndexOf -1, so both ends become allDates[0].
		if (selectedDates.Count == 1)
		{
			// If a single keyframe is selected, we take the previous and next keyframes as the bounds.
			int index = allDates.IndexOf(selectedDates[0]);
			int prev = Math.Max(index - 1, 0);
			int next = Math.Min(index + 1, allDates.Count - 1);
			periods.Add(new DateTimePeriod(allDates[prev], allDates[next]));
		}
		else
		{
			// Otherwise we take the first and last selected keys.
			periods.Add(new DateTimePeriod(selectedDates[0], selectedDates[^1]));
		}
	}
	
	/// <summary>
	/// Each selected interpolation is identified by its start date, and its period runs to the next
	/// date in allDates. Example: with dates [t0,t1,t2], selecting t0 and t2 adds only t0..t1,
	/// because t2 has no successor.
	/// </summary>
	void GatherPeriodsFromInterpolations(List<DateTime> allDates, List<DateTime> selectedDates, List<DateTimePeriod> periods)
	{
		for (int i = 0; i < selectedDates.Count; i++)
		{
			var selectedDateTime = selectedDates[i];
			int index = allDates.IndexOf(selectedDateTime);
			if (allDates.TryGet(index + 1, out var nextDateTime))
			{
				periods.Add(new DateTimePeriod(selectedDateTime, nextDateTime));
			}
		}
	}

	void OnSelectionChanged()
	{
		// Interpolation can be set whenever something of a known type is selected, whatever its
		// current interpolated state.
		Interpolation.CanSetInterpolate.Value = Selection.Type != ResourceKeyframeItemType.None && Selection.Count > 0;
		Interpolation.IsSelectionInterpolated.Value = IsSelectionInterpolated();
	}

	void OnTaskResourceAssignedKeyFrames(ProgrammeTask task, ResourceTaskAssignment assignment)
	{
		// This is a reference comparison, so only keyframe writes on the selected assignment
		// refresh the flags.
		if (Selection.Assignment == assignment)
		{
			OnSelectionChanged();
		}
	}

	/// <summary>
	/// Returns true only when every instance is interpolated at each date that matters for the
	/// selection. A missing assignment, no instances, or an empty selection gives false.
	/// </summary>
	bool IsSelectionInterpolated()
	{
		var assignment = Selection.Assignment;
		if (assignment == null)
		{
			return false;
		}
		var instances = assignment.Instances;
		if (instances.IsNullOrEmpty())
		{
			return false;
		}
		if (Selection.Type == ResourceKeyframeItemType.None || Selection.Count == 0)
		{
			return false;
		}
		
		var allDates = ObjectPool.AcquireList<DateTime>();
		ObjectDistribution.CollectSortedDates(Selection.Assignment, allDates);
		allDates.Sort();
		
		var selectedDates = ObjectPool.AcquireList<DateTime>();
		Selection.GatherDates(selectedDates);
		selectedDates.Sort();

		switch (Selection.Type)
		{
			case ResourceKeyframeItemType.Keyframe:
			{
				if (selectedDates.Count == 1)
				{
					// If a single keyframe is selected, we acquire the neighbouring keyframes' (resource-based) interpolation
					// states as the state of the selected key.
					var selectedKeyDateTime = selectedDates[0];
					int index = allDates.IndexOf(selectedKeyDateTime);
					// Example: with dates [t0,t1,t2] and t1 selected, both t1 and t0 must be
					// interpolated. With t0 selected, index -1 has no entry, so only t0 is
					// checked.
					if (!IsInterpolated(instances, selectedKeyDateTime))
					{
						return false;
					}
					
					index -= 1;
					if (allDates.TryGet(index, out selectedKeyDateTime) && !IsInterpolated(instances, selectedKeyDateTime))
					{
						return false;
					}
					return true;
				}

				// When several keyframes are selected, every known date that the first-to-last
				// selected period contains must be interpolated; the break then reaches return
				// true.
				var period = new DateTimePeriod(selectedDates[0], selectedDates[^1]);
				foreach (var item in allDates)
				{
					// Look for keys in range
					if (period.DoDatesContain(item))
					{
						if (!IsInterpolated(instances, item))
						{
							return false;
						}
					}
				}
				break;
			}
			case ResourceKeyframeItemType.Interpolation:
				// Firstly, look for keys inside the range, and check their interpolation state
				for (int i = 0; i < selectedDates.Count; i++)
				{
					var selectedDateTime = selectedDates[i];
					int index = allDates.IndexOf(selectedDateTime);
					// The last date starts no span, so it is skipped instead of failing the check.
					if (index + 1 < allDates.Count)
					{
						if (!IsInterpolated(instances, selectedDateTime))
						{
							return false;
						}
					}
				}
				break;
			default:
				return false;
		}
		return true;
	}

	/// <summary>
	/// The keyframe at or before date must exist and have Interpolate set for every instance. A
	/// null KeyFrames list or no earlier key on any instance makes the result false. An empty list
	/// returns true.
	/// </summary>
	static bool IsInterpolated(IReadOnlyList<ResourceInstance> instances, DateTime date)
	{
		foreach (var instance in instances)
		{
			if (!(instance.KeyFrames != null && instance.KeyFrames.TryGetAtOrBefore(date, out var otherKeyframe) &&
			      otherKeyframe.Interpolate))
			{
				return false;
			}
		}

		return true;
	}
}
