/*
 * Links a Toggle to two Showables. On shows the first, hides the second if set and disables the
 * hover component if set; off reverses all three. The handler runs only when the toggle's value
 * changes, and the first Showable must be set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VALVIDEX.UI
{
    [RequireComponent(typeof(Toggle))]
    public class ShowableShowToggle : MonoBehaviour
    {
        [SerializeField] private Showable _showShowable;
        [SerializeField] private Showable _hideShowable;
        [SerializeField] private ShowableShowOnHover _stopShowOnHover;

        void Awake()
        {
            GetComponent<Toggle>().onValueChanged.AddListener((bool isOn) =>
            {
                if (isOn)
                {
                    _showShowable.Show();
                    if (_hideShowable)
                    {
                        _hideShowable.Hide();
                    }
                    if (_stopShowOnHover)
                    {
                        _stopShowOnHover.enabled = false;
                    }
                }
                else
                {
                    _showShowable.Hide();
                    if (_hideShowable)
                    {
                        _hideShowable.Show();
                    }
                    if (_stopShowOnHover)
                    {
                        _stopShowOnHover.enabled = true;
                    }
                }
            });
        }
    }
}
