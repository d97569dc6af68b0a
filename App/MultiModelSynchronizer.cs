/// <summary>
/// Keeps a list of models in step with one leader model. The first item added becomes the leader,
/// each later item is bound to the leader as it arrives, and each removed item is unbound. When the
/// leader value changes, every item is unbound from the old leader and bound to the new one.
/// Subclasses supply Bind and UnBind.
/// </summary>
public abstract class MultiModelSynchronizer<T> : EventfulList<T>, IMultiModelSynchronizer<T>
{
    public bool              IsSynced => Leader.Value != null;
    public EventfulValue<T> Leader   { get; } = new EventfulValue<T>();

    public MultiModelSynchronizer()
    {
        base.OnItemAdded   += OnItemAdded;
        base.OnItemRemoved += OnItemRemoved;

        Leader.OnValueChangedFromTo += OnLeaderChanged;
    }

    private void OnItemAdded(T item)
    {
        // Only an item arriving in an otherwise empty list becomes leader; later items never
        // replace it here.
        if(Count == 1)
            Leader.Value = item;

        if(IsSynced)
            Bind(item, Leader.Value);
    }

    private void OnItemRemoved(T item)
    {
        if(IsSynced)
            UnBind(item, Leader.Value);
    }

    private void OnLeaderChanged(T oldLeader, T newLeader)
    {
        UnBindAll(oldLeader);
        BindAll(newLeader);
    }

    private void BindAll(T newLeader)
    {
        // A null leader, as before any item arrives, has nothing to bind.
        if(newLeader == null)
            return;

        foreach(var subordinate in this)
            Bind(subordinate, newLeader);
    }

    private void UnBindAll(T oldLeader)
    {
        if(oldLeader == null)
            return;

        foreach(var subordinate in this)
            UnBind(subordinate, oldLeader);
    }

    protected abstract void Bind(T bind, T to);

    protected abstract void UnBind(T bind, T from);
}
