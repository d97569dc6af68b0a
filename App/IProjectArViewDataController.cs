/*
 * Views are addressed by guid. Create returns the new view's guid, and every other method takes
 * that guid along with the part of the ArView it changes.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The current project's XR views: the methods send events, the events report the changes.
/// </summary>
public interface IProjectArViewDataController
{
    IReadOnlyList<ArView> ArViews { get; }

    event Action<ArView> OnCreated;
    event Action<ArView> OnUpdated;
    event Action<ArView> OnRenamed;
    event Action<ArView> OnStatusSet;
    event Action<ArView> OnMessageSet;
    event Action<ArView> OnModelsSet;
    event Action<ArView> OnTimeInfoSet;
    event Action<ArView> OnDeprecated;
    event Action<ArView> OnRemoved;
    /// <summary>
    /// Carries no argument; the list itself is read from ArViews.
    /// </summary>
    event Action OnArViewsListModified;

    string Create(ArView arView);
    void Update(string guid, ArView arView);
    void Rename(string guid, string name);
    void SetStatus(string guid, ArViewStatus status);
    void SetMessage(string guid, NotificationStatus status, string message);
    void SetModels(string guid, List<ArModel> models);
    void SetTimeInfo(string guid, ArViewTimeInfo info);
    /// <summary>
    /// Deprecate and Remove take only the guid and have separate events, OnDeprecated and
    /// OnRemoved.
    /// </summary>
    void Deprecate(string guid);
    void Remove(string guid);
}
