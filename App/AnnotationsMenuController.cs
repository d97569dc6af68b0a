/*
 * Lists annotations in a multi-selection menu. It offers All and In Task filters, colour, name and
 * updated-date sorters, and a create action that opens the scene view and starts placement.
 * RefreshItems rebuilds every item from Annotations.Values. It runs once in the constructor and
 * again whenever the annotation collection or the active task changes. Each item carries the
 * annotation's colour, which the hue sorter reads.
 */
using VALVIDEX.Controller;
using System;
using UnityEngine;

public class AnnotationsMenuController : SelectableMenuController
{
	public readonly IAnnotations Annotations;
	public readonly IActiveTask ActiveTask;
	public readonly AnnotationController.IObjectPlacement Placement;

	public override bool SupportsMultiSelection => true;

	public AnnotationsMenuController(IAnnotations annotations, IActiveTask activeTask, ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController, AnnotationController.IObjectPlacement placement) : base(model, selection, selectionTypeController)
	{
		Annotations = annotations;
		ActiveTask = activeTask;
		Placement = placement;

		InitializeActions();
		InitializeToggles();
		InitializeSorters();

		Annotations.OnCollectionModified += RefreshItems;
		// The In Task filter depends on ActiveTask.Value, so the list is rebuilt when the task
		// changes.
		ActiveTask.OnValueChanged += RefreshItems;
		RefreshItems();
	}

	public override void Dispose()
	{
		base.Dispose();
		Annotations.OnCollectionModified -= RefreshItems;
		ActiveTask.OnValueChanged -= RefreshItems;
	}

	private void InitializeActions()
	{
		var placeAnnotation = new NamedAction("Create Annotation", PlaceNewAnnotation);
		FeatureEnforcer.Enforce(Features.Annotations, ref placeAnnotation);

		Model.Actions.SetContents(placeAnnotation);
	}

	private void PlaceNewAnnotation()
	{
		SceneView.Open();
		Placement.PlaceNewAnnotation();
	}

	private void InitializeSorters()
	{
		if (Model.Sorters.Count > 0)
			return;

		var byHue = new MenuComparer("Colour", CompareByHue);
		var byName = MenuComparer.CreateNameComparer();
		var byDate = MenuComparer.Create<AnnotationPC>("Updated", (a, b) => (a.updatedDate.CompareTo(b.updatedDate)));

		Model.Sorters.SetContents(new[] { byHue, byName, byDate });
	}

	private void InitializeToggles()
	{
		if (Model.Toggles.Count > 0)
			return;

		var allFilter = ToggleFilter.CreateAllFilter();
		var inTaskFilter = ToggleFilter.Create<AnnotationPC>("In Task", (item) => IsAnnotationInTask(item, ActiveTask.Value));

		Model.Toggles.SetContents(new[] { allFilter, inTaskFilter });
	}

	private bool IsAnnotationInTask(AnnotationPC annotation, ProgrammeTask task)
	{
		// With no active task this returns false, so the In Task filter then matches no
		// annotation.
		return task != null && annotation.taskIds.Contains(task.UniqueId);
	}

	private static int CompareByHue(SelectableMenuItemData a, SelectableMenuItemData b)
	{
		// Only hue is compared, so saturation and value are dropped: red (0), green (about 0.33)
		// and blue (about 0.67) sort in that order, and white, grey and black have hue 0 and sort
		// with red.
		Color.RGBToHSV(a.Colour, out float hueA, out _, out _);
		Color.RGBToHSV(b.Colour, out float hueB, out _, out _);

		return hueA.CompareTo(hueB);
	}

	private void RefreshItems()
	{
		ClearItems();

		foreach (AnnotationPC annotation in Annotations.Values)
		{
			AddItem(annotation);
		}

		Model.Items.SetContents(Items);
	}

	private void AddItem(AnnotationPC annotation)
	{
		var item = new SelectableMenuItemData(annotation.title, null, selectable: annotation, isSelected: IsSelected(annotation));
		item.Colour.Value = annotation.color.ToColor();
		item.OnClick += OnDataClick;
		item.OnDoubleClick += OnDataDoubleClick;
		Items.Add(item);
	}
}
