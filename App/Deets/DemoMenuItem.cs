/*
 * Holds one menu entry's name, icon and observable description, and formats all three in ToString.
 */
using UnityEngine;

namespace Deets
{
    public class DemoMenuItem : IItemData
    {
        public readonly EventfulValue<string> Description = new();
        public string        name;

        public readonly Texture2D Icon;
        
        public DemoMenuItem(string name, Texture2D icon, string description)
        {
            this.name       = name;
            this.Icon        = icon;
            // Set in the constructor, before any handler can be attached, so no handler sees this
            // first value.
            Description.Value = description;
        }
        
        public override string ToString()
        {
            return $"{nameof(DemoMenuItem)}({name}, {Icon}, {Description})";
        }
    }
}
