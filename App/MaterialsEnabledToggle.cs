/*
 * Binds a labelled toggle to the custom-materials preference while the component is enabled and
 * unbinds it when disabled, so the link exists only while the component is active.
 */
using Deets;
using UnityEngine;

public class MaterialsEnabledToggle : MonoBehaviour
{
    [field: SerializeField]
    public BinaryToggleField Toggle { get; private set; }

    protected virtual void OnEnable()
    {
        Toggle.Label.Text = "Custom Materials";
        Toggle.Toggle.Bind(MaterialPreferences.MaterialsEnabled);
    }

    protected virtual void OnDisable()
    {
        Toggle.Toggle.UnBind(MaterialPreferences.MaterialsEnabled);
    }
}
