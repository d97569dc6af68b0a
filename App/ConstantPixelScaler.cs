/*
 * Keeps a CanvasScaler in Constant Pixel Size mode at the scale factor held in the GUIScaling
 * preference, applying it once in Awake and again each time the preference raises OnValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
public class ConstantPixelScaler : MonoBehaviour
{
    #region Injects
    [Inject] private readonly IApplicationPreferences ApplicationPreferences;
    #endregion
    
    private CanvasScaler _canvasScaler;
    
    protected virtual void Awake()
    {
        _canvasScaler = GetComponent<CanvasScaler>();
        
        // Any other scale mode logs and returns before subscribing, so the preference is never
        // applied to that canvas.
        if (_canvasScaler.uiScaleMode != CanvasScaler.ScaleMode.ConstantPixelSize)
        {
            Debug.Log("UI not set to Constant Pixel Size, but has ConstantPixelScaler", this);
            return;
        }

        ApplicationPreferences.GUIScaling.OnValueChanged += RecalculateScaleFactor;
        RecalculateScaleFactor();
    }
    
    protected virtual void OnDestroy()
    {
        ApplicationPreferences.GUIScaling.OnValueChanged -= RecalculateScaleFactor;
    }

    private void RecalculateScaleFactor()
    {
        _canvasScaler.scaleFactor = ApplicationPreferences.GUIScaling.Value;
    }
}
