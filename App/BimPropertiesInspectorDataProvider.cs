/*
 * Builds the "BIM Properties" panel for a single IProjectObject target. It takes the first
 * sub-selection that has ids and maps each id to an entity id. It then gathers either all of one
 * entity's categories or, for several entities, only the attributes whose name and value match in
 * every one. A "Selected Entities" category of root ids goes first, each category becomes a
 * collapsible header, and a "Favourites" header is inserted at the top for favourited attributes
 * present in the result. Expanded and favourite flags persist as LocalPrefs booleans cached in two
 * dictionaries, and Refresh rebuilds after sub-selection changes and favourite toggles.
 */
using Deets;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BimPropertiesInspectorDataProvider : IInspectorDataProvider
{
	public Feature Feature => Features.BIM;
	private InspectorData _data;

	/// <summary>
	/// Caches the expanded pref for each header name so each pref is fetched only once.
	/// </summary>
	private readonly Dictionary<string, LocalPrefs.Bool> ExpandedCategories = new Dictionary<string, LocalPrefs.Bool> { };
	private const string LocalPrefsIdentifier = "BimPropertiesView";
	private const string Favourites = "Favourites";
	/// <summary>
	/// Joins category and attribute names in favourite keys and pref keys. GenerateFavoriteFields
	/// splits on it and accepts only exactly two parts, so a name containing this character is
	/// never shown as a favourite.
	/// </summary>
	private const char KeySeparator = (char)31;
	/// <summary>
	/// Entries are added lazily by GetFavoritePref for every attribute GenerateFields shows, so
	/// this can hold entries whose value is false.
	/// </summary>
	private readonly Dictionary<string, LocalPrefs.Bool> FavoriteAttributes = new Dictionary<string, LocalPrefs.Bool> { };

	private readonly ISubSelection SubSelection;

	public BimPropertiesInspectorDataProvider(ISubSelection subSelection)
	{
		this.SubSelection = subSelection;
	}

	public void Dispose()
	{
		this.SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;
	}

	private void OnSubSelectionChanged(ObjectSubSelection _)
	{
		Refresh();
	}

	private void Refresh()
	{
		if (_data == null)
			return;

		// Soft reset the provider data before invoking update.
		if (_data.TryGet<BimPropertiesInspectorData>(out var provider))
		{
			provider.Value.Properties = null;
		}

		ProvideData(_data);
		// As with the conflicts panel, only a component that existed before this call is
		// signalled.
		provider?.InvokeOnValueChanged();
	}

	public void ProvideData(InspectorData data)
	{
		_data = null;
		this.SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;

		if (data.Targets.TryGetOnlyOne(out var target) &&
			target is IProjectObject)
		{
			_data = data;
			GatherProperties();

			this.SubSelection.OnSubSelectionChanged.OnDelayedEvent += OnSubSelectionChanged;
		}
	}

	private void GatherProperties()
	{
		var provider = _data.GetOrCreate<BimPropertiesInspectorData>();

		var fields = new List<EventfulField>();

		var bimCategories = new List<BimCategory>();
		GetActiveSubSelection(out var subSelection, out var count);

		if (subSelection == null || count <= 0)
		{
			fields.Add(EventfulField.Create("Sub-select elements to view properties", new HeaderFieldData(null, false)));
		}
		else
		{
			// Pooled sets, released below. rootEntityIDs keeps every resolved id, while
			// uniqueEntityIDs skips hierarchy nodes whose entity id is int.MaxValue, so those are
			// listed but never gathered.
			var rootEntityIDs = ObjectPool.AcquireSet<int> ();
			var uniqueEntityIDs = ObjectPool.AcquireSet<int> ();

			foreach (var selectedId in subSelection.SelectedIds)
			{
				// Instance ids map through the model linker, other ids are looked up as hierarchy
				// nodes, and ids matching neither are skipped.
				if (this.SubSelection.IsInstanceId(selectedId))
				{
					var linker = subSelection.Target.ModelLinker;
					var entityId = linker.InstanceIdToEntityId(selectedId);

					rootEntityIDs.Add(entityId);
					uniqueEntityIDs.Add(entityId);
				}
				else if (subSelection.Target.TryGetHierarchyNode(selectedId, out var node))
				{
					var entityId = node.entityId;

					rootEntityIDs.Add(entityId);
					if(entityId != int.MaxValue)
						uniqueEntityIDs.Add(entityId);

				}
			}

			// this is when we have only one element selected either by sub select or main select
			if (uniqueEntityIDs.Count == 1)
			{
				var entityId = uniqueEntityIDs.First();
				// On failure the out list may be left null, which the ??= below guards against.
				subSelection.Target.TryGatherCategories(entityId, out bimCategories);
			}

			// when we have multiple elements selected, we want to show only the common attributes between them
			else if (uniqueEntityIDs.Count > 1)
			{
				// The first entity that yields categories seeds the dictionary; each later one
				// filters it. For example, Dims {W=1,H=2} and Dims {W=1,H=3} leave Dims {W=1}.
				var commonCategories = new Dictionary<string, BimCategory>();

				foreach (var entityId in uniqueEntityIDs)
				{
					if (subSelection.Target.TryGatherCategories(entityId, out var entityCategories))
					{
						if (commonCategories.Count == 0)
						{
							InitializeCommonCategories(commonCategories, entityCategories);
						}
						else
						{
							FilterCategoriesWithSharedValues(commonCategories, entityCategories);
						}
					}
				}

				// Drops categories left with no attributes.
				bimCategories = commonCategories.Values.Where((c) => !c.Attributes.IsNullOrEmpty()).ToList();
			}

			if (rootEntityIDs.Count > 0)
			{
				var entityPropertyIndex = 0;
				var entityProperties = new List<BimProperty>();
				// Shows at most 100 ids. After the 100th row the counter reaches 100, so a "Too
				// many to show" row is added and the loop stops. For 250 ids that gives 100 rows
				// plus the marker, under a header that still reads [250].
				foreach (var rootEntityID in rootEntityIDs)
				{
					entityProperties.Add(new BimProperty($"Entity ID [{entityPropertyIndex++}]", rootEntityID.ToString()));

					if (entityPropertyIndex >= 100)
					{
						entityProperties.Add(new BimProperty($"Too many to show", "..."));
						break;
					}
				}
				bimCategories ??= new List<BimCategory> { };
				bimCategories.Insert(0, new BimCategory($"Selected Entities [{rootEntityIDs.Count}]", entityProperties));
			}

			ObjectPool.Release (rootEntityIDs);
			ObjectPool.Release(uniqueEntityIDs);
		}

		// Category fields are added first; favourites are inserted at index 0 afterwards, so they
		// end up on top.
		if (!bimCategories.IsNullOrEmpty())
		{
			foreach (var category in bimCategories)
			{
				GenerateFields(category, fields);
			}

			if (!FavoriteAttributes.IsNullOrEmpty())
			{
				GenerateFavoriteFields(fields, bimCategories);
			}
		}

		provider.Value.Properties = fields.ToArray();
	}

	private void InitializeCommonCategories(Dictionary<string, BimCategory> commonCategories, List<BimCategory> entityCategories)
	{
		foreach (var entityCategory in entityCategories)
		{
			// A new category with a copied list, so that later filtering reassigns Attributes on
			// the copy rather than on the entity's own category.
			commonCategories[entityCategory.Name] = new BimCategory(entityCategory.Name, new List<BimProperty>(entityCategory.Attributes));
		}
	}

	private void FilterCategoriesWithSharedValues(Dictionary<string, BimCategory> commonCategories, List<BimCategory> entityCategories)
	{
		// Iterates a snapshot of the keys so that removing entries during the loop is allowed.
		foreach (var categoryName in commonCategories.Keys.ToList())
		{
			var matchingCategory = entityCategories.FirstOrDefault(c => c.Name == categoryName);

			if (matchingCategory == null)
			{
				commonCategories.Remove(categoryName);
				continue;
			}

			// Filter the attributes to keep only the common values in the category
			var categoryToFilter = commonCategories[categoryName]; // won't be null as we just iterated the dictionary keys.
			// An attribute survives only if this entity has one with the same name and the same
			// value.
			var commonAttributes = categoryToFilter.Attributes.Where(attr => matchingCategory.Attributes.Any(a => a.Name == attr.Name && a.Value == attr.Value)).ToList();

			if (!commonAttributes.IsNullOrEmpty())
			{
				commonCategories[categoryName].Attributes = commonAttributes;
			}
			else
			{
				commonCategories.Remove(categoryName);
			}
		}
	}



	private void GenerateFields(BimCategory category, List<EventfulField> fields)
	{
		// Headers start collapsed unless their pref was saved as expanded.
		var headerFieldData = new HeaderFieldData(CreateSetExpandedAction(category.Name), IsCategoryExpanded(category.Name));
		fields.Add(EventfulField.Create(category.Name, headerFieldData));

		foreach (var attribute in category.Attributes)
		{
			// For example, category "Dims" and attribute "W" give "Dims", separator, "W".
			var attributeKey = $"{category.Name}{KeySeparator}{attribute.Name}";
			// The call registers the key in FavoriteAttributes, which GenerateFavoriteFields later
			// walks.
			var favoritePref = GetFavoritePref(attributeKey);

			headerFieldData.Fields.Add(EventfulField.Create(attribute.Name, attribute.Value, false, () => ToggleFavorite(attributeKey)));
		}
	}

	private void GenerateFavoriteFields(List<EventfulField> fields, List<BimCategory> categories)
	{
		var headerFieldData = new HeaderFieldData(CreateSetExpandedAction(Favourites), IsCategoryExpanded(Favourites));

		var hasData = false;

		var favoritesCategoryNameToFields = ObjectPool.AcquireDictionary<string, HeaderFieldData>();

		foreach (var favoriteKey in FavoriteAttributes.Keys)
		{
			string categoryName;
			string attributeName;

			var favoriteAttributeBool = FavoriteAttributes[favoriteKey];
			// Only favourites switched on, and only those whose category and attribute exist in
			// the current result, are shown.
			if (favoriteAttributeBool.Value)
			{
				var split = favoriteKey.Split(KeySeparator);
				if (split.Length == 2) // category name and attribute name
				{
					categoryName = split[0];
					attributeName = split[1];

					var category = categories.Find(c => c.Name == categoryName);
					var attribute = category?.Attributes.Find(a => a.Name == attributeName);

					if (attribute != null)
					{
						if (!hasData)
						{
							// The Favourites header is inserted once, on the first match.
							fields.Insert(0, EventfulField.Create(Favourites, headerFieldData));
							hasData = true;
						}

						if (!favoritesCategoryNameToFields.TryGetValue(categoryName, out var favoriteCategoryHeader))
						{
							// Each favourite sub-header starts expanded, but toggling it writes
							// the same pref as the main header of that category.
							favoriteCategoryHeader = new HeaderFieldData(CreateSetExpandedAction(categoryName), true);
							headerFieldData.Fields.Add(EventfulField.Create(categoryName, favoriteCategoryHeader));
							favoritesCategoryNameToFields[categoryName] = favoriteCategoryHeader;
						}

						favoriteCategoryHeader.Fields.Add(EventfulField.Create(attributeName, attribute.Value, false, () => ToggleFavorite(favoriteKey)));
					}
				}
			}
		}

		ObjectPool.Release(favoritesCategoryNameToFields);
	}

	private Action<bool> CreateSetExpandedAction(string categoryName) => (expanded) => GetCategoryExpandedPref(categoryName).Value = expanded;

	private void GetActiveSubSelection(out ObjectSubSelection activeSubSelection, out int count)
	{
		activeSubSelection = null;
		count = 0;

		// Takes the first sub-selection with a non-zero id count; if none has ids, the outputs
		// stay null and 0.
		foreach (var subSelection in SubSelection)
		{
			var selectedCount = subSelection.SelectedIds.Count;
			if (selectedCount > 0)
			{
				activeSubSelection = subSelection;
				count = selectedCount;
				return;
			}
		}
	}

	private void ToggleFavorite(string attributeKey)
	{
		var favoritePref = GetFavoritePref(attributeKey);
		favoritePref.Value = !favoritePref.Value;

		// Rebuilds so that the attribute appears in or disappears from Favourites.
		Refresh();
	}

	private LocalPrefs.Bool GetFavoritePref(string attributeKey)
	{
		if (!FavoriteAttributes.TryGetValue(attributeKey, out var favorite))
		{
			// Defaults to false, so an attribute is not a favourite until toggled.
			FavoriteAttributes.Add(attributeKey, favorite = LocalPrefs.Bool.Get($"{LocalPrefsIdentifier}{KeySeparator}{Favourites}{KeySeparator}{attributeKey}", false));
		}

		return favorite;
	}

	private bool IsCategoryExpanded(string name) => GetCategoryExpandedPref(name).Value;

	private LocalPrefs.Bool GetCategoryExpandedPref(string name)
	{
		if (!ExpandedCategories.TryGetValue(name, out var expanded))
		{
			// Defaults to false, so categories start collapsed.
			ExpandedCategories.Add(name, expanded = LocalPrefs.Bool.Get($"{LocalPrefsIdentifier}{KeySeparator}{name}", false));
		}

		return expanded;
	}
}
