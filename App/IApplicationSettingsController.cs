/*
 * Controls graphics quality and screen mode. Its properties hold the current GraphicsMode and
 * FullScreenMode, one setter method exists per choice, and OnGraphicsModeChanged reports quality
 * changes. It also sets resolution, clears data and handles the OSK toggle.
 */
using System;
using UnityEngine;

public interface IApplicationSettingsController {
   GraphicsMode CurrentGraphicsMode { get; set; }

   FullScreenMode CurrentFullScreenMode { get; set; }

   event Action<GraphicsMode> OnGraphicsModeChanged;

   void SetFullScreenMode();
   void SetWindowedFullScreenMode();
   void SetWindowedScreenMode();
   void SetLowGraphicsMode();
   void SetMedGraphicsMode();
   void SetHighGraphicsMode();
   void SetUltraGraphicsMode();
   void SetResolution(Resolution resolution);
   void OnClearDataButtonClicked();
   void OnOSKToggledOn();
}
