/*
 * Shows a Color32 that may be mixed as an opaque swatch plus an alpha slider. The button opens a
 * popup picker seeded with the current colour, and every change in the picker is pushed into the
 * field through Eventful. The view keeps a reference to the picker while it is open, clears it
 * when the picker closes, and hides the picker if the view is destroyed first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Deets
{
    public class ColorPickerFieldView : FieldView<MixedValue<Color32>>
    {
        [field: SerializeField] public Button OpenPickerButton { get; private set; }
        [field: SerializeField] public Image ValueImage { get; private set; }
        [field: SerializeField] public Slider AlphaSlider { get; private set; }
        [field: SerializeField] public GameObject MixedIcon { get; private set; }

        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;
                OpenPickerButton.SetInteractable(base.FieldIsInteractable);
            }
        }

        public IColourPickerView ColourPickerView { get; private set; }
        /// <summary>
        /// Falls back to the swatch's current colour, or the default Color32 when there is no
        /// swatch.
        /// </summary>
        protected override MixedValue<Color32> DefaultValue => ValueImage == null ? default(Color32) : (Color32)ValueImage.color;

        protected override void Awake()
        {
            base.Awake();
            OpenPickerButton.onClick.AddListener(() =>
            {
                ColourPickerView = IPopupFactory<IColourPickerView>.Create();
                ColourPickerView.SetColor(Value.ValueOrDefault());
                ColourPickerView.OnColorChange.AddListener((color) =>
                {
                    Eventful.ReplaceMixedValue((Color32)color);
                });
                ColourPickerView.OnViewClosed.AddListener((_) =>
                {
                    ColourPickerView = null;
                });
            });
        }

        protected override void OnValueChangedFrom(MixedValue<Color32> from)
        {

        }

        protected override void OnValueChangedTo(MixedValue<Color32> to)
        {
            Color color = to.ValueOrDefault();
            // Draws the swatch fully opaque and shows transparency only on the alpha slider.
            ValueImage.color = new Color(color.r, color.g, color.b, 1);
            AlphaSlider.value = color.a;

            // A mixed value hides the swatch and the slider and shows the mixed icon instead.
            ValueImage.gameObject.SetActive(!to.IsMixed);
            AlphaSlider.gameObject.SetActive(!to.IsMixed);

            MixedIcon.SetActive(to.IsMixed);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Closes a picker that is still open so it does not outlive this view.
            if (!ColourPickerView.IsNullOrDestroyed(true))
                ColourPickerView.Hide();
        }
    }
}
