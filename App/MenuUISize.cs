/*
 * Binds a 0 to 1 slider to a saved float that scales the menu's UI, defaulting to the maximum of
 * 1.
 */
using Lorsania.Unity;
using UnityEngine;
using UnityEngine.UI;

public class MenuUISize : MonoBehaviour
{
    private const float _maxUIMultiplier = 1f;

    public LocalPrefs.ILocalPref<float> UISize { get; set; }
    [field: SerializeField] public Slider UISizeSlider { get; private set; }
    
    public void InitializePrefs()
    {
        UISizeSlider.minValue = 0f;
        UISizeSlider.maxValue = 1f;
        UISizeSlider.wholeNumbers = false;
        // The key is built from the parent object's name, so each differently named parent stores
        // its own size.
        UISize = LocalPrefs.Float.Get(transform.parent.name + "UISize", _maxUIMultiplier);

        UISizeSlider.Bind(UISize);
    }

    protected virtual void OnDestroy()
    {
        UISizeSlider.UnBind(UISize);
    }
}
