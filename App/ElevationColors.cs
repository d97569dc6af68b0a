/// <summary>
/// Named colour roles used across the interface, from selection and elevation levels to grid axis,
/// status colours and None.
/// </summary>
public enum ElevationColors
{
   SelectedColour,
   Elevation0,
   Elevation1,
   Elevation2,
   Elevation3,
   UIElementDark,
   ContrastColour,
   NonInteractableSelectedColour,
   ErrorColour,
   UIElementLight,
   OkayColour,
   DisabledText,
   GridX,
   GridY,
   GridZ,
   AccentColour,
   BadColour,
   GoodColour,
   None,
}
