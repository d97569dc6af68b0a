/*
 * Track bar of keyframe items. AddKeyframe takes a sequence keyframe and returns its item,
 * ClearKeyframes empties the bar, and OnNewKeyframeCreate reports a float for a new keyframe
 * request.
 */
using System.Collections.Generic;
using System;

public interface ISequencesViewTrackBar
{
	IReadOnlyList<ISequencesViewTrackBarItem> Keyframes { get; }

	event Action<float> OnNewKeyframeCreate;

	ISequencesViewTrackBarItem AddKeyframe(SequenceKeyframe sequenceKeyframe);
	void ClearKeyframes();
}
