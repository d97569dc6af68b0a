/*
 * One keyframe marker. Init binds it to a sequence keyframe, Select and Deselect switch its state,
 * and SetAnchor places it at a normalized position. It reports clicks and the start, movement and
 * end of a drag, each drag event with a float.
 */
using System;

public interface ISequencesViewTrackBarItem
{
	event Action OnClick;
	event Action<float> OnBeginDragging;
	event Action<float> OnDragging;
	event Action<float> OnEndDragging;

	SequenceKeyframe SequenceKeyframe { get; }

	void Init(SequenceKeyframe sequenceKeyframe);
	void Select();
	void Deselect();
	void SetAnchor(float normalizedPos);
}
