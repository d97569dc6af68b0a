/// <summary>
/// Allows to process the users input to determine the current selection mode.
/// </summary>
public class KeyboardSelectionTypeController : ISelectionTypeController
{
	public readonly IModifierKeys ModifierKeys;

	public KeyboardSelectionTypeController(IModifierKeys modifierKeys)
	{
		ModifierKeys = modifierKeys;
	}

	/// <summary>
	/// Whether the current input has toggled this selection.
	/// </summary>
	public bool IsToggle => ModifierKeys.Control;

	/// <summary>
	/// Whether the current input has added this selection.
	/// </summary>
	public bool IsAdd => ModifierKeys.Shift;

	/// <summary>
	/// The type of selection.
	/// </summary>
	public SelectionType CurrentType
	{
		get
		{
			// Control and Shift together remove a range, Control alone toggles, Shift alone adds a
			// range, and no modifier replaces the selection.
			if (IsToggle)
			{
				if (IsAdd)
				{
					return SelectionType.RemoveRange;
				}
				return SelectionType.Toggle;
			}

			if (IsAdd)
			{
				return SelectionType.AddRange;
			}

			return SelectionType.Set;
		}
	}
}
