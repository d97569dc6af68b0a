/*
 * Holds the two colour-sheet keys a styled element picks between by interactability.
 */
using System;

[Serializable]
public class UIColorConfig
{
    public ElevationColors InteractableColour;
    public ElevationColors NonInteractableColour;
}
