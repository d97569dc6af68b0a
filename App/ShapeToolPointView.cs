/*
 * A marker for one path vertex that recolours its materials for the normal, hover or selected
 * state.
 */
using UnityEngine;

public class ShapeToolPointView : MonoBehaviour
{
    [field: SerializeField]
    public Renderer Renderer { get; private set; }
    [field: SerializeField]
    public Color NormalColor { get; private set; }
    [field: SerializeField]
    public Color HoverColor { get; private set; }
    [field: SerializeField]
    public Color SelectedColor { get; private set; }

    public enum Mode
    {
        Normal,
        Hover,
        Selected,
    }

    protected virtual void OnValidate()
    {
        // Runs when the component is validated in the editor, and fills Renderer through
        // FindMissingComponent.
        Renderer = gameObject.FindMissingComponent(Renderer);
    }

    public Color GetColor(Mode mode)
    {
        return mode switch
        {
            Mode.Normal => NormalColor,
            Mode.Hover => HoverColor,
            Mode.Selected => SelectedColor,
            _ => throw Unhandled.GetUnhandledException(mode),
        };
    }

    public void SetMode(Mode mode)
    {
        // Only the RGB changes; each material keeps its own alpha, so transparency survives mode
        // changes. The pooled list is released afterwards.
        var materials = ObjectPool.AcquireList<Material>();

        Renderer.GetMaterials(materials);

        foreach (var material in materials)
        {
            var colour = GetColor(mode);
            colour.a = material.color.a;
            material.color = colour;
        }

        ObjectPool.Release(materials);
    }
}
