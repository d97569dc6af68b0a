/*
 * On click, shows one Showable, hides another if one is set, and disables the hover component if
 * one is set, so its timers stop and it cannot hide the panel just opened. The Showable to show
 * must be set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VALVIDEX.UI
{
    [RequireComponent(typeof(Button))]
    public class ShowableShowButton : MonoBehaviour
    {
        [SerializeField] private Showable _showShowable;
        [SerializeField] private Showable _hideShowable;
        [SerializeField] private ShowableShowOnHover _stopShowOnHover;

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() =>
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
            });
        }
    }
}
