/*
 * A selectable, listable record of a saved selection. It holds a GUID, a display name, an entity
 * count and, for each model key, a list of saved instance ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectionSet : ICollectionViewItemData, ISelectable
{
	public readonly Dictionary<string, List<int>> ModelSearchIds;
	public readonly string Guid;
	public readonly int EntityCount;

	public string Name { get; private set; }
	public string SelectableName => Name;
	public string SelectableType => "Selection Set";
	public ISelectable Selectable => this;
	public static Texture2D DefaultThumbnail { get; set; }
	/// <summary>
	/// A new thumbnail is built on every access from whatever DefaultThumbnail holds at that
	/// moment.
	/// </summary>
	IThumbnail ICollectionViewItemData.Thumbnail => new SyncThumbnail(DefaultThumbnail);

	public SelectionSet(string guid, Dictionary<string, List<int>> modelIds, string label, int entityCount)
	{
		Guid = guid;
		// Copies the dictionary entries, but the id lists are the same list instances the caller
		// passed in.
		ModelSearchIds = new Dictionary<string, List<int>>(modelIds);
		Name = label;
		EntityCount = entityCount;
	}

	public void RenameSetLabel(string label)
	{
		Name = label;
	}
}
