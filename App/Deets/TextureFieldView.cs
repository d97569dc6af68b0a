/*
 * Displays a texture with an edge offset and an aspect mode. The data carries the texture, a Rect
 * encoding the offsets and the fitter mode. The view writes them to a raw image, an offset rect
 * and an aspect ratio fitter when new data arrives. The Rect position holds offsetMin, and its
 * size holds offsetMax negated. For example, offsetMax (-5, -10) is stored as size (5, 10) and
 * restored as (-5, -10).
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Deets
{
    [Serializable]
    public class TextureFieldData : IDeetsInteractableData
    {
        [field: SerializeField] public Texture Texture { get; set; }
        [field: SerializeField] public Rect RectOffset { get; set; }
        [field: SerializeField] public AspectRatioFitter.AspectMode AspectMode { get; set; } = AspectRatioFitter.AspectMode.FitInParent;

        public TextureFieldData() { }
        public TextureFieldData(Texture texture, Rect rectOffset, AspectRatioFitter.AspectMode aspectMode)
        {
            Texture = texture;
            RectOffset = rectOffset;
            AspectMode = aspectMode;
        }

        /// <summary>
        /// Copies the fields into this instance, so holders of this reference see the new values.
        /// </summary>
        public void CopyFrom(TextureFieldData other)
        {
            Texture = other.Texture;
            RectOffset = other.RectOffset;
            AspectMode = other.AspectMode;
        }
    }

    public class TextureFieldView : FieldView<TextureFieldData>
    {
        [field: SerializeField] public RawImage Image { get; private set; }
        [field: SerializeField] public RectTransform OffsetRect { get; private set; }
        [field: SerializeField] public AspectRatioFitter Fitter { get; private set; }

        /// <summary>
        /// Reads the scene's current image, offsets and fitter mode back into the same Rect
        /// encoding that OnValueChangedTo writes.
        /// </summary>
        protected override TextureFieldData DefaultValue => new(
            texture: Image != null ? Image.texture : null,
            rectOffset: OffsetRect == null ? default : new Rect(OffsetRect.offsetMin, -OffsetRect.offsetMax),
            aspectMode: Fitter != null ? Fitter.aspectMode : AspectRatioFitter.AspectMode.FitInParent
        );

        protected override void OnValueChangedFrom(TextureFieldData from)
        {

        }
        protected override void OnValueChangedTo(TextureFieldData to)
        {
            // Null data leaves the image and offsets as they were.
            if (to == null) return;
            var offset = to.RectOffset;

            if (OffsetRect != null)
            {
                OffsetRect.offsetMin = offset.position;
                OffsetRect.offsetMax = -offset.size;
            }

            var tex = to.Texture;
            Image.texture = tex;
            // With no texture, the image is disabled and the fitter is left untouched.
            Image.enabled = tex != null;

            if (Image.enabled && Fitter != null)
            {
                // The ratio comes from the texture size: 1920 by 1080 gives about 1.78.
                Fitter.aspectRatio = tex.width / (float)tex.height;
                Fitter.aspectMode = to.AspectMode;
            }
        }
    }
}
