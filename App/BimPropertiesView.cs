/*
 * Shows BIM categories as collapsible rows: each category takes a parent row from the Items pool
 * and gets one newly instantiated child per property. Each category's expanded state is stored in
 * a LocalPrefs bool keyed by category name and cached in ExpandedCategories, so later lookups
 * reuse the same pref object. Both show methods clear the previous rows first, and disabling the
 * view raises OnCancelOnce.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class BimPropertiesView : DeferCallsUntilEnabledBehaviour, IBimPropertiesViewPC, IBimPropertiesView
{
	/// <summary>
	/// The empty delegate lets OnDisable invoke the event without a null check.
	/// </summary>
	public event System.Action OnCancelOnce = delegate { };
	readonly ActivePrefabPool<TBNodeItemParent> Items = new ActivePrefabPool<TBNodeItemParent>();

	readonly Dictionary<string, LocalPrefs.Bool> ExpandedCategories = new Dictionary<string, LocalPrefs.Bool>();

	[field: SerializeField] public Transform ContentRoot { get; private set; }
	[field: SerializeField] public TBNodeItemParent RootItemTemplate { get; private set; }
	[field: SerializeField] public TBNodeItemAttributeValue ChildTemplateItem { get; private set; }
	public Color CurrentColor { get; private set; }

	protected virtual void
		OnDisable()
	{
		OnCancelOnce();
	}

	protected virtual void
		OnDestroy()
	{
		Items.Dispose();
	}

	public void ShowCategories(List<BimCategory> categories)
	{
		// The prefab is assigned before clearing so the pool draws from the root template.
		Items.Prefab = RootItemTemplate;
		ClearView();

		foreach (var category in categories) {
			AddCategory(category.Name, category.Attributes);
		}
	}

	public void ShowSubSelectionCount(int count)
	{
		Items.Prefab = RootItemTemplate;
		ClearView();

		// Writing the pref before AddCategory makes this category open even if the user collapsed
		// it earlier.
		SetCategoryExpanded("Sub-Objects Selected", true);

		AddCategory("Sub-Objects Selected", new List<BimProperty> { new BimProperty("Count", count.ToString()) });
	}

	private void AddCategory(string name, List<BimProperty> properties)
	{
		var item = Items.Acquire(ContentRoot);
		item.SetLabel(name);

		foreach (var property in properties) {
			var propertyItem = Instantiate(ChildTemplateItem);
			propertyItem.SetLabel(property.Name);
			propertyItem.SetValue(property.Value);
			item.AddChild(propertyItem);
		}

		// The listener is attached after isOn is set, so this listener does not receive the
		// initial assignment.
		item.CollapsableToggle.isOn = IsCategoryExpanded(name);
		item.CollapsableToggle.onValueChanged.AddListener(value => SetCategoryExpanded(name, value));
	}

	bool IsCategoryExpanded(string name)
	{
		return GetCategoryExpandedPref(name).Value;
	}

	void SetCategoryExpanded(string name, bool isExpanded)
	{
		GetCategoryExpandedPref(name).Value = isExpanded;
	}

	LocalPrefs.Bool GetCategoryExpandedPref(string name)
	{
		if (!ExpandedCategories.TryGetValue(name, out var pref)) {
			// For example, the category "Geometry" uses the key "BimPropertiesView.Geometry", and
			// it defaults to collapsed.
			ExpandedCategories.Add(name, pref = LocalPrefs.Bool.Get($"BimPropertiesView.{name}", false));
		}

		return pref;
	}

	public void ClearView()
	{
		// Children are cleared before release, so each parent row goes back to the pool empty.
		foreach (var categoryItem in Items.ActiveItems) {
			categoryItem.ClearChildren();
		}

		Items.ReleaseAllAndClear();
	}
}
