/*
 * Two components mirror state from an IGisStatus service resolved through Injector: one copies the
 * attribution text into a TextMeshPro label, the other toggles an indicator behaviour from the
 * draw status. Each subscribes in Awake with InvokeAndRegisterOnValueChangedTo, so the current
 * value is applied at once and later changes follow, and unsubscribes in OnDestroy. When no
 * IGisStatus resolves, the target UI object is deactivated instead.
 */
using Esri.GameEngine.MapView;
using TMPro;
using UnityEngine;

public class GisAttributionText : MonoBehaviour
{
    [field: SerializeField]
    public TextMeshProUGUI AttributionTextUI { get; private set; }

    private void Awake()
    {
        if (Injector.TryResolve<IGisStatus>() is not {} gis)
        {
            AttributionTextUI.gameObject.SetActive(false);
            return;
        }

        gis.AttributionText.InvokeAndRegisterOnValueChangedTo(UpdateAttributionText);
    }

    private void OnDestroy()
    {
        // The service is resolved again here rather than kept from Awake; if none resolves, the
        // handler is left as it is.
        if (Injector.TryResolve<IGisStatus>() is not {} gis)
        {
            return;
        }
        
        gis.AttributionText.OnValueChangedTo -= UpdateAttributionText;
    }

    private void UpdateAttributionText(string attributionText)
    {
        AttributionTextUI.text = attributionText;
    }
}

public class GisDrawStatusIndicator : MonoBehaviour
{
    [field: SerializeField]
    public Behaviour Indicator { get; private set; }

    private void Awake()
    {
        if (Injector.TryResolve<IGisStatus>() is not {} gis)
        {
            // The indicator's whole GameObject is deactivated, not just the behaviour, so it stays
            // hidden whatever status would say.
            Indicator.gameObject.SetActive(false);
            return;
        }

        gis.DrawStatus.InvokeAndRegisterOnValueChangedTo(UpdateDrawStatus);
    }

    private void OnDestroy()
    {
        if (Injector.TryResolve<IGisStatus>() is not {} gis)
        {
            return;
        }

        gis.DrawStatus.OnValueChangedTo -= UpdateDrawStatus;
    }

    private void UpdateDrawStatus(ArcGISDrawStatus status)
    {
        // The indicator is disabled only when drawing has completed; every other status enables
        // it.
        Indicator.enabled = status != ArcGISDrawStatus.Completed;
    }
}
