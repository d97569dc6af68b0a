using System.Collections.Generic;

/// <summary>
/// Selects single instances inside project objects, as opposed to whole objects.
/// </summary>
public interface ISubSelection : IEnumerable<ObjectSubSelection>
{
    bool HasSubSelection { get; }
    IProjectObject OneTarget { get; }
    IEventfulHashSet<IProjectObject> Targets { get; }

    // Can happen per projectObject when a new subselection has been added.
    // Does not fire when the instanceId list is empty. Use the set's event instead.
    DelayedEvent<ObjectSubSelection> OnSubSelectionChanged { get; }

    bool IsInstanceId(int id);
    bool TryGet(IProjectObject projectObject, out ObjectSubSelection subSelection);
    ObjectSubSelection GetOrCreate(IProjectObject projectObject);
    /// <summary>
    /// Replaces the object's sub-selection with the given instance ids.
    /// </summary>
    void SetSelection(IProjectObject projectObject, List<int> instanceIds);
}
