/*
 * Tooltip whose text is typed into a multiline inspector field.
 */
using UnityEngine;

public class ManualHoverTooltip : HoverTooltip
{
    [Multiline] public string text;
    
    public override string Text => text;
}
