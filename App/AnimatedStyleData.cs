/*
 * Holds the inspector data shared by animated visualisation styles: preview and duration sliders,
 * start and end colours, and a vector-field action list. Subclasses name their vector through the
 * two abstract members.
 */
using Deets;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class AnimatedStyleData : BimLinksVisualisationStyleData
{
    public readonly EventfulValue<SliderData> Preview = new(new SliderData(0, 100, 100, SliderWrapMode.Clamped, true));
    public readonly EventfulValue<SliderData> TaskDuration = new(new SliderData(0, 100, 100, SliderWrapMode.Clamped, true));

    public readonly EventfulValue<MixedValue<Color32>> StartColour = new();
    public readonly EventfulValue<MixedValue<Color32>> EndColour = new();

    [DisplayName("Vector Field")]
    public readonly NamedActionList VectorFieldActions = new();

    private const string VectorFieldLabel = "Vector Field";

    /// <summary>
    /// Yields each reflected field unchanged except the one named "Vector Field", which is the
    /// display name of VectorFieldActions. That field is re-emitted with the same value under the
    /// subclass's VectorLabel, for example "Origin" for GrowStyleData.
    /// </summary>
    public IEnumerator<EventfulField> GetFields()
    {
        foreach (var field in EventfulField.GetFields(this))
        {
            if (field.Name == VectorFieldLabel)
            {
                yield return new EventfulField(VectorLabel, field.Value);
            }
            else
            {
                yield return field;
            }
        }
    }

    public abstract string VectorLabel { get; }
    public abstract bool IsPosVector { get; }
}
