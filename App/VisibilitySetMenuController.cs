/*
 * Lists the active AR view's visibility sets in a selectable menu, with word filtering turned off
 * on the model. Items are rebuilt from CurrentVisibilitySets whenever that collection changes, and
 * Dispose removes that subscription.
 */
using VALVIDEX.Controller;
using System;
using UnityEngine;

public class VisibilitySetMenuController : SelectableMenuController, IDisposable
{
	public readonly IActiveArView ActiveArView;

	public VisibilitySetMenuController(ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController, IActiveArView activeArView) : base(model, selection, selectionTypeController)
	{
		model.IsWordFilterEnabled.Value = false;

		this.ActiveArView = activeArView;
		ActiveArView.CurrentVisibilitySets.OnCollectionModified += RefreshItems;
	}

	public override void Dispose()
	{
		base.Dispose();
		ActiveArView.CurrentVisibilitySets.OnCollectionModified -= RefreshItems;
	}

	private void RefreshItems()
	{
		ClearItems();

		foreach (VisibilitySet visibilitySet in ActiveArView.CurrentVisibilitySets)
		{
			AddItem(visibilitySet);
		}

		Model.Items.SetContents(Items);
	}

	private void AddItem(VisibilitySet visibilitySet)
	{
		// Unsupported sets show only "Unsupported"; others show quality and element text in the
		// form "<Quality> Quality | <ElementsString> Elements".
		string subheading = visibilitySet.IsUnsupported
			? "Unsupported"
			: $"{visibilitySet.Quality} Quality | {visibilitySet.ElementsString} Elements";

		IThumbnail thumbnail = null;
		// No thumbnail is passed, and the row is titled with the project object name.
		var item = new SelectableMenuItemData(thumbnail, visibilitySet.projectObjectName, subheading, visibilitySet, IsSelected(visibilitySet));
		item.OnClick += OnDataClick;
		item.OnDoubleClick += OnDataDoubleClick;
		Items.Add(item);
	}
}
