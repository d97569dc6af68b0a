/*
 * Defines the data for an extra on/off toggle on a multi-action row and the view that shows it.
 * The view raises onValueChange with itself and the new state whenever its toggle changes. Its
 * setters either notify listeners or stay silent.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VALVIDEX.UI
{
    public class MultiActionItemToggleData : MultiActionItemBaseData
    {
        public Sprite SpriteOn;
        public Sprite SpriteOff;
        public bool IsOn;
        public MultiActionItemView.MultiToggleDelegate Delegate;
    }

    public class MultiActionItemToggleView : MonoBehaviour
    {
        [SerializeField] private Toggle _toggle;
        [SerializeField] private Image _imageOn;
        [SerializeField] private Image _imageOff;

        public event UnityAction<MultiActionItemToggleView, bool> onValueChange = (MultiActionItemToggleView maib, bool val) => { };

        private void Awake()
        {
            _toggle.onValueChanged.AddListener((bool isOn) => onValueChange(this, isOn));
        }

        /// <summary>
        /// Setting isOn through the property raises onValueChange when the value differs, so Set
        /// can notify listeners.
        /// </summary>
        public void Set(MultiActionItemToggleData toggleData)
        {
            SetSpriteOn(toggleData.SpriteOn);
            SetSpriteOff(toggleData.SpriteOff);
            _toggle.isOn = toggleData.IsOn;
        }

        public void SetSpriteOn(Sprite sprite)
        {
            _imageOn.sprite = sprite;
        }

        public void SetSpriteOff(Sprite sprite)
        {
            _imageOff.sprite = sprite;
        }

        /// <summary>
        /// Changes the toggle without raising onValueChange, then passes the new state to every
        /// GameObjectExtended under this object, inactive ones included.
        /// </summary>
        public void SetIsOn(bool isOn)
        {
            _toggle.SetIsOnWithoutNotify(isOn);

            var cList = GetComponentsInChildren<GameObjectExtended>(true);
            for (int i = 0; i < cList.Length; i++)
            {
                cList[i].SetInactive(isOn);
            }
        }

        /// <summary>
        /// Raises onValueChange when the value changes.
        /// </summary>
        public void SetIsOnWithNotify(bool isOn)
        {
            _toggle.isOn = isOn;
        }
    }
}
