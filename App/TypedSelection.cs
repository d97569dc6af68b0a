using System.Collections.Generic;

/// <summary>
/// Manages a hashset of <see cref="ISelectable"/> items specific to type <typeparamref name="T"/>.
/// Uses <see cref="OnSelect(ISelectable)"/> and <see cref="OnDeselect(ISelectable)"/> to listen to the <see cref="ISelection"/>.
/// </summary>
public class TypedSelection<T> : EventfulHashSet<T>, ITypedSelection<T> where T : ISelectable
{
	/// <summary>
	/// The base <see cref="ISelection"/> with all <see cref="ISelectable"/> objects.
	/// </summary>
	public ISelection Base { get; }

	/// <summary>
	/// Determines whether the selection consists solely of <typeparamref name="T"/> instances.
	/// </summary>
	public bool ContainsEntireSelection => Count > 0 && Count == Base.Count;

	/// <summary>
	/// A new selection which filters <see cref="ISelectable"/> in <paramref name="selection"/> to <typeparamref name="T"/> objects.
	/// </summary>
	public TypedSelection(ISelection selection)
	{
		Base = selection;
		// The link runs both ways. Base selection events filter into this set, and local adds or
		// removes are pushed back to Base.
		Base.AddEvents(OnSelect, OnDeselect);
		AddEvents(OnSelect, OnDeselect);
	}

	public void Dispose()
	{
		Base.RemoveEvents(OnSelect, OnDeselect);
		Clear();
	}

	/// <summary>
	/// Called when an <see cref="ISelectable"/> is selected in the <see cref="ISelection"/>.
	/// </summary>
	protected virtual void OnSelect(ISelectable selectable)
	{
		// Base events for other selectable types are ignored.
		if (selectable is T selectableOfType)
		{
			Add(selectableOfType);
		}
	}

	/// <summary>
	/// Called when an <see cref="ISelectable"/> is deselected in the <see cref="ISelection"/>.
	/// </summary>
	protected virtual void OnDeselect(ISelectable selectable)
	{
		if (selectable is T selectableOfType)
		{
			Remove(selectableOfType);
		}
	}

	/// <summary>
	/// A re-entrant Add reaching Base for an item already in the hash set is expected to be a
	/// no-op, which ends the loop between the two sets.
	/// </summary>
	private void OnSelect(T t) => Base.Add(t);

	private void OnDeselect(T t) => Base.Remove(t);
}
