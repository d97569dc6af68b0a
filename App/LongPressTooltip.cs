/*
 * Shows a tooltip with the serialized heading, body and border colour when the inherited long
 * press fires. The tooltip view is resolved from the injector at that moment, and nothing is shown
 * if none resolves.
 */
using UnityEngine;

public class LongPressTooltip : LongPressUI
{
    [field: SerializeField] public string Heading { get; private set; }
    [field: SerializeField, TextArea] public string Body { get; private set; }
    [field: SerializeField] public Color BorderColour { get; private set; } = ColourHelper.LorsaniaMapsMainColour;

    protected override void Awake()
    {
        base.Awake();
        // LongPressUI only acts when OnLongPress has a subscriber, so this line turns press
        // detection on.
        OnLongPress += ShowTooltip;
    }

    public void ShowTooltip()
    {
        var tooltipView = Injector.Resolve<ITooltipView>();
        tooltipView?.Show(GetComponent<RectTransform>(), Heading, Body, BorderColour);
    }
}
