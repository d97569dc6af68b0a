/*
 * Shared interactive menu state with an active mode flag.
 */
using System;

public interface IInteractiveMenuData {
   EventfulValue<bool> InteractiveModeActive { get; }

   event Action OnResetToggles;
   event Action<InteractiveToggle> OnInteractiveClicked;
   event Action<InteractiveToggle, VbTransform> OnInteractiveDropped;

   /// <summary>
   /// Each method pairs with an event, so clicks, drops at a transform and toggle resets reach the
   /// listeners.
   /// </summary>
   void InteractiveClicked(InteractiveToggle interactive);
   void InteractiveDropped(InteractiveToggle interactive, VbTransform vbTransform);
   void ResetToggles();
}
