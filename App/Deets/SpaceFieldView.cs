/*
 * Fills vertical layout space: Set gives its layout element the same preferred and minimum height
 * and returns the view for chaining.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Deets
{
    public class SpaceFieldView : FieldView, ISpaceFieldView
    {
        [field: SerializeField] public LayoutElement LayoutElement { get; private set; }
        public virtual ISpaceFieldView Set(float height)
        {
            LayoutElement.preferredHeight = height;
            LayoutElement.minHeight = height;
            return this;
        }
    }
}
