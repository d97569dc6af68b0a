/*
 * Holds one distributable object's keyframe state at a moment: a parent guid, a transform local to
 * that parent's transformer, and a progress value along it. The date-based constructor reads the
 * interpolated keyframe from the object's key frames, or measures the object's current transform
 * when there is none. CaptureTransform turns the live world transform into the parent's local
 * space, and ApplyTransform does the reverse onto the object. CaptureKeyFrame writes a batch of
 * these back as keyframes.
 */
using System.Collections.Generic;
using TELSANIA.Resources;
using static ITransformer;

public class ResourceKeyFrameObjectInfo
{
	public IDistributableObject Object;

	public VbTransform LocalTransform;
	public float Progress;
	private string _parentGuid;

	public string ParentGuid
	{
		get => _parentGuid;
		set
		{
			_parentGuid = value;
			// Changing the parent re-expresses the current world transform in the new parent's
			// local space and re-derives progress, so the object keeps its place in the world.
			CaptureTransform(true);
		}
	}

	/// <summary>
	/// Both out lists follow the order of targets, so element i of each belongs to targets[i].
	/// </summary>
	public static void CaptureKeyFrame(
		System.DateTime dateTime,
		IList<ResourceKeyFrameObjectInfo> targets,
		out List<int> instanceIndices,
		out List<KeyFrameSet.ChangeTracking> changeTrackings)
	{
		instanceIndices = new List<int>();
		changeTrackings = new List<KeyFrameSet.ChangeTracking>();

		foreach (var target in targets)
		{
			target.Object.CaptureKeyFrame(dateTime, target.ParentGuid, target.LocalTransform, target.Progress, out int index, out var changeTracking);

			instanceIndices.Add(index);
			changeTrackings.Add(changeTracking);
		}
	}

	public ResourceKeyFrameObjectInfo(IDistributableObject distributable, string parentGuid, VbTransform localTransform, float progress)
	{
		Object = distributable;
		// Sets the backing field rather than ParentGuid, so no capture runs and the given
		// localTransform is kept as passed.
		_parentGuid = parentGuid;
		LocalTransform = localTransform;
		Progress = progress;
	}

	public ResourceKeyFrameObjectInfo(IDistributableObject distributableObject, System.DateTime dateTime)
	{
		Object = distributableObject;

		if (distributableObject.TryGetKeyFrames(out var distribution) &&
			distribution.TryGetInterpolatedKeyFrame(dateTime, out var interpolatedKeyFrame, false))
		{
			var keyFrame = interpolatedKeyFrame.keyFrame;
			// Setting the property runs CaptureTransform, which overwrites LocalTransform and
			// Progress; the next two lines then replace them with the keyframe's values, so they
			// must come after this one.
			ParentGuid = distribution.GetParentGuid(keyFrame.ParentIndex);
			LocalTransform = interpolatedKeyFrame.keyFrame.InterpolatedTransform;
			Progress = keyFrame.Progress;
		}
		else
		{
			// No keyframe exists at this time, so the object's current transform is used instead.
			CaptureTransform(true);
		}
	}

	/// <summary>
	/// When getClosestProgress is true, Progress is recomputed from the object's world position
	/// along the parent's transformer, or reset to 0 if ParentGuid finds no transformer; when
	/// false, the existing Progress is kept and used for the conversion.
	/// </summary>
	public void CaptureTransform(bool getClosestProgress)
	{
		LocalTransform = ((IHasTransform)Object).From();

		if (Transformers.Instance.TryGet(ParentGuid, out var transformer))
		{
			if (getClosestProgress)
			{
				Progress = transformer.GetClosestProgress(((IHasTransform)Object).transform.position.ToVbVector3());
			}

			// Progress feeds the conversion, so it has to be settled before this call.
			LocalTransform = transformer.WorldToLocal(new Parameters(LocalTransform, default, Progress));
		}
		else if (getClosestProgress)
		{
			Progress = 0;
		}
	}

	public void ApplyTransform()
	{
		if (Object.IsNullOrDestroyed())
		{
			return;
		}

		Transformers.Instance.LocalToWorld(new ParametersWithGUID(ParentGuid, LocalTransform, default, Progress)).Apply(((IHasTransform)Object).transform);
	}
}
