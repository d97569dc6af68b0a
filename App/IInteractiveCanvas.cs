/// <summary>
/// A canvas that shows an interactive's options, toggles its docked panel, and hides.
/// </summary>
public interface IInteractiveCanvas {
   void ShowOptions(IInteractive interactive);
   void ToggleDockedPanel();

   void Hide();
}
