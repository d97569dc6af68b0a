/*
 * Holds an image and a content name for an image field. The image comes either from a ready Sprite
 * or from a Texture2D turned into a sprite that covers the whole texture with a centred pivot.
 */
using UnityEngine;

namespace Deets
{
    public class ImageFieldViewData : IDeetsInteractableData
    {
        public readonly Sprite Sprite;
        public readonly string ContentName;

        private ImageFieldViewData(string contentName)
        {
            ContentName = contentName;
        }

        public ImageFieldViewData(string contentName, Texture2D texture)
            : this(contentName)
        {
            // A null texture leaves Sprite null.
            if (texture != null)
            {
                Sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }

        public ImageFieldViewData(string contentName, Sprite sprite)
            : this(contentName)
        {
            Sprite = sprite;
        }
    }
}
