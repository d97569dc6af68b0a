/*
 * Mirrors the global two-sided BIM material setting in a binary toggle and writes user changes
 * back. The toggle is seeded from the controller's current settings, and each change is applied to
 * a clone that is then passed to SetSettings.
 */
using Deets;
using UnityEngine;

public class DoubleSidedMaterialsToggle :  MonoBehaviour
{
    [Inject]
    public readonly IGlobalMaterialSettingsController GlobalMaterialSettingsController;

    [field: SerializeField]
    public BinaryToggleField UseTwoSidedBimMaterials { get; private set; }

    protected virtual void Awake()
    {
        // The toggle is seeded before the handler is attached, so this initial assignment does not
        // write the setting back.
        UseTwoSidedBimMaterials.Value.Value.Value = GlobalMaterialSettingsController.Settings.Value.useTwoSidedBimMaterials;    
        UseTwoSidedBimMaterials.Value.Value.OnValueChangedTo += OnValueChangedTo;
        
        UseTwoSidedBimMaterials.Value.DataIsInteractable.Value = Features.Materials.CanWrite;
    }

    protected virtual void OnDestroy()
    {
        UseTwoSidedBimMaterials.Value.Value.OnValueChangedTo -= OnValueChangedTo;
    }

    private void OnValueChangedTo(MixedValue<bool> to)
    {
        to.TryGetValue(out bool value);

        // A copy is edited so the controller's current settings object stays unchanged until
        // SetSettings receives the new data.
        GlobalMaterialSettingsData data = GlobalMaterialSettingsController.Settings.Value.Clone();
        data.useTwoSidedBimMaterials = value;
        GlobalMaterialSettingsController.SetSettings(data);
    }
}
