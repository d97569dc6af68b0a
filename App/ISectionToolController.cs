/*
 * Reads, sets and clears the section tool's position and direction.
 */
using UnityEngine;

public interface ISectionToolController
{
    VbTransform GetSectionToolTransform { get; }
    void SetSectionToolTransform(Vector3 position, Quaternion direction);
    void ClearTool();
}
