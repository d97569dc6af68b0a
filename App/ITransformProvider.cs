/*
 * Yields position and rotation pairs in a given coordinate space, and applies an inspector
 * position, rotation or both.
 */
using System.Collections.Generic;

public interface ITransformProvider
{
	IEnumerable<(VbVector3d, VbVector3d)> GetPositionAndRotation(CoordinateSpaces space);
	void ApplyPosition(TransformInspectorValue pos);
	void ApplyRotation(TransformInspectorValue rot);
	void ApplyPositionAndRotation(TransformInspectorValue pos, TransformInspectorValue rot);
}
