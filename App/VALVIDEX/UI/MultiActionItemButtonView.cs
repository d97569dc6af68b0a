/*
 * Defines the data for an extra button on a multi-action row and the view that shows it. The view
 * copies the sprite from the data. When its button is pressed it raises onClick with itself, so
 * the owning row can tell which button was used.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VALVIDEX.UI
{
    public class MultiActionItemButtonData : MultiActionItemBaseData
    {
        public Sprite Sprite;
        public MultiActionItemView.MultiButtonDelegate Delegate;
    }

    public class MultiActionItemButtonView : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _image;

        /// <summary>
        /// Starts with an empty handler, so a click with no subscriber does nothing.
        /// </summary>
        public event UnityAction<MultiActionItemButtonView> onClick = (MultiActionItemButtonView maib) => { };

        private void Awake()
        {
            _button.onClick.AddListener(() => onClick(this));
        }

        public void Set(MultiActionItemButtonData buttonData)
        {
            SetSprite(buttonData.Sprite);
        }

        public void SetSprite(Sprite sprite)
        {
            _image.sprite = sprite;
        }
    }
}
