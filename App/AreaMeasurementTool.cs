/*
 * Polygon tool without a height stage: any request to start drawing height completes the tool
 * instead.
 */
using System;

public class AreaMeasurementTool : PolygonTool
{
    protected override Type ViewType => typeof(IAreaMeasurementToolView);

    public override bool IsDrawingHeight
    {
        get => false;

        set
        {
            if (value)
            {
                CompleteTool();
            }
        }
    }
}
