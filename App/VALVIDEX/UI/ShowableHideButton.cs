/*
 * On click, hides one Showable, shows another if one is set, and enables the hover component if
 * one is set, so hovering can bring the hidden panel back. The Showable to hide must be set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VALVIDEX.UI
{
    [RequireComponent(typeof(Button))]
    public class ShowableHideButton : MonoBehaviour
    {
        [SerializeField] private Showable _hideShowable;
        [SerializeField] private Showable _showShowable;
        [SerializeField] private ShowableShowOnHover _startShowOnHover;

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() =>
            {
                _hideShowable.Hide();
                if (_showShowable)
                {
                    _showShowable.Show();
                }
                if (_startShowOnHover)
                {
                    _startShowOnHover.enabled = true;
                }
            });
        }
    }
}
