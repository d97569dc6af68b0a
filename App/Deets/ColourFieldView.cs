/*
 * Tints Graphic with the colour value; without a Graphic, the default value is white.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Deets
{
    public class ColourFieldView : FieldView<Color>
    {
        [field: SerializeField] public Graphic Graphic { get; private set; }

        protected override Color DefaultValue => Graphic == null ? Color.white : Graphic.color;

        protected override void OnValueChangedFrom(Color from)
        {
        }

        protected override void OnValueChangedTo(Color to)
        {
            Graphic.color = to;
        }
    }
}
