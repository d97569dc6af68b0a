/// <summary>
/// A links view that exposes search set, manual and IFC editors, adds rows of string values for
/// each kind, and clears all rows together.
/// </summary>
public interface IBimLinksView :IComponent {
	ISearchSetBimLinksView SearchSetLinksEditor { get; }
	IManualBimLinksView ManualLinksEditor { get; }
	IIfcBimLinksView IFCLinksEditor { get; }

	void AddSearchSetItem(params string[] values);
	void AddManualItem(params string[] values);
	void AddIFCItem(params string[] values);
	void ClearBimLinkItems();
}
