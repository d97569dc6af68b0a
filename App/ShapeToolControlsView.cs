/*
 * A panel of buttons and a mode toggle for whichever shape tool is current. Clicks go to the
 * controller's current tool, or cancel it, and the toggle writes the shared Mode value. The panel
 * also listens to shared state. IsToolActive shows or hides the whole object, a mode change
 * refreshes the toggle and the delete label, and shape or point-selection changes queue a deferred
 * refresh of the delete, close and accept buttons. Awake subscribes to the shared state events and
 * OnDestroy removes the same handlers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Deets;

public class ShapeToolControlsView : MonoBehaviour
{
	[field: SerializeField]
	public TBToggleBinary ModeToggle { get; private set; }
	[field: SerializeField]
	public LabelledButton CloseButton { get; private set; }
	[field: SerializeField]
	public LabelledButton AcceptButton { get; private set; }
	[field: SerializeField]
	public LabelledButton CancelButton { get; private set; }
	[field: SerializeField]
	public LabelledButton DeleteButton { get; private set; }
	[field: SerializeField]
	public GameObject CloseButtonGameObject { get; private set; }
	[field: SerializeField]
	public GameObject AcceptButtonGameObject { get; private set; }
	[field: SerializeField]
	public GameObject DeleteButtonGameObject { get; private set; }
	/// <summary>
	/// An empty or null text hides the delete button.
	/// </summary>
	public string DeleteText
	{
		get => DeleteButton.Text;
		private set
		{
			DeleteButton.Text = value;
			DeleteButtonGameObject.SetActive(!string.IsNullOrEmpty(value));
		}
	}

	[Inject] public readonly IShapeToolState      State;
	[Inject] public readonly IShapeToolSelection  Selection;
	[Inject] public readonly IToolController      ToolController;

	protected virtual void Awake()
	{
		ModeToggle.onValueChanged.AddListener(OnModeToggled);
		
		CloseButton.OnClick  += CloseLoop;
		AcceptButton.OnClick += CompleteCurrentTool;
		CancelButton.OnClick += ToolController.CancelTool;
		DeleteButton.OnClick += OnDeleteClicked;

		State.IsToolActive.InvokeAndRegisterOnValueChangedTo(gameObject.SetActive);
		State.Mode.OnValueChanged   += OnModeChanged;
		State.Shape.OnValueChanged  += DelayedRefreshOptionalButtons;
		Selection.Points.OnCollectionModified += DelayedRefreshOptionalButtons;

		// The subscription only reacts to later changes, so this call makes the toggle and delete
		// label match the mode the panel starts in.
		OnModeChanged();
	}

	protected virtual void OnDestroy()
	{
		State.IsToolActive.OnValueChangedTo -= gameObject.SetActive;
		State.Mode.OnValueChanged           -= OnModeChanged;
		State.Shape.OnValueChanged          -= DelayedRefreshOptionalButtons;
		Selection.Points.OnCollectionModified -= DelayedRefreshOptionalButtons;
	}

	/// <summary>
	/// If the mode change is vetoed (Edit needs two placed points), the toggle is reset on the next
	/// delayed call to match the real mode.
	/// </summary>
	void OnModeToggled(bool isOn)
	{
		var mode = isOn ? ShapeTool.ToolMode.Edit : ShapeTool.ToolMode.Draw;
		if (!State.Mode.TrySetValue(mode))
		{
			DelayCall.AddUnique(() =>
			{
				RefreshModeToggle();
				// Setting isOn alone does not recolour the toggle, so its colours are refreshed
				// after the state is restored.
				ModeToggle.UpdateColours();
			});
		}
	}
	
	void OnModeChanged()
	{
		RefreshModeToggle();
		RefreshDeleteButton();
	}

	void RefreshModeToggle()
	{
		ModeToggle.isOn = State.Mode.Value == ShapeTool.ToolMode.Edit;
	}

	/// <summary>
	/// Shape and selection changes can fire several times in a row. AddUnique folds them into a
	/// single refresh.
	/// </summary>
	void DelayedRefreshOptionalButtons()
	{
		DelayCall.AddUnique(RefreshOptionalButtons);
	}

	void RefreshOptionalButtons()
	{
		RefreshDeleteButton();
		RefreshAcceptButtons();
	}

	/// <summary>
	/// Buttons are only refreshed while the tool is active; otherwise the whole view is hidden.
	/// </summary>
	void RefreshAcceptButtons()
	{
		if (!State.IsToolActive.Value) return;

		var currentTool = ToolController.CurrentTool;
		// The button rules come from the current tool. With the base ShapeTool rules, two placed
		// points show only Accept, and a third point that differs from the first also shows Close.
		CloseButtonGameObject .SetActive(currentTool != null && currentTool.CanCloseLoop);
		AcceptButtonGameObject.SetActive(currentTool != null && currentTool.CanCompleteShape);
	}
	
	void CloseLoop()
	{
		ToolController.CurrentTool?.CloseLoop();
	}

	void CompleteCurrentTool()
	{
		ToolController.CurrentTool?.CompleteTool();
	}

	void RefreshDeleteButton()
	{
		if (!State.IsToolActive.Value) return;

		switch (State.Mode.Value)
		{
		case ShapeTool.ToolMode.Draw:
			var shape = State.Shape.Value;
			// In Draw mode the label appears as soon as the shape holds any position, including
			// the temporary cursor point.
			DeleteText = shape == null || shape.Positions.IsNullOrEmpty()
				? null
				: "Delete Last Point";
			break;
			
		case ShapeTool.ToolMode.Edit:
			// For example, three selected points give "Delete 3 Points", and an empty selection
			// hides the button.
			DeleteText = Selection.Points.Count == 1 ? "Delete Selected Point"
			           : Selection.Points.Count > 1  ? $"Delete {Selection.Points.Count} Points"
			                                           : null;
			break;

		default:
			// Only Draw and Edit are handled; any other mode value throws.
			throw Unhandled.GetUnhandledException(State.Mode.Value);
		}
	}

	void OnDeleteClicked()
	{
		var currentTool = ToolController.CurrentTool;
		if (currentTool == null) return;
		
		// This follows the same mode split as RefreshDeleteButton, so the action always matches
		// the label shown.
		switch (State.Mode.Value)
		{
		case ShapeTool.ToolMode.Draw:
			currentTool.RemoveLastPoint();
			break;
			
		case ShapeTool.ToolMode.Edit:
			currentTool.DeleteSelectedPoints();
			break;

		default:
			throw Unhandled.GetUnhandledException(State.Mode.Value);
		}
	}
}
