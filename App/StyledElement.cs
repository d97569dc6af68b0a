/*
 * Colours the Graphic on this GameObject from the theme's current colour sheet. The sheet key
 * comes from ColorConfig and depends on whether the linked Selectable is interactable, or is a
 * fixed dark colour while a linked toggle is on. The colour is recomputed on enable, whenever
 * ThemeController raises OnSheetChanged, and on each change of a linked Toggle when
 * ListenToSelectableToggleChanges is set. ThemeController is injected or else resolved through
 * Injector.TryResolve.
 */
using UnityEngine;
using UnityEngine.UI;

public class StyledElement : MonoBehaviour, IStyledElement
{
    [Header("Color Configuration")]
    public UIColorConfig ColorConfig;
    
    private Graphic _graphicElement;    
    
    #region Injects
    [Inject] public ThemeController ThemeController;
    #endregion

    #region Backing fields
    [field: Header("Selectable Element")] 
    [field: SerializeField] public Selectable SelectableElement { get; private set; }
    #endregion

    #region Properties - proper value
    [field: Header("Properties")]
    [field: SerializeField] public bool IgnoreOpacity { get; private set; }
    [field: SerializeField] public bool ListenToSelectableToggleChanges { get; private set; }
    #endregion

    protected virtual void Awake()
    {
        _graphicElement = GetComponent<Graphic>();

        if (ListenToSelectableToggleChanges && SelectableElement != null)
        {
            if (SelectableElement is Toggle toggle)
            {
                // Only a Unity Toggle is wired here; a ButtonToggle is read only when UpdateColor
                // runs for another reason.
                toggle.onValueChanged.AddListener(_ => UpdateColor());
            }
        }
    }

    protected virtual void OnEnable()
    {
        if (ThemeController == null)
        {
            ThemeController = Injector.TryResolve<ThemeController>();
        }

        UpdateColor();
    }
    
    protected virtual void Start()
    {
        if (ThemeController == null)
        {
            ThemeController = Injector.TryResolve<ThemeController>();
        }
        // Subscribed once in Start and removed only in OnDestroy, so a disabled element still
        // recolours on sheet changes.
        ThemeController.OnSheetChanged += UpdateColor;
    }

    protected virtual void OnDestroy()
    {
        if (ThemeController != null)
        {
            ThemeController.OnSheetChanged -= UpdateColor;
        }
    }

    public virtual void UpdateColor()
    {
        if (_graphicElement == null || ColorConfig == null)
        {
            return;
        }
        
        Color colour;
        
        if (ListenToSelectableToggleChanges && SelectableElement != null)
        {
            bool isOn = false;
            
            if (SelectableElement is Toggle toggle)
            {
                isOn = toggle.isOn;
            }
            else if (SelectableElement.TryGetComponent(out ButtonToggle buttonToggle))
            {
                isOn = buttonToggle.IsOn;
            }
            else
            {
                Log.Warning($"Selectable Element {SelectableElement.name} is listening to a selectable element that is not a Toggle or ButtonToggle");
            }
            
            // A toggled-on element uses UIElementDark whatever ColorConfig or interactability say,
            // so a disabled but on Toggle still shows the dark colour.
            if (isOn)
            {
                colour = ThemeController.CurrentColourSheet.GetColor(ElevationColors.UIElementDark);
            }
            else
            {
                colour = GetColorBasedOnInteractability(SelectableElement.interactable);
            }
        }
        else
        {
            // With no linked Selectable the element counts as interactable and
            // ColorConfig.InteractableColour is used.
            colour = GetColorBasedOnInteractability(SelectableElement?.interactable ?? true);
        }
        
        if (IgnoreOpacity)
        {
            // Keeps the Graphic's current alpha, e.g. a sheet colour with alpha 1 on an image at
            // alpha 0.5 stays at 0.5.
            colour.a = _graphicElement.color.a;
        }

        _graphicElement.color = colour;
    }
    
    private Color GetColorBasedOnInteractability(bool isInteractable)
    {
        if (ThemeController != null)
        {
            return ThemeController.CurrentColourSheet.GetColor(isInteractable ? 
                ColorConfig.InteractableColour : ColorConfig.NonInteractableColour);
        }

        return Color.white;
    }
}
