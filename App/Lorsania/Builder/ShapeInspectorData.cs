/*
 * Base panel data shared by every shape inspector: a shape field, an action list, a name input and
 * a colour. It also provides helpers that subclasses use to build text inputs and to bind numeric
 * distances to them.
 */
using Newtonsoft.Json;
using UnityEngine;
using Deets;

using LocalisationUnits;

namespace Lorsania.Builder
{
    public abstract class ShapeInspectorData : IInspectorItemData
    {
        public abstract string PanelName { get; }

        public InspectorPanelPriority PanelPriority => InspectorPanelPriority.Shape;

        [DisplayName("Shape")]
        public readonly EventfulValue<IShapeFieldData> Shape;

        [DisplayName("")]
        public readonly NamedActionList Actions = new();

        [DisplayName("Name")]
        public readonly EventfulValue<InputFieldData> Name = CreateEventfulInputFieldData("a Name", "Name");

        [DisplayName("Colour")]
        public readonly EventfulValue<MixedValue<Color32>> Color = new();

        public ShapeInspectorData(IShapeFieldData shape)
        {
            Shape = new(shape);
        }

        /// <summary>
        /// For example, ("a Name", "Name") gives the initial text "Name" and the placeholder "Enter
        /// a Name...".
        /// </summary>
        public static EventfulValue<InputFieldData> CreateEventfulInputFieldData(string name, string text = null)
        {
            return new(new(text, $"Enter {name}..."));
        }

        public static void BindDistanceInput(EventfulValue<MixedValue<float>> value, EventfulValue<InputFieldData> input)
        {
            // Shows the value using DisplayDistance and parses typed text with TryParseLocalised.
            value.Bind(input.Value.Text, a => Displaying.DisplayDistance(a), Parsing.TryParseLocalised);

            // Rewrites the incoming value by reference, so any single value below 0.01 becomes
            // 0.01. A mixed value is left as it is.
            value.OnValueChanging += (ref MixedValue<float> mixed) =>
            {
                if (mixed.TryGetValue(out float f))
                {
                    if (f < .01f) mixed = .01f;
                }
            };
        }
    }
}
