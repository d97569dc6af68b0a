/*
 * Declares a store of paths keyed by string, with events for creation, property edits, shape
 * edits, removal and transform. Create returns a string, the other calls find a path by guid, and
 * SetTransform reports through success and failure callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IPathDataController
{
    Dictionary<string, PathData> AllPaths { get; }

    event Action<PathData> OnCreate;
    event Action<PathData> OnEditProperties;
    event Action<PathData> OnEditShape;
    event Action<PathData> OnRemove;
    event Action<PathData, bool> OnTransform;

    string Create(PathData path);

    void EditProperties(string guid, string name, VBColor32 color, float speed, HashSet<int> taskIds);

    void EditShape(string guid, PathData path);

    void SetRemoved(string guid, bool removed);

    void SetTransform(string guid, VbTransform transform, Action<IEvent> onSuccess, Action onFailure);
}
