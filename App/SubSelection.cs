/*
 * Keeps one ObjectSubSelection per project object, created on demand and dropped when that object
 * is destroyed, and tracks which of them hold selected ids. It hooks the project-object
 * selection's select and deselect events. Selecting an object creates its sub-selection and raises
 * OnSubSelectionChanged, while deselecting clears its ids. Changes reported by each
 * ObjectSubSelection update the active map before the event is raised again. Enumeration visits
 * only the active entries.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Manages a list of <see cref="ObjectSubSelection"/> 
/// </summary>
public sealed class SubSelection : ISubSelection
{
    /// <summary>
    /// Set by the constructor to the newest instance and cleared by Dispose.
    /// </summary>
    public static ISubSelection Instance { get; private set; }

    public bool HasSubSelection
    {
        get
        {
            // Walks the active entries through this class's own enumerator.
            foreach (ObjectSubSelection selection in this)
            {
                if (selection.SelectedIds.Count != 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
    public IProjectObject OneTarget
    {
        get
        {
            // Returns the target only when exactly one object is selected; none or several give
            // null.
            if (Targets.Count == 1)
            {
                foreach (var target in Targets)
                {
                    return target;
                }
            }
            return null;
        }
    }
    public DelayedEvent<ObjectSubSelection> OnSubSelectionChanged { get; } = new DelayedEvent<ObjectSubSelection>();
    public IEventfulHashSet<IProjectObject> Targets => Selection;

    public readonly IProjectObjectSelection Selection;

    /// <summary>
    /// Every sub-selection created for an object not yet destroyed, selected or not, keyed by its
    /// target.
    /// </summary>
    private readonly Dictionary<IProjectObject, ObjectSubSelection> ObjectToSubSelection = new Dictionary<IProjectObject, ObjectSubSelection>();
    /// <summary>
    /// Entries whose SelectedIds was non-empty at their last change; enumeration and
    /// HasSubSelection read this map.
    /// </summary>
    private readonly Dictionary<IProjectObject, ObjectSubSelection> ActiveSubSelections = new Dictionary<IProjectObject, ObjectSubSelection>();

    // Cache delegates
    private readonly System.Action<ObjectSubSelection> OnSubSelectionChangedInternalDelegate;
    private readonly System.Action<IProjectObject> OnObjectDestroyedDelegate;

    /// <summary>
    /// Initialises a new sub selection monitoring the <paramref name="selection"/>.
    /// </summary>
    public SubSelection(IProjectObjectSelection selection)
    {
        Instance = this;
        Selection = selection;

        // Stored once so each new ObjectSubSelection and each OnDestroyed subscription reuses one
        // delegate instance.
        OnSubSelectionChangedInternalDelegate = OnSubSelectionChangedInternal;
        OnObjectDestroyedDelegate = OnObjectDestroyed;

        Selection.AddEvents(OnObjectSelected, OnObjectDeselected);
    }

    public void Dispose()
    {
        Instance = null;
        Selection.RemoveEvents(OnObjectSelected, OnObjectDeselected);
    }

    private void OnSubSelectionChangedInternal(ObjectSubSelection subSelection)
    {
        // An empty id set removes the target from the active map. TryAdd leaves an existing entry
        // in place, so repeated changes do not throw.
        if (subSelection.SelectedIds.Count > 0)
        {
            // Ensure that we are keeping track of this sub selection
            ActiveSubSelections.TryAdd(subSelection.Target, subSelection);
        }
        else
        {
            ActiveSubSelections.Remove(subSelection.Target);
        }

        OnSubSelectionChanged.Invoke(subSelection);
    }

    private void OnObjectDestroyed(IProjectObject projectObject)
    {
        ObjectToSubSelection.Remove(projectObject);
        ActiveSubSelections.Remove(projectObject);
    }

    /// <summary>
    /// Ids of zero or above count as instance ids; negative ids do not.
    /// </summary>
    public static bool IsInstanceId(int id) => id >= 0;

    bool ISubSelection.IsInstanceId(int id) => IsInstanceId(id);

    public bool TryGet(IProjectObject projectObject, out ObjectSubSelection subSelection)
    {
        return ObjectToSubSelection.TryGetValue(projectObject, out subSelection);
    }

    public ObjectSubSelection GetOrCreate(IProjectObject projectObject)
    {
        if (projectObject == null)
        {
            return null;
        }

        if (!TryGet(projectObject, out var subSelection))
        {
            subSelection = new ObjectSubSelection(projectObject, OnSubSelectionChangedInternalDelegate);
            // Subscribed once, when the sub-selection is created, so destruction removes the
            // object from both maps.
            projectObject.OnDestroyed += OnObjectDestroyedDelegate;
            ObjectToSubSelection.Add(projectObject, subSelection);
        }

        return subSelection;
    }

    private void OnObjectSelected(IProjectObject projectObject)
    {
        var subSelection = GetOrCreate(projectObject);
        OnSubSelectionChanged.Invoke(subSelection);
    }

    private void OnObjectDeselected(IProjectObject projectObject)
    {
        if (!TryGet(projectObject, out var subSelection))
        {
            return;
        }

        // Only the ids are cleared; the sub-selection stays cached for a later reselect.
        subSelection.SelectedIds.Clear();
    }

    public void SetSelection(IProjectObject projectObject, List<int> instanceIds)
    {
        // The object is selected first, and then its ids are replaced with instanceIds using the
        // Set selection type.
        Selection.Set(projectObject);
        GetOrCreate(projectObject).SelectedIds.ApplySelection(SelectionType.Set, instanceIds);
    }

    /// <summary>
    /// Returns the struct enumerator, so foreach on this class avoids boxing; the interface
    /// versions below box it.
    /// </summary>
    public System.Collections.Generic.Dictionary<IProjectObject, ObjectSubSelection>.ValueCollection.Enumerator GetEnumerator()
    {
        return ActiveSubSelections.Values.GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    IEnumerator<ObjectSubSelection> IEnumerable<ObjectSubSelection>.GetEnumerator()
    {
        return GetEnumerator();
    }
}
