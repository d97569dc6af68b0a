/*
 * An inspector panel titled "Rendering Materials". Its rows are the type's own declared fields,
 * such as the action row, followed by the dynamic Fields that the provider adds, in insertion
 * order.
 */
using System.Collections.Generic;
using Deets;

public class MaterialRenderData : DynamicInspectorItemData
{
    [DisplayName("")]
    public readonly NamedActionList Actions = new NamedActionList();

    public MaterialRenderData() : base("Rendering Materials", InspectorPanelPriority.MaterialAssignments)
    {

    }

    /// <summary>
    /// Declared fields come first, so the action row sits above the material rows.
    /// </summary>
    public override IEnumerator<EventfulField> GetFields()
    {
        foreach (EventfulField field in EventfulField.GetFields(this))
        {
            yield return field;
        }

        // A null or empty Fields list adds nothing after the declared fields.
        if (!Fields.IsNullOrEmpty())
        {
            for (int i = 0; i < Fields.Count; i++) 
            {
                yield return Fields[i];
            }
        }
    }
}
