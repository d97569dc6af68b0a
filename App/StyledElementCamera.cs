/*
 * Sets a Camera's background to the current sheet's colour for ColorConfig.InteractableColour,
 * refreshing on enable and whenever ThemeController raises OnSheetChanged; ThemeController is
 * injected or resolved through Injector.TryResolve.
 */
using UnityEngine;

public class StyledElementCamera : MonoBehaviour
{
    [Header("Color Configuration")]
    public UIColorConfig ColorConfig;
    
    #region Injects
    [Inject] public ThemeController ThemeController;
    #endregion

    #region Backing fields
    [field: SerializeField] public Camera Camera { get; private set; } 
    #endregion

    private void OnEnable()
    {
        if (ThemeController == null)
        {
            ThemeController = Injector.TryResolve<ThemeController>();
        }

        UpdateColor();
    }
    
    private void Start()
    {
        if (ThemeController == null)
        {
            ThemeController = Injector.TryResolve<ThemeController>();
        }
        ThemeController.OnSheetChanged += UpdateColor;
    }

    private void OnDestroy()
    {
        if (ThemeController != null)
        {
            ThemeController.OnSheetChanged -= UpdateColor;
        }
    }
    

    public virtual void UpdateColor()
    {
        if (Camera == null)
        {
            return;
        }

        // Only InteractableColour is read, so NonInteractableColour has no effect on the camera.
        Camera.backgroundColor = ThemeController.CurrentColourSheet.GetColor(ColorConfig.InteractableColour);
    }
}
