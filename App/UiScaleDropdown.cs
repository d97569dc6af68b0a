/*
 * Binds a dropdown to the GUI scaling preference through two parallel arrays, where label i names
 * multiplier i. The binding is created in Awake and disposed in OnDestroy.
 */
using TMPro;
using UnityEngine;
using Deets;
using Zenject;

public class UiScaleDropdown : MonoBehaviour
{
    public static readonly string[] Labels = {
        "50%", "75%", "100%", "125%", "150%", "175%",
        "200%", "225%", "250%", "275%", "300%", "350%"
    };

    /// <summary>
    /// Must match Labels in length and order; every value lies inside the preference's 0.5 to 5
    /// clamp, so a choice is never altered.
    /// </summary>
    public static readonly float[] Multipliers = {
        0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f,
        2f, 2.25f, 2.5f, 2.75f, 3f, 3.5f
    };

    [field: SerializeField] public TMP_Dropdown Dropdown { get; private set; }
    [Inject] public readonly IApplicationPreferences ApplicationPrefs;

    private DropdownBinding<float> _binding;

    protected virtual void Awake()
    {
        _binding = new DropdownBinding<float>(Dropdown, ApplicationPrefs.GUIScaling, Multipliers, Labels);
    }

    protected virtual void OnDestroy()
    {
        _binding.Dispose();
    }
}
