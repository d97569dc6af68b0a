/*
 * Browses importable items from a data source. It signs in or out, opens folders, lists items in
 * CurrentImportables, and wraps loading with pre and post actions.
 */
using VALVIDEX.Controller;

public interface IDataSourceViewController {
	event System.Action OnBreadCrumbed;
	EventfulValue<bool> SignedIn { get; }
	EventfulList<Importable> CurrentImportables { get; }

	void AccessFolder(ImportableFolder folder);
	void SetPreAndPostLoadingAction(System.Action preAction, System.Action postAction);
	void SignIn();
	void SignOut();
	/// <summary>
	/// Breadcrumb navigation is reported through OnBreadCrumbed.
	/// </summary>
	void SetBreadCrumbActive(bool isActive);
}
