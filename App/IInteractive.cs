/// <summary>
/// An interactive object shown at a transform, with options, a movement lock, position reset and
/// mouse Y inversion.
/// </summary>
public interface IInteractive {
   string[] Options { get; }

   bool IsMovementLocked { get; }

   void Show(VbTransform vbTransform);

   void Hide();

   void ResetPositions();

   void InvertMouseY(bool isInverted);
}
