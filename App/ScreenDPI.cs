/*
 * Gives the screen DPI scaled by a stored multiplier. EnsureInRange clamps the multiplier to
 * 0.1–10 and passes it to PointerManager; the static constructor registers it on the setting.
 */
using UnityEngine;

public static class ScreenDPI
{
   public static readonly LocalPrefs.Float Multiplier;
   public static float Value => Screen.dpi * (float)Multiplier;

   static ScreenDPI()
   {
      Multiplier = LocalPrefs.Float.Get(nameof(Multiplier), 1);
      Multiplier.InvokeAndRegisterOnValueChanging(EnsureInRange);
      
   }

   static void EnsureInRange(ref float value)
   {
      value = Mathf.Clamp(value, 0.1f, 10f);
      PointerManager.ScreenDPIMultiplier = value;
   }
}
