/*
 * Create takes a task id and a position and returns a string guid, which the update, task,
 * transform and remove calls then take to address the same annotation. All of these except Remove
 * report back through success and failure callbacks.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Functions to allow creation and modification of annotation data.
/// </summary>
public interface IAnnotationDataController
{
    string Create(int taskId, VbPosition position, Action<IEvent> onSuccess, Action onFailure);
    void Update(string guid, string title, string description, VBColor32 color, float fontSize, bool isScreenspace, Action<IEvent> onSuccess, Action onFailure);
    void SetTasks(string guid, HashSet<int> taskIds, Action<IEvent> onSuccess, Action onFailure);
    void Transform(string guid, VbPosition anchorPos, VbVector3 panelOffset, Action<IEvent> onSuccess, Action onFailure);
    void Remove(string guid);
}
